// Stand-in for an NTCIP 1203 sign controller (see README "Stand-ins"): its objects. What is SET is stored
// under its OID and GETs answer from that store, preloaded from the data file. Table rows within the sign's
// sizes answer their columns' defaults until set. Only the state changes the driver waits for are made:
// message rows (modifyReq -> modifying, validateReq -> valid), activation of a row whose CRC matches into the
// current buffer, font and graphic rows (modifyReq, readyForUseReq, notUsedReq), reset, manual brightness and
// the pixel test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lextm.SharpSnmpLib;

namespace NtcipSign
{
    /// <summary>
    /// Keeps the sign's objects as SNMP values in one store keyed by OID string, laid over five
    /// tables whose rows exist by rule and whose unset columns read as defaults. Get answers from
    /// the store first, then from a table default, or gives null. Set checks every variable's
    /// existence and type before storing any, then passes each stored value to AfterSet, which
    /// turns status requests, activation, reset, brightness and pixel test writes into the values
    /// that follow from them. Clearing a row removes its stored keys, so it reads as defaults
    /// again. Row limits come from stored maximum objects, so the data file read by Load decides
    /// which rows exist: with no maximum stored, a table has no rows.
    /// </summary>
    public sealed class SignObjects
    {
        private const string Dms = "1.3.6.1.4.1.1206.4.2.3.";
        private const string NumFonts = Dms + "3.1.0";
        private const string MaxFontCharacters = Dms + "3.3.0";
        private const string MaxChangeableMessages = Dms + "5.3.0";
        private const string MaxVolatileMessages = Dms + "5.6.0";
        private const string SoftwareReset = Dms + "6.2.0";
        private const string ActivateMessage = Dms + "6.3.0";
        private const string MessageTimeRemaining = Dms + "6.4.0";
        private const string ActivateMessageError = Dms + "6.17.0";
        private const string IllumManualLevel = Dms + "7.6.0";
        private const string IllumBrightLevelStatus = Dms + "7.5.0";
        private const string PixelFailureTableNumRows = Dms + "9.7.2.0";
        private const string PixelFailureEntry = Dms + "9.7.3.1.";
        private const string PixelTestActivation = Dms + "9.7.4.0";
        private const string PixelFailureTestRows = Dms + "9.7.19.0";
        private const string PixelFailureMessageRows = Dms + "9.7.20.0";
        private const string GraphicMaxEntries = Dms + "10.1.0";
        private const string GraphicMaxSize = Dms + "10.3.0";
        private const string GraphicBlockSize = Dms + "10.5.0";

        // Row states (NTCIP 1203): message rows, and font and graphic rows, which share their numbers.
        private const int MessageNotUsed = 1, MessageModifying = 2, MessageValid = 4, MessageModifyReq = 6, MessageValidateReq = 7, MessageNotUsedReq = 8;
        private const int RowNotUsed = 1, RowModifying = 2, RowReadyForUse = 4, RowModifyReq = 7, RowReadyForUseReq = 8, RowNotUsedReq = 9;
        private const int BlankMemory = 7, CurrentBuffer = 5;
        private const int ActivateNone = 2, ActivateMessageStatus = 4, ActivateMessageNumber = 6, ActivateMessageCrc = 7;

        private readonly Dictionary<string, ISnmpData> _values = new Dictionary<string, ISnmpData>();
        private readonly List<int[]> _pixelFailures = new List<int[]>();
        private readonly Table _fonts, _characters, _messages, _graphics, _blocks;

        private SignObjects()
        {
            _fonts = new Table(Dms + "3.2.1.", true, row => row.Length == 1 && Within(row[0], NumFonts),
                2, 0, 3, "", 4, 0, 5, 0, 6, 0, 7, 0, 8, RowNotUsed);
            _characters = new Table(Dms + "3.4.1.", true, row => row.Length == 2 && _fonts.Exists(row.Take(1)) && Within(row[1], MaxFontCharacters),
                2, 0, 3, "");
            _messages = new Table(Dms + "5.8.1.", false, row => row.Length == 2 && ((row[0] == 3 && Within(row[1], MaxChangeableMessages))
                || (row[0] == 4 && Within(row[1], MaxVolatileMessages)) || (row[0] == CurrentBuffer && row[1] == 1)),
                3, "", 4, "", 5, 0, 6, 0, 7, 0, 8, 1, 9, MessageNotUsed);
            _graphics = new Table(Dms + "10.6.1.", true, row => row.Length == 1 && Within(row[0], GraphicMaxEntries),
                2, 0, 3, "", 4, 0, 5, 0, 6, 1, 7, 0, 8, 0, 9, "", 10, RowNotUsed);
            _blocks = new Table(Dms + "10.7.1.", false, row => row.Length == 2 && _graphics.Exists(row.Take(1))
                && row[1] >= 1 && row[1] <= Integer(GraphicMaxSize) / Math.Max(1, Integer(GraphicBlockSize)), 3, "");
        }

