// dotnet run --project example -- <node name> <port> [LABEL=VALUE ...]
using System;
using System.Linq;
using System.Reflection;
using ConnectIO.Plugins;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example <node name> <port> [LABEL=VALUE ...]");
                return 1;
            }
            Type type = Host.Find(args[0]);
            if (type == null)
            {
                Console.Error.WriteLine($"no node is named {args[0]}");
                return 1;
            }
            Console.WriteLine($"{type.GetCustomAttribute<CategoryAttribute>().Category} / {args[0]}");
            Console.WriteLine(Host.Documentation(type));

            CustomNodeAsync node = Host.Create(type);
            // SWITCH ON and the port are linked first, so a later argument with the same label
            // overwrites them. LinkAll stops at the first argument without "=" or with a label the
            // node lacks, and Main exits with 1.
            string missing = Host.LinkAll(node, new[] { "SWITCH ON=1", "PORT (COM256 by def.)=" + args[1] }.Concat(args.Skip(2)));
            if (missing != null)
            {
                Console.Error.WriteLine($"{args[0]} has no input for {missing}");
                return 1;
            }

            // The result is ignored: after at most 100 cycles of about 50 ms each, the outputs
            // print whether or not CONNECTED became true.
            Host.RunUntilConnected(node, 100);
            Console.WriteLine(string.Join(Environment.NewLine, Host.Outputs(node)));

            // One cycle with the switch off shows the outputs the node leaves behind; the tests
            // expect each of them except CONNECTED to read 0.
            Host.Link(node, "SWITCH ON", "0");
            Host.Cycle(node);
            Console.WriteLine("SWITCH ON = 0:");
            Console.WriteLine(string.Join(Environment.NewLine, Host.Outputs(node)));
            node.Destroy();
            return 0;
        }
    }
}
