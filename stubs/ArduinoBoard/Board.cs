// Stand-in for the device: an Arduino UNO whose firmware answers the nodes' serial commands. It is not
// the board's firmware; it keeps a pin table and answers each command line the way the nodes expect.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace ArduinoBoard
{
    /// <summary>The board's pins: levels that it answers, and values that the node wrote.</summary>
    public class Board
    {
        private static readonly Regex Command = new Regex(@"^<(\w+)\|(\w+)(?:\|(\d+))?>$");
        private readonly ConcurrentDictionary<string, int> levels = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, int> written = new ConcurrentDictionary<string, int>();

        /// <summary>Sets the level (0 or 1) or PWM count (0..255) that the board answers for a pin.</summary>
        public void SetLevel(string pin, int level) { levels[pin] = level; }

        /// <summary>What the node last wrote to a pin, or null where it wrote nothing.</summary>
        public int? Written(string pin) => written.TryGetValue(pin, out int value) ? value : null;

        /// <summary>Answers one command line; null where the board replies nothing.</summary>
        public string Answer(string line)
        {
            Match command = Command.Match(line.TrimEnd('\r'));
            string pin = command.Groups[2].Value;
            switch (command.Success ? command.Groups[1].Value : "")
            {
                case "Echo":
                    return pin;
                case "ConnectIODigitalInput":
                case "ConnectIOAnalogInput":
                    int value = int.Parse(command.Groups[3].Value);
                    if (Written(pin) != value)
                        Console.WriteLine($"pin {pin} = {value}");
                    written[pin] = value;
                    return null;
                case "ConnectIODigitalOutput":
                case "ConnectIOAnalogOutput":
                    return levels.GetValueOrDefault(pin).ToString();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads lines from an open port and answers each, ended by "\r\n" as println would, until the port
        /// closes. What was sent before it starts is dropped, as a board that resets when its port opens loses it.
        /// </summary>
        public void Serve(SerialPort port)
        {
            port.DiscardInBuffer();
            port.ReadTimeout = 200;
            while (port.IsOpen)
            {
                try
                {
                    string reply = Answer(port.ReadLine());
                    if (reply != null)
                        port.Write(reply + "\r\n");
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}
