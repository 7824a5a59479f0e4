// Stand-in for a Michat sign device: starts MichatSignServer on 127.0.0.1 from the command line.
using System;
using System.Threading;

namespace MichatSign
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: MichatSign PORT [DROP_ADDRESS]");
                return 1;
            }

            byte address = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;
            using (var sign = new MichatSignServer(int.Parse(args[0]), address))
            {
                sign.Shown += (s, line) => Console.WriteLine(line);
                sign.Start();
                Console.WriteLine($"Michat sign stand-in, drop address {address}, on udp://127.0.0.1:{sign.Port} (Enter to stop)");
                // Without a console (started in the background) it serves until killed.
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