        /// <summary>
        /// The SNMPv3 user of the data file's "user" line: name, then optionally the authentication protocol and password,
        /// then the privacy protocol and password; null without one.
        /// </summary>
        public string[] User { get; private set; }

        /// <summary>
        /// Reads the data file: "&lt;oid&gt; int|str|hex &lt;value&gt;" lines, "failure &lt;x&gt; &lt;y&gt; &lt;status&gt;"
        /// lines for what a pixel test finds, and a "user" line; # starts a comment line.
        /// </summary>
        public static SignObjects Load(string path)
        {
            var result = new SignObjects();
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var value = parts.Length > 2 ? parts[2] : "";
                if (parts[0] == "user")
                {
                    result.User = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
                }
                else if (parts[0] == "failure")
                {
                    result._pixelFailures.Add(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(int.Parse).ToArray());
                }
                else if (parts[1] == "int")
                {
                    result._values[parts[0]] = new Integer32(int.Parse(value, CultureInfo.InvariantCulture));
                }
                else if (parts[1] == "str")
                {
                    result._values[parts[0]] = new OctetString(value);
                }
                else if (parts[1] == "hex")
                {
                    result._values[parts[0]] = new OctetString(value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray());
                }
                else
                {
                    throw new InvalidDataException("Unknown line in " + path + ": " + line);
                }
            }

            return result;
        }

        /// <summary>
        /// The value under the OID, or null when the sign has no such object.
        /// </summary>
        public ISnmpData Get(string oid)
        {
            ISnmpData value;
            if (_values.TryGetValue(oid, out value))
            {
                return value;
            }

            Table table;
            uint column;
            uint[] row;
            if (FindRow(oid, out table, out column, out row))
            {
                if (column == 1 && table.IndexColumn)
                {
                    return new Integer32((int)row[row.Length - 1]);
                }

                table.Defaults.TryGetValue(column, out value);
            }

            return value;
        }

        /// <summary>
        /// Checks every variable (known object, same type) before it sets any. Returns the error status and sets the 1-based index of the variable
        /// it is about.
        /// </summary>
        public ErrorCode Set(IList<Variable> variables, VersionCode version, out int index)
        {
            var previous = new ISnmpData[variables.Count];
            for (index = 1; index <= variables.Count; index++)
            {
                var variable = variables[index - 1];
                previous[index - 1] = Get(variable.Id.ToString());
                if (previous[index - 1] == null)
                {
                    return version == VersionCode.V1 ? ErrorCode.NoSuchName : ErrorCode.NotWritable;
                }

                if (previous[index - 1].TypeCode != variable.Data.TypeCode)
                {
                    return version == VersionCode.V1 ? ErrorCode.BadValue : ErrorCode.WrongType;
                }
            }

            for (index = 1; index <= variables.Count; index++)
            {
                var oid = variables[index - 1].Id.ToString();
                _values[oid] = variables[index - 1].Data;
                var error = AfterSet(oid, variables[index - 1].Data, previous[index - 1]);
                if (error != ErrorCode.NoError)
                {
                    _values[oid] = previous[index - 1];
                    return error;
                }
            }

            index = 0;
            return ErrorCode.NoError;
        }

        private ErrorCode AfterSet(string oid, ISnmpData value, ISnmpData previous)
        {
            var number = (value as Integer32)?.ToInt32() ?? 0;
            Table table;
            uint column;
            uint[] row;
            FindRow(oid, out table, out column, out row);
            if (table == _messages && column == 9)
            {
                return MessageStatusRequest(oid, row, number, ((Integer32)previous).ToInt32());
            }

            if ((table == _fonts && column == 8) || (table == _graphics && column == 10))
            {
                return RowStatusRequest(table, oid, row[0], number, ((Integer32)previous).ToInt32());
            }

            if (oid == ActivateMessage)
            {
                return Activate(((OctetString)value).GetRaw());
            }

            if (oid == SoftwareReset && number != 0)
            {
                // The controller restarts blank and reads back 0.
                Clear(_messages, new uint[] { CurrentBuffer, 1 });
                _values[MessageTimeRemaining] = new Integer32(0);
                _values[oid] = new Integer32(0);
            }
            else if (oid == IllumManualLevel)
            {
                _values[IllumBrightLevelStatus] = value;
            }
            else if (oid == PixelTestActivation && number == 3)
            {
                RunPixelTest();
            }

            return ErrorCode.NoError;
        }

