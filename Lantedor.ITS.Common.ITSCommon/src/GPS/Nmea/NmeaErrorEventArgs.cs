/*
 * Carries the message of a rejected NMEA sentence to subscribers.
 */
using System;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    public class NmeaErrorEventArgs : EventArgs
    {
        public string ErrorMessage { get; set; }
    }
}
