using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using ArduinoBoard;

namespace Tests
{
    /// <summary>A socat pseudo-terminal pair: the node's port at one end, the board stand-in at the other.</summary>
    public sealed class Bench : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("arduino").FullName;
        private readonly string boardPortName;
        private readonly Process socat;
        private SerialPort boardPort;

        public Bench()
        {
            NodePort = Path.Combine(folder, "ttyNode");
            boardPortName = Path.Combine(folder, "ttyBoard");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={NodePort} pty,raw,echo=0,link={boardPortName}");
            for (int i = 0; i < 100 && !(File.Exists(NodePort) && File.Exists(boardPortName)); i++)
                Thread.Sleep(50);
        }

        public Board Board { get; } = new Board();
        public string NodePort { get; }

        /// <summary>Starts the board stand-in answering on its end.</summary>
        public void StartBoard()
        {
            boardPort = new SerialPort(boardPortName, 9600, Parity.None, 8, StopBits.One);
            boardPort.Open();
            Task.Run(() => Board.Serve(boardPort));
        }

        /// <summary>Ends the pair, so that both ports are gone, as a board unplugged.</summary>
        public void Unplug()
        {
            boardPort?.Close();
            if (!socat.HasExited)
            {
                socat.Kill();
                socat.WaitForExit();
            }
        }

        public void Dispose()
        {
            Unplug();
            Directory.Delete(folder, true);
        }
    }
}
