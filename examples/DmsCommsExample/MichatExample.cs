using System;
using DMSComms;
using DMSComms.Michat;

namespace DmsCommsExample
{
    /// <summary>
    /// Sends a MULTI message to a Michat sign and prints whether the sign acknowledged it.
    /// Arguments: michat ADDRESS PORT DROP_ADDRESS MULTI.
    /// </summary>
    public static class MichatExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("usage: DmsCommsExample michat ADDRESS PORT DROP_ADDRESS MULTI");
                return 1;
            }

            var comms = new MichatDmsComms(args[1], int.Parse(args[2]), byte.Parse(args[3]));
            comms.SetLogger(new ConsolLogger());
            try
            {
                comms.SetMessage(new DMSMessage(args[4], false, "DmsCommsExample"));
            }
            catch (DMSCommsException e)
            {
                Console.WriteLine("Michat sign did not take the message: " + e.Message);
                return 3;
            }

            Console.WriteLine("Michat sign acknowledged: " + MultiConverter.MultiToMichatMsg(args[4]).MsgText);
            return 0;
        }
    }
}