        private ErrorCode MessageStatusRequest(string oid, uint[] row, int request, int previous)
        {
            var status = request;
            if (request == MessageModifyReq)
            {
                status = MessageModifying;
            }
            else if (request == MessageValidateReq)
            {
                if (previous != MessageModifying)
                {
                    return ErrorCode.GenError;
                }

                var multi = ((OctetString)Get(_messages.Oid(3, row))).GetRaw();
                var beacon = ((Integer32)Get(_messages.Oid(6, row))).ToInt32();
                var pixelService = ((Integer32)Get(_messages.Oid(7, row))).ToInt32();
                // validateReq makes a modifying row valid at once with this CRC, without checking
                // the MULTI string, whereas an NTCIP 1203 sign passes through validating and can
                // end in error for a bad message.
                _values[_messages.Oid(5, row)] = new Integer32(Crc16(multi.Concat(new[] { (byte)beacon, (byte)pixelService })));
                status = MessageValid;
            }
            else if (request == MessageNotUsedReq)
            {
                Clear(_messages, row);
                status = MessageNotUsed;
            }

            _values[oid] = new Integer32(status);
            return ErrorCode.NoError;
        }

        private ErrorCode RowStatusRequest(Table table, string oid, uint row, int request, int previous)
        {
            var status = request;
            if (request == RowModifyReq)
            {
                status = RowModifying;
            }
            else if (request == RowReadyForUseReq)
            {
                if (previous != RowModifying)
                {
                    return ErrorCode.GenError;
                }

                // fontVersionID and dmsGraphicID: a CRC over what the row holds.
                var content = _values.Where(pair => Owns(table == _fonts ? _characters : _blocks, pair.Key, row) && pair.Value is OctetString)
                    .OrderBy(pair => pair.Key, StringComparer.Ordinal).SelectMany(pair => ((OctetString)pair.Value).GetRaw());
                _values[table.Oid(7, new[] { row })] = new Integer32(Crc16(content));
                status = RowReadyForUse;
            }
            else if (request == RowNotUsedReq)
            {
                Clear(table, new[] { row });
                Clear(table == _fonts ? _characters : _blocks, new[] { row });
                status = RowNotUsed;
            }

            _values[oid] = new Integer32(status);
            return ErrorCode.NoError;
        }

        /// <summary>
        /// dmsActivateMessage: duration (2), priority (1), memory type (1), message number (2), CRC (2),
        /// owner address (4). The named message, or blank, becomes the current buffer's message.
        /// </summary>
        private ErrorCode Activate(byte[] code)
        {
            if (code.Length != 12)
            {
                return ErrorCode.BadValue;
            }

            var row = new uint[] { code[3], (uint)(code[4] << 8 | code[5]) };
            var current = new uint[] { CurrentBuffer, 1 };
            var error = ActivateNone;
            if (row[0] == BlankMemory)
            {
                Clear(_messages, current);
            }
            else if (row[0] == CurrentBuffer || !_messages.Exists(row))
            {
                error = ActivateMessageNumber;
            }
            else if (((Integer32)Get(_messages.Oid(9, row))).ToInt32() != MessageValid)
            {
                error = ActivateMessageStatus;
            }
            else if ((code[7] << 8 | code[6]) != ((Integer32)Get(_messages.Oid(5, row))).ToInt32())
            {
                // The driver puts the CRC low byte first.
                error = ActivateMessageCrc;
            }
            else
            {
                foreach (var column in new uint[] { 3, 4, 5, 6, 7 })
                {
                    _values[_messages.Oid(column, current)] = Get(_messages.Oid(column, row));
                }
            }

            _values[ActivateMessageError] = new Integer32(error);
            if (error != ActivateNone)
            {
                return ErrorCode.GenError;
            }

            // The priority byte is only stored here, while a real sign compares it with the
            // running message's priority and can refuse the activation.
            _values[_messages.Oid(8, current)] = new Integer32(code[2]);
            _values[_messages.Oid(9, current)] = new Integer32(MessageValid);
            _values[MessageTimeRemaining] = new Integer32(code[0] << 8 | code[1]);
            return ErrorCode.NoError;
        }

