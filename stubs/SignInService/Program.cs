// Stand-in for the platform's web SDK sign-in: starts SignInServer from the command line.
using System;
using System.Threading;

namespace SignInService
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: SignInService PORT USER:PASSWORD:USER_GUID...");
                return 1;
            }

            using (var server = new SignInServer(int.Parse(args[0])))
            {
                for (var i = 1; i < args.Length; i++)
                {
                    var parts = args[i].Split(':');
                    server.AddUser(parts[0], parts[1], Guid.Parse(parts[2]));
                }

                server.Request += (s, line) => Console.WriteLine(line);
                server.Start();
                Console.WriteLine($"Sign-in stand-in on http://127.0.0.1:{args[0]}/WebSdk/SignIn (Enter to stop)");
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
