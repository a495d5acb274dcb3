// The host's part, and no more: finds a node by its [Name], links its inputs and runs its cycles, as the
// host program would. The tests join the nodes through this class too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ArduinoAnalog;
using ArduinoDigital;
using ConnectIO.Plugins;

namespace Example
{
    public static class Host
    {
        public const long CycleTime = 50;

        /// <summary>The node class whose [Name] is name, in the two plug-in assemblies; null where none is.</summary>
        public static Type Find(string name) =>
            new[] { typeof(ArduinoUNODigit).Assembly, typeof(ArduinoUNODigitAnalog).Assembly }
                .SelectMany(assembly => assembly.GetTypes())
                .FirstOrDefault(type => type.GetCustomAttribute<NameAttribute>()?.Name == name);

        /// <summary>The text of a node's documentation file, which lies next to the plug-in's DLL.</summary>
        public static string Documentation(Type type) =>
            File.ReadAllText(Path.Combine(Path.GetDirectoryName(type.Assembly.Location),
                type.GetCustomAttribute<DocumentationAttribute>().Documentation));

        public static CustomNodeAsync Create(Type type)
        {
            CustomNodeAsync node = (CustomNodeAsync)Activator.CreateInstance(type);
            node.Initialize();
            return node;
        }

        public static Socket Socket(CustomNodeAsync node, string label) =>
            node.Sockets.FirstOrDefault(socket => socket.Label == label);

        /// <summary>Links an input as another node's output would, with its value; false where the node has no such input.</summary>
        public static bool Link(CustomNodeAsync node, string label, string value)
        {
            switch (Socket(node, label))
            {
                case SocketBitInput bit:
                    bit.Value = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                    bit.IsLinked = true;
                    return true;
                case SocketFloatInput number:
                    number.Value = float.Parse(value, CultureInfo.InvariantCulture);
                    number.IsLinked = true;
                    return true;
                case SocketStringInput text:
                    text.Value = value;
                    text.IsLinked = true;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Links each "LABEL=VALUE"; returns the first one that the node has no input for, or null.</summary>
        public static string LinkAll(CustomNodeAsync node, IEnumerable<string> links)
        {
            foreach (string link in links)
            {
                int equals = link.IndexOf('=');
                if (equals < 0 || !Link(node, link.Substring(0, equals), link.Substring(equals + 1)))
                    return link;
            }
            return null;
        }

        public static bool Connected(CustomNodeAsync node) => ((SocketBitOutput)Socket(node, "CONNECTED")).Value;

        /// <summary>One host cycle: Update, then UpdateAsync while the node runs.</summary>
        public static void Cycle(CustomNodeAsync node)
        {
            node.Update(CycleTime);
            if (node.IsRunning)
                node.UpdateAsync(CycleTime);
        }

        /// <summary>Runs cycles, one a cycle time, until CONNECTED is true or the cycles run out.</summary>
        public static bool RunUntilConnected(CustomNodeAsync node, int cycles)
        {
            for (int i = 0; i < cycles; i++)
            {
                Cycle(node);
                if (Connected(node))
                    return true;
                Thread.Sleep((int)CycleTime);
            }
            return false;
        }

        /// <summary>Every output socket as "LABEL = VALUE".</summary>
        public static string[] Outputs(CustomNodeAsync node) =>
            node.Sockets.Select(socket => socket switch
            {
                SocketBitOutput bit => $"{bit.Label} = {(bit.Value ? 1 : 0)}",
                SocketFloatOutput number => $"{number.Label} = {number.Value.ToString("0.##", CultureInfo.InvariantCulture)}",
                _ => null
            }).Where(line => line != null).ToArray();
    }
}