        /// <summary>
        /// pixelTestActivation test(3): the failures of the data file fill the pixel test rows
        /// (detection type pixelTest(1)) and the activation returns to noTest(2).
        /// </summary>
        private void RunPixelTest()
        {
            foreach (var key in _values.Keys.Where(k => k.StartsWith(PixelFailureEntry) && k.Split('.')[PixelFailureEntry.Split('.').Length] == "1").ToList())
            {
                _values.Remove(key);
            }

            for (var i = 0; i < _pixelFailures.Count; i++)
            {
                for (var column = 3; column <= 5; column++)
                {
                    _values[PixelFailureEntry + column + ".1." + (i + 1)] = new Integer32(_pixelFailures[i][column - 3]);
                }
            }

            _values[PixelFailureTestRows] = new Integer32(_pixelFailures.Count);
            _values[PixelFailureTableNumRows] = new Integer32(_pixelFailures.Count + Integer(PixelFailureMessageRows));
            // The test ends at once with noTest, while on a real sign pixelTestActivation reads
            // test(3) until the test has finished.
            _values[PixelTestActivation] = new Integer32(2);
        }

        private int Integer(string oid)
        {
            ISnmpData value;
            return _values.TryGetValue(oid, out value) && value is Integer32 ? ((Integer32)value).ToInt32() : 0;
        }

        private bool Within(uint row, string maxOid)
        {
            return row >= 1 && row <= Integer(maxOid);
        }

        private bool FindRow(string oid, out Table table, out uint column, out uint[] row)
        {
            column = 0;
            row = null;
            table = new[] { _fonts, _characters, _messages, _graphics, _blocks }.FirstOrDefault(t => oid.StartsWith(t.Entry));
            if (table == null)
            {
                return false;
            }

            var arcs = oid.Substring(table.Entry.Length).Split('.').Select(a => uint.Parse(a, CultureInfo.InvariantCulture)).ToArray();
            column = arcs[0];
            row = arcs.Skip(1).ToArray();
            return table.Exists(row) && (table.Defaults.ContainsKey(column) || (column == 1 && table.IndexColumn));
        }

        private bool Owns(Table table, string oid, uint first)
        {
            Table found;
            uint column;
            uint[] row;
            return FindRow(oid, out found, out column, out row) && found == table && row[0] == first;
        }

        /// <summary>
        /// Returns the rows that start with the given arcs to their defaults.
        /// </summary>
        private void Clear(Table table, uint[] rowStart)
        {
            foreach (var key in _values.Keys.ToList())
            {
                Table found;
                uint column;
                uint[] row;
                if (FindRow(key, out found, out column, out row) && found == table && row.Take(rowStart.Length).SequenceEqual(rowStart))
                {
                    _values.Remove(key);
                }
            }
        }

        /// <summary>
        /// CRC-16 of ISO/IEC 3309 (HDLC), as NTCIP 1203 uses for message CRCs.
        /// </summary>
        private static int Crc16(IEnumerable<byte> bytes)
        {
            var crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }

            return ~crc & 0xFFFF;
        }

        /// <summary>
        /// A table of the sign: its entry OID, which rows exist, and the columns' defaults. With IndexColumn
        /// column 1 reads as the row's last index.
        /// </summary>
        private sealed class Table
        {
            private readonly Func<uint[], bool> _exists;

            public Table(string entry, bool indexColumn, Func<uint[], bool> exists, params object[] defaults)
            {
                Entry = entry;
                IndexColumn = indexColumn;
                _exists = exists;
                for (var i = 0; i < defaults.Length; i += 2)
                {
                    Defaults[Convert.ToUInt32(defaults[i])] = defaults[i + 1] is string
                        ? new OctetString(Encoding.ASCII.GetBytes((string)defaults[i + 1]))
                        : (ISnmpData)new Integer32((int)defaults[i + 1]);
                }
            }

            public string Entry { get; }

            public bool IndexColumn { get; }

            public Dictionary<uint, ISnmpData> Defaults { get; } = new Dictionary<uint, ISnmpData>();

            public bool Exists(IEnumerable<uint> row)
            {
                return _exists(row.ToArray());
            }

            public string Oid(uint column, uint[] row)
            {
                return Entry + column + "." + string.Join(".", row);
            }
        }
    }
}
