// Loopback replacement of the remote travel-time service: starts TravelTimeServiceServer from the command line.
using System;
using System.Threading;

namespace TravelTimeService
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: TravelTimeService PORT CLIENT_ID TOKEN DATA_FOLDER");
                return 1;
            }

            using (var server = new TravelTimeServiceServer(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                server.Request += (s, line) => Console.WriteLine(line);
                server.Start();
                Console.WriteLine($"Travel-time service replacement on http://127.0.0.1:{args[0]}/ (Enter to stop)");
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
