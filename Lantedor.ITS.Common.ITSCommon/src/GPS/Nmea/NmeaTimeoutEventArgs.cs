/*
 * Event data holding a single text Message for subscribers.
 */
using System;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    public class NmeaTimeoutEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
