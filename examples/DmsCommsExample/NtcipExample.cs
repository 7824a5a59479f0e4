using System;
using System.Linq;
using DMSComms;
using DMSComms.MULTI;
using DMSComms.NTCIP;

namespace DmsCommsExample
{
    /// <summary>
    /// Sets a MULTI message on an NTCIP sign, then prints what the sign reports as its current
    /// message and its status.
    /// Arguments: ntcip ADDRESS PORT MULTI [community] [SNMP version 1, 2 or 3]; for version 3 then the user, the
    /// authentication protocol (MD5, SHA, SHA256) and password, the privacy protocol (DES, AES, AES192, AES256) and
    /// password.
    /// </summary>
    public static class NtcipExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: DmsCommsExample ntcip ADDRESS PORT MULTI [community] [snmpVersion] [user authProtocol authPassword privProtocol privPassword]");
                return 1;
            }

            var config = new NtcipDmsCommsConfig { IpAddress = args[1], Port = int.Parse(args[2]) };
            if (args.Length > 4)
            {
                config.Community = args[4];
            }

            if (args.Length > 5)
            {
                config.SnmpVersion = int.Parse(args[5]);
            }

            var v3 = args.Skip(6).Concat(Enumerable.Repeat("", 5)).ToArray();
            var sign = new NtcipDmsComms(config.IpAddress, config.Port, config.Community, config.SnmpVersion, false, v3[0], v3[2], v3[4], v3[1], v3[3])
            {
                UseMsgIndex = config.UseMsgIndex
            };
            sign.SetLogger(new ErrorLogger());
            try
            {
                sign.SetMessage(new DMSMessage(args[3], false, "DmsCommsExample"));
                Console.WriteLine("Set message: " + args[3]);

                var current = sign.GetCurrentMessage();
                Console.WriteLine("Current message: " + current.Multi + " (owner " + current.Owner + ", priority " + current.Priority
                    + ", " + (current.DurationMins == ushort.MaxValue ? "no end" : current.DurationMins + " min left") + ")");
                Console.WriteLine("Plain text: " + MultiUtils.MultiToPlainText(current.Multi));

                var info = sign.GetDisplayInfo();
                Console.WriteLine("Sign: " + info.SignType + " " + info.SignWidthPixels + "x" + info.SignHeightPixels + ", " + info.ColorScheme
                    + (info.HasBeacons ? ", beacons" : ""));
                var brightness = sign.GetBrightnessStatus();
                Console.WriteLine("Brightness: " + brightness.Mode + ", level " + brightness.Level);
                var status = sign.GetHWStatus();
                var faults = typeof(HWStatus).GetProperties().Where(p => (bool)p.GetValue(status)).Select(p => p.Name).ToList();
                Console.WriteLine("Status: " + (faults.Count == 0 ? "no errors" : string.Join(", ", faults)));
                return 0;
            }
            catch (DMSCommsException ex)
            {
                Console.WriteLine("Sign error: " + ex.Message + (ex.RootCause != null ? " (" + ex.RootCause.Message + ")" : ""));
                return 2;
            }
        }

        /// <summary>
        /// Leaves out the driver's trace of every object it reads and writes.
        /// </summary>
        private class ErrorLogger : ILogger
        {
            public void TraceDebug(string message)
            {
            }

            public void TraceError(string message)
            {
                Console.Error.WriteLine("ERROR " + message);
            }

            public void TraceError(Exception exception, string message)
            {
                Console.Error.WriteLine("ERROR " + message);
            }
        }
    }
}
