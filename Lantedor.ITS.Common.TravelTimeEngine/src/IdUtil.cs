/*
 * Turns a string into a Guid by hashing its Encoding.Default bytes with MD5 and using the 16-byte
 * digest as the Guid, so equal strings give equal Guids.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class IdUtil
    {
        public static Guid CreateGuid(string uuid)
        {
            Guid uuidGuid = Guid.Empty;
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] retVal;

                retVal = md5Hash.ComputeHash(Encoding.Default.GetBytes(uuid));

                uuidGuid = new Guid(retVal);
            }
            return uuidGuid;
        }
    }
}
