// The board stand-in's start: dotnet run --project stubs/ArduinoBoard -- <port> [PIN=LEVEL ...]
using System;
using System.IO.Ports;

namespace ArduinoBoard
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Board board = new Board();
            for (int i = 1; i < args.Length; i++)
            {
                string[] pin = args[i].Split('=');
                board.SetLevel(pin[0], int.Parse(pin[1]));
            }
            using SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine($"board on {args[0]}");
            board.Serve(port);
        }
    }
}
