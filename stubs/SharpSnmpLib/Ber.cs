// Replacement for Lextm.SharpSnmpLib (not served here): BER (X.690) definite-length encoding and decoding.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    internal static class Ber
    {
        /// <summary>
        /// Encodes one tag-length-value; the content is the items joined.
        /// </summary>
        internal static byte[] Encode(SnmpType tag, params byte[][] items)
        {
            var content = items.SelectMany(item => item).ToArray();
            var result = new List<byte> { (byte)tag };
            if (content.Length < 0x80)
            {
                result.Add((byte)content.Length);
            }
            else
            {
                var lengthBytes = new List<byte>();
                for (var length = content.Length; length > 0; length >>= 8)
                {
                    lengthBytes.Insert(0, (byte)length);
                }

                result.Add((byte)(0x80 | lengthBytes.Count));
                result.AddRange(lengthBytes);
            }

            result.AddRange(content);
            return result.ToArray();
        }
    }

    /// <summary>
    /// Reads tag-length-values from a buffer, in order.
    /// </summary>
    internal sealed class BerReader
    {
        private readonly byte[] _buffer;
        private readonly int _end;
        private int _position;

        internal BerReader(byte[] buffer, int offset, int count)
        {
            _buffer = buffer;
            _position = offset;
            _end = offset + count;
        }

        internal bool AtEnd
        {
            get { return _position >= _end; }
        }

        /// <summary>
        /// Where the next value starts, counted from the start of the whole buffer.
        /// </summary>
        internal int Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Reads one tag-length-value and returns its tag and content.
        /// </summary>
        internal byte[] Read(out SnmpType tag)
        {
            tag = (SnmpType)NextByte();
            var length = (int)NextByte();
            if ((length & 0x80) != 0)
            {
                var count = length & 0x7F;
                if (count == 0 || count > 3)
                {
                    throw new SnmpException("Unsupported BER length form");
                }

                length = 0;
                for (var i = 0; i < count; i++)
                {
                    length = (length << 8) | NextByte();
                }
            }

            if (length > _end - _position)
            {
                throw new SnmpException("Truncated BER data");
            }

            var content = new byte[length];
            Buffer.BlockCopy(_buffer, _position, content, 0, length);
            _position += length;
            return content;
        }

        /// <summary>
        /// Reads a value of the given tag that holds encoded values (a SEQUENCE, a PDU, or the OCTET STRING of the SNMPv3
        /// security parameters) and returns a reader over its content, in the same buffer.
        /// </summary>
        internal BerReader ReadConstructed(SnmpType expected)
        {
            SnmpType tag;
            var content = Read(out tag);
            if (tag != expected)
            {
                throw new SnmpException(string.Format("Expected {0} but found tag 0x{1:X2}", expected, (byte)tag));
            }

            return new BerReader(_buffer, _position - content.Length, content.Length);
        }

        internal ISnmpData ReadData()
        {
            SnmpType tag;
            var content = Read(out tag);
            switch (tag)
            {
                case SnmpType.Integer32:
                    return Integer32.Decode(content);
                case SnmpType.OctetString:
                    return new OctetString(content);
                case SnmpType.Counter32:
                    return Counter32.Decode(content);
                case SnmpType.ObjectIdentifier:
                    return ObjectIdentifier.Decode(content);
                case SnmpType.Null:
                case SnmpType.NoSuchObject:
                case SnmpType.NoSuchInstance:
                case SnmpType.EndOfMibView:
                    return new Null(tag);
                default:
                    throw new SnmpException(string.Format("Unsupported BER type 0x{0:X2}", (byte)tag));
            }
        }

        internal T ReadData<T>() where T : class, ISnmpData
        {
            var data = ReadData() as T;
            if (data == null)
            {
                throw new SnmpException("Expected " + typeof(T).Name);
            }

            return data;
        }

        private byte NextByte()
        {
            if (_position >= _end)
            {
                throw new SnmpException("Truncated BER data");
            }

            return _buffer[_position++];
        }
    }
}
