/*
 * Thrown when text fails NMEA sentence validation or decoding.
 */
using System;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    public class InvalidNmeaSentenceException : Exception
    {
        public InvalidNmeaSentenceException(string message) : base(message)
        {

        }
    }
}
