namespace DMSComms
{
    /// <summary>
    /// The CRC-16 of ISO/IEC 3309 (polynomial x^16 + x^12 + x^5 + 1, bits taken low first,
    /// start 0xFFFF, result inverted) that NTCIP 1203 uses for message CRCs.
    /// </summary>
    public static class Crc16
    {
        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                }
            }

            return (ushort)~crc;
        }
    }
}
