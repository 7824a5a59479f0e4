/*
 * Turns authentication and privacy protocol enum values into fixed display names such as SHA256 or
 * AES192. Each method throws ArgumentOutOfRangeException for any value its switch does not list.
 * An enum member added without a case here makes these calls fail.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public static class DmsCommProtocolName
    {
        /// <summary>
        /// Authentication values MD5, None, SHA and SHA256 map to strings spelled exactly like the
        /// members.
        /// </summary>
        public static string GetAuthProtocol(DMSCommAuthProtocol protocol)
        {
            switch (protocol)
            {
                case DMSCommAuthProtocol.MD5:
                    return "MD5";
                case DMSCommAuthProtocol.None:
                    return "None";
                case DMSCommAuthProtocol.SHA:
                    return "SHA";
                case DMSCommAuthProtocol.SHA256:
                    return "SHA256";
                default:
                    throw new ArgumentOutOfRangeException("protocol");
            }
        }

        /// <summary>
        /// Privacy values None, DES, AES, AES192 and AES256 map to strings spelled like their
        /// members.
        /// </summary>
        public static string GetPrivProtocol(DMSCommPrivProtocol protocol)
        {
            switch (protocol)
            {
                case DMSCommPrivProtocol.None:
                    return "None";
                case DMSCommPrivProtocol.DES:
                    return "DES";
                case DMSCommPrivProtocol.AES:
                    return "AES";
                case DMSCommPrivProtocol.AES192:
                    return "AES192";
                case DMSCommPrivProtocol.AES256:
                    return "AES256";
                default:
                    throw new ArgumentOutOfRangeException("protocol");
            }
        }
    }
}
