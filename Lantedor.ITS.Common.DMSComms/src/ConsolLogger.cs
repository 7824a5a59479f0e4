using System;

namespace DMSComms
{
    /// <summary>
    /// Logger that writes each trace line to the console.
    /// </summary>
    public class ConsolLogger : ILogger
    {
        public void TraceDebug(string message)
        {
            Console.WriteLine("DEBUG " + message);
        }

        public void TraceError(string message)
        {
            Console.WriteLine("ERROR " + message);
        }

        public void TraceError(Exception exception, string message)
        {
            Console.WriteLine("ERROR " + message + " " + exception);
        }
    }
}
