using System;
using System.Linq;
using ConnectIO.Plugins;
using Example;
using Xunit;

namespace Tests
{
    public class NodeTests
    {
        private const string Digital = "Arduino_UNO_Digit", Analog = "Arduino_UNO_Analog";

        /// <summary>The node named, created and linked as the example does: switched on, on the bench's port.</summary>
        private static CustomNodeAsync Node(string name, string port, params string[] links)
        {
            CustomNodeAsync node = Host.Create(Host.Find(name));
            // With port null only SWITCH ON is linked and the port input stays unlinked, which the
            // disconnect test needs. Assert.Null fails if any link names an input the node lacks.
            string[] switchAndPort = port == null ? new[] { "SWITCH ON=1" } : new[] { "SWITCH ON=1", "PORT (COM256 by def.)=" + port };
            Assert.Null(Host.LinkAll(node, switchAndPort.Concat(links)));
            return node;
        }

        /// <summary>
        /// Bits and floats come back boxed, so they compare as objects; a label with no output
        /// socket throws ArgumentException.
        /// </summary>
        private static object Value(CustomNodeAsync node, string label) => Host.Socket(node, label) switch
        {
            SocketBitOutput bit => bit.Value,
            SocketFloatOutput number => number.Value,
            _ => throw new ArgumentException(label)
        };

        /// <summary>
        /// Outputs prints bits as 0 or 1 and floats with "0.##", so " = 0" matches a false bit and
        /// any float that rounds to 0 at two decimals, such as 0.004.
        /// </summary>
        private static void AssertZeroed(CustomNodeAsync node) =>
            Assert.All(Host.Outputs(node).Where(line => !line.StartsWith("CONNECTED")), line => Assert.EndsWith(" = 0", line));

        [Fact]
        public void DigitalNodeWritesPins13To8AndReadsPins2To7()
        {
            using Bench bench = new Bench();
            // levels[pin - 2] maps pin 2 to index 0, up to pin 7 at index 5.
            int[] levels = { 1, 0, 1, 1, 0, 1 };
            for (int pin = 2; pin <= 7; pin++)
                bench.Board.SetLevel(pin.ToString(), levels[pin - 2]);
            bench.StartBoard();
            CustomNodeAsync node = Node(Digital, bench.NodePort, "IN - 13=1", "IN - 12=0", "IN - 11=1", "IN - 10=1", "IN - 9=0", "IN - 8=1");

            Assert.True(Host.RunUntilConnected(node, 100));

            // Written gives null for a pin the node never wrote, so this also fails when nothing
            // was sent.
            Assert.Equal(new int?[] { 1, 0, 1, 1, 0, 1 }, new[] { "13", "12", "11", "10", "9", "8" }.Select(bench.Board.Written));
            for (int pin = 2; pin <= 7; pin++)
                Assert.Equal(levels[pin - 2] == 1, Value(node, $"OUT - {pin}"));
        }

        [Fact]
        public void AnalogNodeWritesPinsAndVoltsAndReadsBitsAndPwm()
        {
            using Bench bench = new Bench();
            foreach (string pin in new[] { "2", "4", "7" })
                bench.Board.SetLevel(pin, 1);
            bench.Board.SetLevel("5", 255);
            bench.Board.SetLevel("6", 51);
            bench.StartBoard();
            CustomNodeAsync node = Node(Analog, bench.NodePort, "IN - 13=1", "IN - 12=0", "IN - 11=0", "IN - 10=1", "IN - 9=1", "IN - 8=0",
                "A0=2.5", "A1=6", "A2=-1", "A3=5", "A4=0", "A5=1");

            Assert.True(Host.RunUntilConnected(node, 100));

            Assert.Equal(new int?[] { 1, 0, 0, 1, 1, 0 }, new[] { "13", "12", "11", "10", "9", "8" }.Select(bench.Board.Written));
            // The expected counts match volts clamped to 0..5 and scaled so 5 V is 1023: 2.5 gives
            // 511.5, shown as 512; 1 gives 204.6, shown as 205; 6 gives 1023 and -1 gives 0.
            Assert.Equal(new int?[] { 512, 1023, 0, 1023, 0, 205 }, new[] { "A0", "A1", "A2", "A3", "A4", "A5" }.Select(bench.Board.Written));
            Assert.Equal(new object[] { true, false, true, true }, new[] { "OUT - 2", "OUT - 3", "OUT - 4", "OUT - 7" }.Select(label => Value(node, label)));
            // Counts 255 and 51 read as 5 and 1, which is count × 5 / 255; the comparison keeps 3
            // decimals.
            Assert.Equal(5f, (float)Value(node, "(PWM) OUT - 5"), 3);
            Assert.Equal(1f, (float)Value(node, "(PWM) OUT - 6"), 3);
        }

        [Theory]
        [InlineData(Digital)]
        [InlineData(Analog)]
        public void NodeStaysDisconnectedUntilTheBoardAnswersAndDropsALostBoard(string name)
        {
            using Bench bench = new Bench();
            CustomNodeAsync node = Node(name, null);
            for (int i = 0; i < 3; i++)
                Host.Cycle(node);
            Assert.False(Host.Connected(node));

            // Linking the port alone is not enough; CONNECTED stays false until the board answers.
            Host.Link(node, "PORT (COM256 by def.)", bench.NodePort);
            for (int i = 0; i < 3; i++)
                Host.Cycle(node);
            Assert.False(Host.Connected(node));

            bench.StartBoard();
            Assert.True(Host.RunUntilConnected(node, 100));

            // Unplug removes both ports, so within three cycles the node must drop CONNECTED.
            bench.Unplug();
            for (int i = 0; i < 3; i++)
                Host.Cycle(node);
            Assert.False(Host.Connected(node));
        }

        [Theory]
        [InlineData(Digital, "SWITCH ON")]
        [InlineData(Analog, "SWITCH ON")]
        [InlineData(Digital, "Reset")]
        [InlineData(Analog, "Reset")]
        [InlineData(Digital, "Destroy")]
        [InlineData(Analog, "Destroy")]
        public void StoppingANodeZeroesItsOutputs(string name, string how)
        {
            using Bench bench = new Bench();
            // Every read pin answers 1, so OUT - 2 is true before the stop and zeroing it changes
            // a real value.
            foreach (string pin in new[] { "2", "3", "4", "5", "6", "7" })
                bench.Board.SetLevel(pin, 1);
            bench.StartBoard();
            CustomNodeAsync node = Node(name, bench.NodePort);
            Assert.True(Host.RunUntilConnected(node, 100));
            Assert.True((bool)Value(node, "OUT - 2"));

            if (how == "Reset")
            {
                // The board is unplugged after Reset, so the next cycle finds no board to answer.
                node.Reset();
                bench.Unplug();
                Host.Cycle(node);
                Assert.False(Host.Connected(node));
            }
            else if (how == "Destroy")
                node.Destroy();
            else
            {
                Host.Link(node, "SWITCH ON", "0");
                Host.Cycle(node);
                Assert.False(Host.Connected(node));
                // Switching off must also clear IsRunning, after which Host.Cycle skips
                // UpdateAsync.
                Assert.False(node.IsRunning);
            }
            AssertZeroed(node);
        }
    }
}
