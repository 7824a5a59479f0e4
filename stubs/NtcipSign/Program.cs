// Stand-in for an NTCIP 1203 sign controller (see README "Stand-ins"): answers SNMP on 127.0.0.1 until stopped.
using System;
using System.IO;
using System.Threading;

namespace NtcipSign
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: NtcipSign <port> [sign data file, default sign.txt beside the program]");
                return 1;
            }

            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sign.txt");
            using (var agent = new SignAgent(dataFile, port) { Log = Console.Out })
            {
                Console.WriteLine("NTCIP sign stand-in answering SNMP v1/v2c, and v3 for the user in its data file, on 127.0.0.1:{0} ({1}); stop it with Ctrl+C.",
                    agent.Port, dataFile);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
