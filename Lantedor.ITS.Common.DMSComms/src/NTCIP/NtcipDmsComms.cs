using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DMSComms.Graphics;
using DMSComms.Helpers;
using DMSComms.MULTI;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System.Threading.Tasks;

namespace DMSComms.NTCIP
{
    /// <summary>
    /// Class to communicate with NTCIP sign
    /// </summary>
    public class NtcipDmsComms : IDMSComms
    {
        #region Constants

        /// <summary>
        /// Host name or address text; ResolveIP turns it into an address on every GET and SET, so a
        /// host name is looked up again each time rather than once.
        /// </summary>
        private readonly string _SignIP;
        /// <summary>
        /// Pause between status polls in DeleteGraphic, StoreGraphic and SetMessage, and before a
        /// retry after a failed SET attempt. With the default MaxRetries of 10, a status poll gives
        /// up after 10 reads and about 2.5 seconds of sleeping.
        /// </summary>
        private const int _RetryDelayMillis = 250;

        #endregion

        #region Fields

        /// <summary>
        /// When true, SetMessage converts a non-blank MULTI with MultiUtils.MultiToUnicode before
        /// storing it, and GetCurrentMessage converts the active MULTI back with MultiFromUnicode;
        /// the first constructor leaves it false.
        /// </summary>
        private readonly bool _unicode;
        /// <summary>
        /// Receives a debug line for every OID read and written, plus the error traces; SetLogger
        /// replaces it.
        /// </summary>
        private ILogger _logger = new ConsolLogger();
        /// <summary>
        /// Port placed in the IPEndPoint of every request; both constructors overwrite the -1
        /// initial value.
        /// </summary>
        private readonly int _Port = -1;
        /// <summary>
        /// For v1 and v2 this is the community string of each request. For v3 it is passed to the
        /// message constructor in the position right after the user name, while the user name and
        /// privacy provider carry the credentials.
        /// </summary>
        private readonly string _Community = "";
        /// <summary>
        /// Serializes multi-step exchanges with the sign. ReadValuesFromSign and SetVariables do
        /// not take it themselves, so only work done inside a lock block is kept apart from other
        /// threads' locked work.
        /// </summary>
        private readonly object _Lock = new object();
        /// <summary>
        /// Supplies the request id of every SET and of v3 GETs, and is constructed with the bounds
        /// 1 and 65535; v1 and v2 GETs use id 0 instead.
        /// </summary>
        private readonly RequestIdGenerator _idGenerator = new RequestIdGenerator(1, 65535);
        /// <summary>
        /// Pixel test results keyed by their Guid. PerformPixelTest adds entries, nothing in this
        /// class removes them, and GetPixelTestResults reads them under _Lock.
        /// </summary>
        private Dictionary<Guid, PixelTestResults> _pixelTestResults = new Dictionary<Guid, PixelTestResults>();

        #endregion

        #region Properties

        /// <summary>
        /// Timeout handed to GetResponse for each single GET and for each SET attempt; the v3
        /// discovery step uses a fixed 60,000 ms instead.
        /// </summary>
        public int CommTimeoutMillis { get; set; } = 5000;
        /// <summary>
        /// Counts both the SET attempts in SetVariables and the status reads in the graphic and
        /// message handshakes. A value of 0 makes SetVariables send nothing and return an empty
        /// list, so callers that compare the returned count then throw.
        /// </summary>
        public int MaxRetries { get; set; } = 10;
        /// <summary>
        /// Row of the message table that SetMessage writes and ReadMessageCRC reads. It is also
        /// sent as the message number in the activation code, except for a blank message, where 1
        /// is sent.
        /// </summary>
        public int UseMsgIndex { get; set; } = 1;

        #endregion


        /// <summary>
        /// Sets up a v1 connection with no unicode conversion, an empty v3 user name and no
        /// authentication or privacy providers.
        /// </summary>
        public NtcipDmsComms(string SignIp, int port, string communityName)
        {
            _SnmpVersion = VersionCode.V1;
            _SignIP = SignIp;
            _Port = port;
            _Community = communityName;
        }

        public NtcipDmsComms(string signIp, int port, string communityName, int snmpVersion, bool unicode = false, string username = "", string auth = "", string priv = "",
            string authp = "", string privp = "")
        {
            // Only 1, 2 and 3 are mapped. Any other number leaves _SnmpVersion at the enum's
            // default value and skips the credential setup, as 1 and 2 also do.
            if (snmpVersion == 1)
            {
                _SnmpVersion = VersionCode.V1;
            }
            else if (snmpVersion == 2)
            {
                _SnmpVersion = VersionCode.V2;
            }
            else if (snmpVersion == 3)
            {
                _SnmpVersion = VersionCode.V3;
                _Username = username;
                // The protocol names are matched exactly and case-sensitively; an empty or unknown
                // name selects the library's DefaultAuthenticationProvider, which adds no
                // authentication.
                switch (authp)
                {
                    case "MD5":
                        _AuthProtocol = new MD5AuthenticationProvider(new OctetString(auth));
                        break;
                    case "SHA":
                        _AuthProtocol = new SHA1AuthenticationProvider(new OctetString(auth));
                        break;
                    case "SHA256":
                        _AuthProtocol = new SHA256AuthenticationProvider(new OctetString(auth));
                        break;
                    default:
                        _AuthProtocol = DefaultAuthenticationProvider.Instance;
                        break;
                }

                // Each privacy provider is built around the authentication provider chosen above,
                // so that switch must run first. An empty or unknown name wraps it in
                // DefaultPrivacyProvider, which adds no encryption. _PrivProtocol is the only
                // provider later given to v3 messages.
                switch (privp)
                {
                    case "DES":
                        _PrivProtocol = new DESPrivacyProvider(new OctetString(priv), _AuthProtocol);
                        break;
                    case "AES":
                        _PrivProtocol = new AESPrivacyProvider(new OctetString(priv), _AuthProtocol);
                        break;
                    case "AES192":
                        _PrivProtocol = new AES192PrivacyProvider(new OctetString(priv), _AuthProtocol);
                        break;
                    case "AES256":
                        _PrivProtocol = new AES256PrivacyProvider(new OctetString(priv), _AuthProtocol);
                        break;
                    default:
                        _PrivProtocol = new DefaultPrivacyProvider(_AuthProtocol);
                        break;
                }
            }

            // These are set for every version, so a v3 connection still carries the community
            // string, which ReadValuesFromSign and SetVariables pass into the v3 messages.
            _unicode = unicode;
            _SignIP = signIp;
            _Port = port;
            _Community = communityName;
        }

        /// <summary>
        /// If the calculated sign crc does not match the actual sign CRC then update the request to use the sign CRC.
        /// </summary>
        public bool UseSignCrcIfDifferentFromCalculated { get; set; }

        /// <summary>
        /// Gets the signs default font.
        /// </summary>
        /// <returns>Returns -1 if there was an error reading the default font from the sign.</returns>
        public int GetDefaultFont()
        {
            // Pattern shared by the single-value getters. They read under the lock with a -1
            // fallback, turn -1 into a DMSCommsException, rethrow DMSCommsException unchanged and
            // wrap anything else with a prefixed message, so the -1 initial value is never
            // returned.
            int defaultFont = -1;
            lock (_Lock)
            {
                try
                {
                    // The -1 fallback covers both a reply without this OID and a value of another
                    // SNMP type than Integer32, which ReadIntValue also treats as missing.
                    defaultFont = ReadIntValueFromSign(OIDConstants.defaultFont, -1);
                    if (defaultFont == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid font number.");
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting default font: " + ex.Message);
                }
            }

            return defaultFont;
        }

        /// <summary>
        /// Gets the currently stored graphics on the sign.
        /// </summary>
        /// <returns>IEnumerable of graphics currently stored on sign.</returns>
        /// <param name="typeOverride">Overrides the graphic type flag treats all stored graphics as the specified type.</param>
        public IEnumerable<DMSGraphics> GetStoredGraphics(DmsGraphicType typeOverride = DmsGraphicType.notUsed)
        {
            // Lists every used row of the graphic table with its pixmap. Block size and table size
            // are each read with their own GET before the scan, and either one failing throws.
            var result = new List<DMSGraphics>();
            var blockSize = GetGraphicBlockSize();
            var maxGraphics = GetMaxGraphics();
            // Rows are numbered from 1, so a sign reporting 3 as its maximum is scanned at rows 1,
            // 2 and 3.
            for (var i = 1; i < maxGraphics + 1; i++)
            {
                // Rows whose status is notUsed, modifying or calculatingID come back null and are
                // skipped. An exception for any row ends the whole listing, and typeOverride is
                // applied to every graphic returned.
                var graphic = GetDMSGraphic(i, blockSize, true, /*Test for W59 Mix*/typeOverride);
                if (graphic != null)
                {
                    result.Add(graphic);
                }

            }

            return result;
        }

        /// <summary>
        /// Sets the foreground color for a classic color sign.
        /// </summary>
        public void SetForegroundColorSimple(DMSColor color)
        {
            // Checks run in this order: the color must have a simple code, then the sign must
            // report the classic color scheme, which costs the several GETs of GetDisplayInfo.
            if (!DMSColorUtils.IsSimpleColor(((int)color)))
            {
                throw new DMSCommsException("The color specified is not a simple color");
            }

            if (GetDisplayInfo().ColorScheme != DmsGraphicType.colorClassic)
            {
                throw new DMSCommsException("The sign is not set for classic color");
            }

            // The simple code is written as an Integer32 to the simple foreground object; failures
            // surface from SetVariables as DMSCommsException.
            var simpleValue = DMSColorUtils.ToSimpleColor(color, 0);
            var fgVar = new Variable(new ObjectIdentifier(OIDConstants.dmsForegroundColorSimple), new Integer32(simpleValue));
            SetVariable(fgVar);
        }

        /// <summary>
        /// Sets the foreground color for a 24bit color sign.
        /// </summary>
        public void SetForegroundColor24Bit(DMSColor color)
        {
            // Chooses the encoding from the sign's color scheme, but all three branches write the
            // same 24-bit foreground OID. A scheme outside these four writes nothing and returns
            // without error.
            var displayInfo = GetDisplayInfo();
            if (displayInfo.ColorScheme == DmsGraphicType.color24bit)
            {
                var val = DMSColorUtils.ToOctetString(color);
                var fgVar = new Variable(new ObjectIdentifier(OIDConstants.dmsForegroundColor24Bit), new OctetString(val));
                SetVariable(fgVar);
            }
            else if (displayInfo.ColorScheme == DmsGraphicType.colorClassic)
            {
                // A classic color sign gets a one-byte octet string holding the color's simple
                // code.
                var val = (byte)DMSColorUtils.ToSimpleColor(color, 0);
                var fgVar = new Variable(new ObjectIdentifier(OIDConstants.dmsForegroundColor24Bit), new OctetString(new[] { val }));
                SetVariable(fgVar);
            }
            else if (displayInfo.ColorScheme == DmsGraphicType.monochome1bit || displayInfo.ColorScheme == DmsGraphicType.monochrom8bit)
            {
                // Monochrome signs get one byte: 0 for Black and 1 for any other color.
                byte val = 1;
                if ((int)color == (int)DMSColor.Black)
                {
                    val = 0;
                }

                var fgVar = new Variable(new ObjectIdentifier(OIDConstants.dmsForegroundColor24Bit), new OctetString(new[] { val }));
                SetVariable(fgVar);
            }
        }

        /// <summary>
        /// Deletes a graphic from the specified index in sign graphic table.
        /// </summary>
        /// <param name="index">Index of graphic to delete.</param>
        public void DeleteGraphic(int index)
        {
            // Deletion only asks the row to move to notUsed and waits for it; no property or
            // bitmap of the row is written.
            var statusOID = OIDConstants.dmsGraphicStatus + "." + index.ToString();

            // A -1 here means the reply lacked the OID or held a non-integer, and it is reported
            // as a read failure before any state change is requested.
            var graphicStatusVal = ReadIntValueFromSign(statusOID, -1);
            if (graphicStatusVal == -1)
            {
                throw new DMSCommsException("Error getting graphic status from sign.");
            }
            else if (graphicStatusVal == (int)DmsGraphicStatus.inUse)
            {
                throw new DMSCommsException("Graphic is currently in use.");
            }
            else if (graphicStatusVal != (int)DmsGraphicStatus.notUsed)
            {
                // Every remaining status, permanent included, is sent the notUsedReq request. A
                // row that is already notUsed falls through, and the method returns without any
                // SET.
                var vars = new List<Variable>();
                lock (_Lock)
                {
                    //request the table entry to go to the not used state. 
                    var setVar = new Variable(new ObjectIdentifier(statusOID), new Integer32((int)DmsGraphicStatus.notUsedReq));
                    vars.Add(setVar);
                    // SetVariables returns the bindings echoed in the reply, so one binding sent
                    // should mean one back; anything else is treated as a refused request.
                    if (SetVariables(vars).Count != 1)
                    {
                        throw new DMSCommsException("Error changing graphic status to not used.");
                    }

                    //wait for change state to complete
                    var status = -1;
                    var retryCount = 0;
                    // At most MaxRetries reads, each followed by a _RetryDelayMillis sleep while
                    // the row is not yet notUsed; with the defaults that is 10 reads and about 2.5
                    // seconds.
                    while (status != (int)DmsGraphicStatus.notUsed && retryCount < MaxRetries)
                    {
                        status = ReadIntValueFromSign(statusOID, -1);
                        if (status != (int)DmsGraphicStatus.notUsed)
                        {
                            Thread.Sleep(NtcipDmsComms._RetryDelayMillis);
                            retryCount += 1;
                        }
                    }

                    //check if int enterring not used state
                    if (status != (int)DmsGraphicStatus.notUsed)
                    {
                        throw new DMSCommsException("Graphic did not enter not used state when attempting delete.");
                    }

                    vars.Clear();
                }
            }
        }

        /// <summary>
        /// Sends the graphic to the display and stores it in the specified sign index.
        /// </summary>
        /// <param name="graphic">The graphic to send.</param>
        public void StoreGraphic(DMSGraphics graphic)
        {
            // Store sequence: check size and row against the sign limits, check the row's current
            // status, ask for modifying and wait for it, write the seven properties, send the
            // bitmap one block per SET, then request readyForUse. A failure at any step leaves the
            // row in whatever state the sign had reached.
            try
            {
                var blockSize = GetGraphicBlockSize();
                var maxSizeBlocks = GetMaxGraphicSizeBlocks();
                // Capacity in bytes is the block size times the blocks per graphic, for example
                // 1024 * 8 = 8192; the graphic's own GetRequiredSizeBytes must not exceed it.
                var maxSizeBytes = blockSize * maxSizeBlocks;

                if (graphic.GetRequiredSizeBytes() > maxSizeBytes)
                {
                    throw new DMSCommsException("The graphic specified is larger than the max graphic size (" + maxSizeBytes +
                                                ") suppoted by the sign.");
                }

                //check for max sign graphics
                var maxSignGraphics = GetMaxGraphics();
                // Only the upper bound is checked here. The row number is the graphic's Index, and
                // it is used as given in every OID below.
                if (graphic.Index > maxSignGraphics)
                {
                    throw new DMSCommsException("Graphic index is beyond max (" + maxSignGraphics + ") supported by sign.");
                }

                var sIndex = graphic.Index.ToString();
                //define oids
                var statusOID = OIDConstants.dmsGraphicStatus + "." + sIndex;
                var heightOID = OIDConstants.dmsGraphicHeight + "." + sIndex;
                var widthOID = OIDConstants.dmsGraphicWidth + "." + sIndex;
                var indexOID = OIDConstants.dmsGraphicIndex + "." + sIndex;
                var numberOID = OIDConstants.dmsGraphicNumber + "." + sIndex;
                var nameOID = OIDConstants.dmsGraphicName + "." + sIndex;
                var transparentEnOID = OIDConstants.dmsGraphicTransparentEnabled + "." + sIndex;
                var transparentColorOID = OIDConstants.dmsGraphicTransparentColor + "." + sIndex;
                var idOID = OIDConstants.dmsGraphicID + "." + sIndex;
                var typeOID = OIDConstants.dmsGraphicType + "." + sIndex;


                //check existing status of graphic at current table position.
                var readVarNames = new string[] { statusOID };
                // The current status is read with its own GET before the lock is taken, so the
                // checks below work on that snapshot.
                var readVars = ReadValuesFromSign(readVarNames);

                Variable readVar = null;
                if (!readVars.TryGetValue(statusOID, out readVar))
                {
                    throw new DMSCommsException(string.Format("Unable to get status of graphic entry {0}", graphic.Index));
                }


                // inUse and calculatingID rows are refused, as are permanent rows. Any other
                // status, including notUsed and readyForUse, may be overwritten.
                var status = ReadIntValue(readVar, -1);
                if (status == -1)
                {
                    throw new DMSCommsException("Error reading graphic status for graphic (" + sIndex + ")");
                }
                else if (status == (int)DmsGraphicStatus.inUse || status == (int)DmsGraphicStatus.calculatingID)
                {
                    throw new DMSCommsException(string.Format("Current graphic {0} is currently in use.  Try blanking sign and try again.", graphic.Index));
                }
                else if (status == (int)DmsGraphicStatus.permanent)
                {
                    throw new DMSCommsException(string.Format("Current graphic at {0} is .  Please choose another index.", graphic.Index));
                }


                //create graphic data variable list
                var tableVars = new List<Variable>();
                // Only the modify handshake is inside the lock; the property and block SETs below
                // run outside it.
                lock (_Lock)
                {
                    //request the table entry to go to the modifying state first. 
                    var setVar = new Variable(new ObjectIdentifier(statusOID), new Integer32((int)DmsGraphicStatus.modifyReq));
                    tableVars.Add(setVar);
                    if (SetVariables(tableVars).Count != 1)
                    {
                        throw new DMSCommsException("Error changing graphic status to modify.");
                    }

                    //wait for sign to enter modify state
                    var signStatus = -1;
                    var retryCount = 0;
                    // Waits for the modifying state with the same MaxRetries and _RetryDelayMillis
                    // budget as the other handshakes.
                    while (signStatus != (int)DmsGraphicStatus.modifying && retryCount < MaxRetries)
                    {
                        signStatus = ReadIntValueFromSign(statusOID, -1);
                        if (signStatus != (int)DmsGraphicStatus.modifying)
                        {
                            Thread.Sleep(NtcipDmsComms._RetryDelayMillis);
                            retryCount += 1;
                        }
                    }

                    //check if entering modifying state
                    if (signStatus != (int)DmsGraphicStatus.modifying)
                    {
                        throw new DMSCommsException("Sign did not enter modifying state when attempting to store graphic.");
                    }

                    tableVars.Clear();
                }

                //setup graphic properties
                var numberVar = new Variable(new ObjectIdentifier(numberOID), new Integer32(graphic.Number));
                tableVars.Add(numberVar);

                var nameVar = new Variable(new ObjectIdentifier(nameOID), new OctetString(graphic.Name));
                tableVars.Add(nameVar);

                var heightVar = new Variable(new ObjectIdentifier(heightOID), new Integer32(graphic.Height));
                tableVars.Add(heightVar);

                var widthVar = new Variable(new ObjectIdentifier(widthOID), new Integer32(graphic.Width));
                tableVars.Add(widthVar);

                var graphicTypeVar = new Variable(new ObjectIdentifier(typeOID), new Integer32((int)graphic.Type));
                tableVars.Add(graphicTypeVar);

                // The transparency flag is sent as Integer32 1 or 0.
                var transparentVal = 0;
                if (graphic.TransparentEnabled)
                {
                    transparentVal = 1;
                }

                var transparentEnVar = new Variable(new ObjectIdentifier(transparentEnOID), new Integer32(transparentVal));
                tableVars.Add(transparentEnVar);

                var transparentColorVar = new Variable(new ObjectIdentifier(transparentColorOID),
                    new OctetString(DMSColorUtils.ToOctetString(graphic.TransparentColor)));
                // With this seventh binding the properties are complete and go out in one SET; the
                // check below needs the sign to echo all seven.
                tableVars.Add(transparentColorVar);


                //issue set
                if (SetVariables(tableVars).Count != tableVars.Count)
                {
                    throw new DMSCommsException("Unable to store graphic base properties.");
                }

                //convert graphic pixmap to bitmap
                //create list of bytes to hold bitmap
                var bitmapList = new List<byte>();
                // Pixels are taken row by row and left to right within a row. Each one is
                // converted by DMSColorUtils.ToNtcipString to spaced hex and then to bytes, so the
                // byte stream is row-major.
                for (var i = 0; i < graphic.Pixmap.Length; i++)
                {
                    for (var j = 0; j < graphic.Pixmap[i].Length; j++)
                    {
                        var bits = DMSColorUtils.ToNtcipString(graphic.Pixmap[i][j]);
                        var bytes = StringToByteArray(bits);
                        foreach (var _byte in bytes)
                        {
                            bitmapList.Add(_byte);
                        }
                    }
                }

                //create array of blocks from bitmap.
                var blockArray = new List<byte[]>();
                // Ceiling division of the bitmap into blocks: 1000 bytes with a 256-byte block
                // size gives 3 full blocks plus a remainder of 232, so 4 blocks.
                var numBlocks = bitmapList.Count / blockSize;
                if (bitmapList.Count % blockSize > 0)
                {
                    numBlocks += 1;
                }

                for (var i = 0; i < numBlocks; i++)
                {
                    if (i < numBlocks - 1)
                    {
                        var block = new byte[blockSize];
                        blockArray.Add(block);
                    }
                    else
                    {
                        // Only the last block is shortened to the bytes left over. In the example
                        // above it holds 1000 - 3 * 256 = 232 bytes, while the earlier blocks are
                        // full size.
                        var block = new byte[bitmapList.Count - ((numBlocks - 1) * blockSize)];
                        blockArray.Add(block);
                    }
                }

                //fill block arrays with data
                for (var i = 0; i < bitmapList.Count; i++)
                {
                    // Byte i goes to block i / blockSize at offset i % blockSize, so byte 700 with
                    // a 256-byte block lands in block 2 at offset 188.
                    var block = Convert.ToInt32(i / blockSize);
                    blockArray[block][i % blockSize] = bitmapList[i];
                }

                //create block variables and set
                tableVars.Clear();
                // Block rows are numbered from 1 under the graphic's row, giving OIDs of the form
                // block-bitmap.index.block. Each block is its own SET, and it must be echoed
                // before the next one is sent.
                for (var i = 1; i <= blockArray.Count; i++)
                {
                    var blockOID = string.Format("{0}.{1}.{2}", OIDConstants.dmsGraphicBlockBitmap, graphic.Index, i);
                    var blockVal = blockArray[i - 1];
                    var blockVar = new Variable(new ObjectIdentifier(blockOID), new OctetString(blockVal));
                    tableVars.Add(blockVar);

                    if (SetVariables(tableVars).Count != tableVars.Count)
                    {
                        throw new DMSCommsException("Unable to store graphic image.");
                    }

                    tableVars.Clear();
                    Thread.Sleep(1);
                }

                tableVars.Clear();

                //enable graphic
                var enableVar = new Variable(new ObjectIdentifier(statusOID), new Integer32((int)DmsGraphicStatus.readyForUseReq));
                // The row is asked for readyForUseReq only after every block SET has been echoed.
                tableVars.Add(enableVar);

                if (SetVariables(tableVars).Count != tableVars.Count)
                {
                    throw new DMSCommsException("Unable to update graphic state.");
                }
            }
            catch (Exception ex)
            {
                // Every exception, DMSCommsException included, is rewrapped here, so callers see
                // one prefix followed by the earlier message text, without RootCause.
                throw new DMSCommsException("Error storing graphic in sign: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the stored graphic from the specified number slot.
        /// </summary>
        /// <param name="number">The number slot the graphic resides in.</param>
        /// <returns>The DMSGraphic if found or null.</returns>
        /// <param name="typeOverride">Overrides the graphic type flag to match the specified type.</param>
        public DMSGraphics GetStoredGraphic(int number, DmsGraphicType typeOverride = DmsGraphicType.notUsed)
        {
            // Looks up a graphic by its Number rather than its table row: rows are first scanned
            // without pixmaps, then the pixmap is fetched for the match only.
            DMSGraphics result = null;

            var blockSize = this.GetGraphicBlockSize();
            // The first scan is bounded by the sign's entry count, so a match stored at a row
            // above that count is only found by the fallback scan below; errors in this scan
            // propagate.
            var maxGraphics = this.GetNumGraphics();
            for (var i = 1; i < maxGraphics + 1; i++)
            {
                var graphic = this.GetDMSGraphic(i, blockSize, false, /*Test for W59 Mix*/typeOverride);
                if (graphic != null && graphic.Number == number)
                {
                    result = graphic;
                    break;
                }
            }

            //Hack to work around font corruption problems on W59.
            if (result == null)
            {
                // Fallback scan of rows 1 to 255, in which a failure on one row is ignored and the
                // scan moves on; the first row whose Number matches wins.
                for (var i = 1; i <= 255; i++)
                {
                    try
                    {
                        var graphic = this.GetDMSGraphic(i, blockSize, false, /*Test for W59 Mix*/typeOverride);
                        if (graphic != null && graphic.Number == number)
                        {
                            result = graphic;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (result != null)
            {
                // The pixmap is fetched once, for the match, using the block size read at the
                // start; null is returned when no row matches.
                ReadPixmap(result, blockSize);
            }

            return result;
        }

        /// <summary>
        /// Returns one stored pixel test result: the newest by request time when Guid.Empty is
        /// passed, otherwise the one stored under that Guid, or null if none is found.
        /// </summary>
        public PixelTestResults GetPixelTestResults(Guid testGuid)
        {
            PixelTestResults result = null;

            if (testGuid == Guid.Empty)
            {
                var results = new List<PixelTestResults>();
                lock (_Lock)
                {
                    // The values are copied into a list under the lock, so the newest-result
                    // search below runs on that copy without holding the lock.
                    results = _pixelTestResults.Values.ToList();
                }

                foreach (var testResult in results)
                {
                    // Only a strictly later time replaces the current pick, so among results with
                    // equal request times the first one enumerated stays; an empty store leaves
                    // result null.
                    if (result == null || testResult.TestRequestedTimeUtc > result.TestRequestedTimeUtc)
                    {
                        result = testResult;
                    }
                }
            }
            else
            {
                lock (_Lock)
                {
                    this._pixelTestResults.TryGetValue(testGuid, out result);
                }
            }

            return result;
        }

        /// <summary>
        /// Queries the sign for the pixel test failure rows
        /// </summary>
        /// <returns>List of pixel failure objects.</returns>
        public List<PixelFailure> GetPixelTestFailureRows()
        {
            // Reads one PixelFailure per pixel-test row, each with its own GET, and returns them
            // in row order; an empty list means the table or test row count was zero.
            var result = new List<PixelFailure>();

            var falureRowValues = GetPixelFailureRows();
            // Failures are read only when the table has rows and the test row count is positive.
            // Each one is read from the pixel test rows (detection type 1).
            if (falureRowValues[0] > 0)
            {
                if (falureRowValues[1] > 0)
                {
                    // Rows run from 1 to the test row count inclusive, so a count of 3 reads rows
                    // .1.1, .1.2 and .1.3.
                    for (var i = 1; i <= falureRowValues[1]; i++)
                    {
                        var fail = new PixelFailure();
                        var failureOIDs = new string[]
                        {
                            OIDConstants.pixelFailureXLocation + ".1." + i.ToString(),
                            OIDConstants.pixelFailureYLocation + ".1." + i.ToString(),
                            OIDConstants.pixelFailureStatus + ".1." + i.ToString()
                        };

                        try
                        {
                            var vals = this.ReadValuesFromSign(failureOIDs);

                            Variable val = null;
                            // An OID absent from the reply leaves that field as the new
                            // PixelFailure had it; a present value that reads as -1 aborts the
                            // scan.
                            if (vals.TryGetValue(failureOIDs[0], out val))
                            {
                                int pixelFailureXLocation = ReadIntValue(val, -1);
                                if (pixelFailureXLocation == -1)
                                {
                                    throw new DMSCommsException("Error getting pixelFailureXLocation");
                                }

                                fail.X = pixelFailureXLocation;
                            }

                            if (vals.TryGetValue(failureOIDs[1], out val))
                            {
                                int pixelFailureYLocation = ReadIntValue(val, -1);
                                if (pixelFailureYLocation == -1)
                                {
                                    throw new DMSCommsException("Error getting pixelFailureYLocation");
                                }

                                fail.Y = pixelFailureYLocation;
                            }

                            if (vals.TryGetValue(failureOIDs[2], out val))
                            {
                                int pixelFailureStatus = ReadIntValue(val, -1);
                                if (pixelFailureStatus == -1)
                                {
                                    throw new DMSCommsException("Error getting pixelFailureStatus");
                                }

                                // The raw status integer is passed on whole, and AddFailureTypes
                                // does the decoding.
                                fail.AddFailureTypes(pixelFailureStatus);
                            }


                            result.Add(fail);
                        }
                        catch (Exception ex)
                        {
                            // A failure on any row ends the whole scan, and the rows already read
                            // are discarded with it.
                            throw new DMSCommsException("Error getting pixel failures: " + ex.Message);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Queries the sign for the pixel test failure rows
        /// </summary>
        /// <returns>Int array with the failure row data.  index 0 number on pixel failures</returns>
        private int[] GetPixelFailureRows()
        {
            // Three counts in order: failure table rows, test rows and message rows; a count
            // missing from the reply stays 0.
            var result = new int[3];

            var failureOIDs = new string[]
            {
                OIDConstants.pixelFailureTableNumRows, OIDConstants.dmsPixelFailureTestRows, OIDConstants.dmsPixelFailureMessageRows
            };

            try
            {
                // All three counts come from one GET, so an error reply for any of them fails the
                // whole read.
                var vals = this.ReadValuesFromSign(failureOIDs);

                Variable val = null;
                if (vals.TryGetValue(failureOIDs[0], out val))
                {
                    int numFailureRows = ReadIntValue(val, -1);
                    if (numFailureRows == -1)
                    {
                        throw new DMSCommsException("Error getting pixelFailureTableNumRows");
                    }

                    result[0] = numFailureRows;
                }

                if (vals.TryGetValue(failureOIDs[1], out val))
                {
                    int testRow = ReadIntValue(val, -1);
                    if (testRow == -1)
                    {
                        throw new DMSCommsException("Error getting dmsPixelFailureTestRows");
                    }

                    result[1] = testRow;
                }

                if (vals.TryGetValue(failureOIDs[2], out val))
                {
                    int messageRow = ReadIntValue(val, -1);
                    if (messageRow == -1)
                    {
                        throw new DMSCommsException("Error getting dmsPixelFailureMessageRows");
                    }

                    result[2] = messageRow;
                }
            }
            catch (Exception ex)
            {
                // This wrapping also catches the method's own DMSCommsExceptions, so their
                // messages gain the prefix.
                throw new DMSCommsException("Error getting pixel failure rows: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets a SignGraphicDescriptor at the specified sign graphic table index pointer
        /// </summary>
        /// <param name="index">The index into the graphics table</param>
        /// <param name="blockSize">The sign specified block size</param>
        /// <param name="getPixmap">Should the pixmap be retrieved</param>
        /// <param name="typeOverride">
        /// Overrides the reported sign color mode.  This is a hack for status boards.  
        /// The GRA 840 states it only supports monochrome graphics but it actually supports graphics of either sting the type to notUsed will use the DMSColorMode to decide what graphics will be used.
        /// </param>
        public DMSGraphics GetDMSGraphic(int index, int blockSize, bool getPixmap = true, DmsGraphicType typeOverride = DmsGraphicType.notUsed)
        {
            // Reads one graphic table row into a DMSGraphics, or returns null when the row is
            // empty or being changed; the pixmap is filled only when getPixmap is true.
            DMSGraphics result = null;
            var statusOID = OIDConstants.dmsGraphicStatus + "." + index.ToString();
            var heightOID = OIDConstants.dmsGraphicHeight + "." + index.ToString();
            var widthOID = OIDConstants.dmsGraphicWidth + "." + index.ToString();
            var indexOID = OIDConstants.dmsGraphicIndex + "." + index.ToString();
            var numberOID = OIDConstants.dmsGraphicNumber + "." + index.ToString();
            var nameOID = OIDConstants.dmsGraphicName + "." + index.ToString();
            var transparentEnOID = OIDConstants.dmsGraphicTransparentEnabled + "." + index.ToString();
            var transparentColorOID = OIDConstants.dmsGraphicTransparentColor + "." + index.ToString();
            var idOID = OIDConstants.dmsGraphicID + "." + index.ToString();
            var typeOID = OIDConstants.dmsGraphicType + "." + index.ToString();

            // All ten columns are fetched in one GET, so an error reply for any of them fails the
            // row as a whole.
            var names = new string[] { statusOID, heightOID, widthOID, indexOID, numberOID,
                nameOID, typeOID, idOID, transparentEnOID, transparentColorOID };

            try
            {
                //read vars from sign.
                var vars = this.ReadValuesFromSign(names);


                Variable val = null;
                // A reply without the status binding returns null without error, just as an unused
                // row does.
                if (vars.TryGetValue(statusOID, out val))
                {
                    var status = ReadIntValue(val, -1);
                    if (status == -1)
                    {
                        throw new DMSCommsException("Error reading graphic status for graphic (" + index.ToString() + ")");
                    }

                    // Magenta stays the transparent color when transparency is off or when fewer
                    // than three color bytes come back.
                    var transparentColor = DMSColor.Magenta;
                    var graphicStatus = (DmsGraphicStatus)status;
                    // Only rows in notUsed, modifying or calculatingID give null; every other
                    // state must supply all the columns below, or the call throws.
                    if (graphicStatus != DmsGraphicStatus.notUsed && graphicStatus != DmsGraphicStatus.modifying && graphicStatus != DmsGraphicStatus.calculatingID)
                    {
                        //read id
                        if (!vars.TryGetValue(idOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic ID at index " + index.ToString());
                        }

                        var id = ReadIntValue(val, -1);
                        if (id == -1)
                        {
                            throw new DMSCommsException("Error getting graphic ID at index " + index.ToString());
                        }

                        //read number
                        if (!vars.TryGetValue(numberOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic ID at index " + index.ToString());
                        }

                        var number = ReadIntValue(val, -1);
                        if (number == -1)
                        {
                            throw new DMSCommsException("Error getting graphic ID at index " + index.ToString());
                        }

                        //read name
                        if (!vars.TryGetValue(nameOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic name at index " + index.ToString());
                        }

                        // A name of another data type reads as an empty string rather than
                        // failing, unlike the integer columns.
                        var name = ReadStringValue(val, "");

                        //read height
                        if (!vars.TryGetValue(heightOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic height at index " + index.ToString());
                        }

                        var height = ReadIntValue(val, -1);
                        if (height == -1)
                        {
                            throw new DMSCommsException("Error getting graphic height at index " + index.ToString());
                        }

                        //read width
                        if (!vars.TryGetValue(widthOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic width at index " + index.ToString());
                        }

                        var width = ReadIntValue(val, -1);
                        if (width == -1)
                        {
                            throw new DMSCommsException("Error getting graphic width at index " + index.ToString());
                        }

                        //read type
                        if (!vars.TryGetValue(typeOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic type at index " + index.ToString());
                        }

                        var graphicType = ReadIntValue(val, -1);
                        if (graphicType == -1)
                        {
                            throw new DMSCommsException("Error getting graphic type at index " + index.ToString());
                        }
                        // The sign's type is used unless typeOverride compares greater than
                        // notUsed. The type chosen here also decides whether ReadPixmap reads one
                        // or three bytes per pixel.
                        var type = (DmsGraphicType)graphicType;

                        //test for typeOverride
                        if (typeOverride > DmsGraphicType.notUsed)
                        {
                            type = typeOverride;
                        }

                        //read index
                        if (!vars.TryGetValue(indexOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic index at table index " + index.ToString());
                        }

                        // The table's own index value, not the row number passed in, becomes
                        // Index, and ReadPixmap uses it in its block OIDs.
                        var graphicIndex = ReadIntValue(val, -1);
                        if (graphicIndex == -1)
                        {
                            throw new DMSCommsException("Error getting graphic indext value at table index " + index.ToString());
                        }

                        //read transparent enabled
                        if (!vars.TryGetValue(transparentEnOID, out val))
                        {
                            throw new DMSCommsException("Error getting graphic transparent enabled flag at index " + index.ToString());
                        }

                        var transparentVal = ReadIntValue(val, -1);
                        if (transparentVal == -1)
                        {
                            throw new DMSCommsException("Error getting graphic transparent enabled flag at index " + index.ToString());
                        }

                        // Any positive value counts as enabled.
                        var transparentEnabled = transparentVal > 0 ? true : false;

                        if (transparentEnabled)
                        {
                            //read transparent color
                            if (!vars.TryGetValue(transparentColorOID, out val))
                            {
                                throw new DMSCommsException("Error getting graphic transparent color at index " + index.ToString());
                            }

                            // ReadOctetString gives spaced hex pairs, such as "FF 00 FF" for three
                            // bytes, so splitting on spaces yields one hex text per byte.
                            var colorBytes = ReadOctetString(val, "").Split(' ');
                            if (colorBytes.Length >= 3)
                            {
                                // When the second and third bytes are both zero, the first byte is
                                // read as a simple color code, so "03 00 00" goes to
                                // FromSimpleColor with 3. Otherwise the bytes are red, green and
                                // blue, so "FF 00 FF" gives FromRGBColor(255, 0, 255).
                                if (colorBytes[2] == "00" && colorBytes[1] == "00")
                                {
                                    transparentColor = DMSColorUtils.FromSimpleColor(Convert.ToInt32(colorBytes[0], 16), DMSColor.Yellow);
                                }
                                else
                                {
                                    var r = Convert.ToByte(colorBytes[0], 16);
                                    var g = Convert.ToByte(colorBytes[1], 16);
                                    var b = Convert.ToByte(colorBytes[2], 16);
                                    transparentColor = DMSColorUtils.FromRGBColor(r, g, b);
                                }
                            }
                        }

                        //create result
                        result = new DMSGraphics
                        {
                            Number = number,
                            Type = type,
                            Id = id,
                            Index = graphicIndex,
                            Name = name,
                            Height = height,
                            Width = width,
                            TransparentEnabled = transparentEnabled,
                            TransparentColor = transparentColor
                        };

                        if (getPixmap)
                        {
                            // The blocks are read straight away using the blockSize passed in,
                            // which must be the sign's own block size for the block count to come
                            // out right.
                            ReadPixmap(result, blockSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The row number is added to every failure, including the DMSCommsExceptions
                // thrown above.
                throw new DMSCommsException("Error getting graphic at index (" + index.ToString() + "): " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reads the pixmap of the graphic blocks starting at index 1
        /// </summary>
        /// <param name="graphic"></param>
        /// <param name="blockSize"></param>
        private void ReadPixmap(DMSGraphics graphic, int blockSize)
        {
            // Fills graphic.Pixmap from the sign's bitmap blocks. Height, Width, Type and Index
            // must already be set, as GetDMSGraphic does before calling it.
            int height = 0;
            int width = 0;

            try
            {
                // Rows are indexed by Height and columns by Width, and the array is replaced even
                // if the read then fails.
                graphic.Pixmap = new DMSColor[graphic.Height][];
                for (var i = 0; i < graphic.Height; i++)
                {
                    graphic.Pixmap[i] = new DMSColor[graphic.Width];
                }

                //determine the bytes per pixel
                var pixelBytes = 1;
                // Three bytes per pixel for color24bit, and one for every other type, monochrome
                // included.
                if (graphic.Type == DmsGraphicType.color24bit)
                {
                    pixelBytes = 3;
                }

                //calculate the blocks to read
                var blocksToRead = (graphic.Height * graphic.Width * pixelBytes + blockSize - 1) / blockSize;
                var data = "";
                for (var i = 1; i < blocksToRead + 1; i++)
                {
                    var bitmapOID = OIDConstants.dmsGraphicBlockBitmap + "." + graphic.Index.ToString() + "." + i.ToString();

                    // Each block is read with its own GET and comes back as spaced hex pairs; a
                    // missing or empty block stops the read with an error.
                    var blockData = this.ReadStringValueFromSign(bitmapOID, "");

                    if (string.IsNullOrEmpty(blockData))
                    {
                        throw new DMSCommsException("No data found for block " + i.ToString());
                    }

                    // The trailing space keeps the last pair of one block apart from the first
                    // pair of the next.
                    data += blockData + " ";
                }

                // Splitting leaves one empty string after the final space, so the loop stops
                // pixelBytes short of the array length. For 600 bytes the array holds 601 items
                // and j runs up to 597 in steps of 3, which still covers the last pixel.
                var bytes = data.Split(' ');

                //fill the pixmap.  Height is row and width is column
                for (var j = 0; j < bytes.Length - pixelBytes; j += pixelBytes)
                {
                    var index = j;
                    // Row and column come from the byte offset: with Width 20 and 3 bytes per
                    // pixel, offset 66 is pixel 22, which is row 1, column 2.
                    height = index / (pixelBytes * graphic.Width);
                    width = (index / pixelBytes) % graphic.Width;

                    //bounds check buffer overflow
                    if (height >= graphic.Height)
                    {
                        // Bytes beyond Height rows, such as padding in the last block, end the
                        // fill; pixels not reached keep the array's default value.
                        _logger.TraceDebug("Buffer overflow height!");
                        break;
                    }

                    if (width >= graphic.Width)
                    {
                        _logger.TraceDebug("Buffer overflow width!");
                        break;
                    }

                    if (pixelBytes == 1)
                    {
                        // One byte is a simple color code, with Yellow given to FromSimpleColor as
                        // the fallback.
                        var simpleVal = Convert.ToByte(bytes[j], 16);
                        graphic.Pixmap[height][width] = DMSColorUtils.FromSimpleColor(simpleVal, DMSColor.Yellow);
                    }
                    else
                    {
                        // Three consecutive bytes are red, green and blue, in that order.
                        var r = Convert.ToByte(bytes[j], 16);
                        var g = Convert.ToByte(bytes[j + 1], 16);
                        var b = Convert.ToByte(bytes[j + 2], 16);

                        graphic.Pixmap[height][width] = DMSColorUtils.FromRGBColor(r, g, b);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown as DMSCommsException, and the partly filled
                // Pixmap stays on the graphic.
                string msg = "Unable to read graphics bitmap: " + ex.Message;
                _logger.TraceError(ex, msg);
                throw new DMSCommsException(msg);
            }
        }

        /// <summary>
        /// Gets the maximum confiured brightness level for a sign in manual mode.
        /// </summary>
        /// <returns>Sign max level property or -1 if the sign did not supply a valid value.</returns>
        public int GetMaxManualBrightnessLevel()
        {
            // The same guarded single read as GetDefaultFont, here for the number of brightness
            // levels; SetBrightness uses it as the highest level allowed in manual modes.
            var maxLevel = -1;

            lock (_Lock)
            {
                try
                {
                    maxLevel = this.ReadIntValueFromSign(OIDConstants.dmsIllumNumBrightLevels, -1);
                    if (maxLevel == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid max brightness level.");
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting max brightness level: " + ex.Message);
                }
            }

            return maxLevel;
        }

        /// <summary>
        /// Gets the current brightness mode
        /// </summary>
        /// <returns>The mode</returns>
        public BrightnessStatus GetBrightnessStatus()
        {
            // Two GETs under the lock: first the illumination control value, which is mapped to a
            // BrightnessMode, then the current brightness level.
            var result = new BrightnessStatus();

            lock (_Lock)
            {
                try
                {
                    var illumControl = this.ReadIntValueFromSign(OIDConstants.dmsIllumControl, -1);
                    if (illumControl == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid number of graphics.");
                    }

                    // Mapping of the control value: 2 gives photocell, 3 timer, 4 and 6 manual, 5
                    // manualDirect, and any other value other.
                    switch (illumControl)
                    {
                        case 4:
                            result.Mode = BrightnessMode.manual;
                            break;
                        case 5:
                            result.Mode = BrightnessMode.manualDirect;
                            break;
                        case 6:
                            result.Mode = BrightnessMode.manual;
                            break;
                        case 2:
                            result.Mode = BrightnessMode.photocell;
                            break;
                        case 3:
                            result.Mode = BrightnessMode.timer;
                            break;
                        default:
                            result.Mode = BrightnessMode.other;
                            break;
                    }

                    // The level is stored as the sign reports it; a -1 from a missing or
                    // non-integer reply is an error.
                    var status = this.ReadIntValueFromSign(OIDConstants.dmsIllumBrightLevelStatus, -1);
                    if (status == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid brightness level status.");
                    }

                    result.Level = status;
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting brightness status: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the controller brightness mode.
        /// </summary>
        /// <param name="mode">Mode to set the controller to</param>
        /// <param name="level">Only relevent for manual mode to set the brightness level</param>
        public void SetBrightness(BrightnessMode mode, int level)
        {
            // Only manualDirect, manualIndexed, other, timer and photocell are accepted;
            // BrightnessMode.manual is not in the list and is refused.
            if (mode != BrightnessMode.manualDirect && mode != BrightnessMode.manualIndexed && mode != BrightnessMode.other && mode != BrightnessMode.timer
                && mode != BrightnessMode.photocell)
            {
                throw new DMSCommsException("Unsupported brightness mode (" + ((int)mode).ToString() + ")");
            }

            // 255 is the ceiling used when the sign's level count cannot be read.
            var maxLevel = 255;
            try
            {
                if (mode == BrightnessMode.manualDirect || mode == BrightnessMode.manualIndexed)
                {
                    try
                    {
                        // Any failure reading the level count is swallowed, which leaves the 255
                        // ceiling in place.
                        maxLevel = GetMaxManualBrightnessLevel();
                    }
                    catch (Exception e)
                    {
                    }


                    // Levels from 0 up to the ceiling inclusive pass, so with a sign reporting 16
                    // levels, 16 is accepted and 17 is refused.
                    if (level < 0 || level > maxLevel)
                    {
                        throw new DMSCommsException("Invalid brightness level (" + level.ToString() + ").  Max level for sign is " + maxLevel.ToString());
                    }
                }

                // The mode is only written when GetBrightnessStatus reports a different one, which
                // adds its two GETs to every call.
                if (GetBrightnessStatus().Mode != mode)
                {
                    // The enum's integer value is written as it is, so BrightnessMode's numbering
                    // is what the sign receives.
                    var modeVar = new Variable(new ObjectIdentifier(OIDConstants.dmsIllumControl), new Integer32((int)mode));
                    SetVariable(modeVar);
                }

                if (mode == BrightnessMode.manualDirect || mode == BrightnessMode.manualIndexed)
                {
                    // The level is written after the mode, and only for the two manual modes.
                    var levelVar = new Variable(new ObjectIdentifier(OIDConstants.dmsIllumManLevel), new Integer32(level));
                    SetVariable(levelVar);
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DMSCommsException("Error setting brightness level: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the max graphic size in bytes by multiplying the GraphicBlockSize and GraphicMaxBlocks properties.
        /// </summary>
        /// <returns>Returns -1 if there was an error communicating with the sign.</returns>
        public int GetMaxGraphicSizeBytes()
        {
            // Both getters throw on failure rather than return -1, so the product is only built
            // from values the sign supplied.
            var blockSize = this.GetGraphicBlockSize();
            var maxSizeBlocks = this.GetMaxGraphicSizeBlocks();
            return blockSize * maxSizeBlocks;
        }

        /// <summary>
        /// Gets the number of graphic entries from the sign.
        /// </summary>
        /// <returns>Returns -1 if the value cannot be read from the sign.</returns>
        public int GetNumGraphics()
        {
            // Reads the number of graphic entries; GetStoredGraphic uses it to bound its first
            // scan.
            var result = -1;

            lock (_Lock)
            {
                try
                {
                    result = this.ReadIntValueFromSign(OIDConstants.dmsGraphicNumEntries, -1);
                    if (result == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid number of graphics.");
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting number of graphic entries: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the NTCIP reported graphic block size
        /// </summary>
        /// <returns>Returns -1 if it was unable to read from the sign.</returns>
        public int GetGraphicBlockSize()
        {
            // Block size in bytes for graphic bitmaps, read fresh on each call; StoreGraphic and
            // ReadPixmap cut and count blocks with it.
            var result = -1;

            lock (_Lock)
            {
                try
                {
                    result = this.ReadIntValueFromSign(OIDConstants.dmsGraphicBlockSize, -1);
                    if (result == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid block size.");
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting graphic block size: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the NTCIP reported maximum number of graphics.
        /// </summary>
        /// <returns>Returns -1 if it was unable to read from the sign.</returns>
        public int GetMaxGraphics()
        {
            // Number of rows in the graphic table; GetStoredGraphics scans that many rows, and
            // StoreGraphic bounds Index by it.
            var result = -1;

            lock (_Lock)
            {
                try
                {
                    result = this.ReadIntValueFromSign(OIDConstants.dmsGraphicMaxEntries, -1);
                    if (result == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid max graphics.");
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting max graphics: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the NTCIP reported maximum number of blocks per graphic object.
        /// </summary>
        /// <returns>Returns -1 if it was unable to read from the sign.</returns>
        int GetMaxGraphicSizeBlocks()
        {
            // Blocks allowed per graphic; it is multiplied by the block size to get the byte limit
            // that StoreGraphic checks.
            var result = -1;

            lock (_Lock)
            {
                try
                {
                    result = this.ReadIntValueFromSign(OIDConstants.dmsGraphicMaxSize, -1);
                    if (result == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid max graphic size.");
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting max graphic size: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the short hardware error status.
        /// </summary>
        /// <returns>The sign's short error status.</returns>
        public HWStatus GetHWStatus()
        {
            // Splits the sign's short error status into flags, one bit each, under the lock.
            var result = new HWStatus();

            lock (_Lock)
            {
                try
                {
                    var statusVal = this.ReadIntValueFromSign(OIDConstants.shortErrorStatus, -1);
                    if (statusVal == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid error data.");
                    }

                    //walk status flag with bit mask to derive status.
                    var bitmask = (int)Math.Pow(2, 1);
                    // Bit 0 is not examined, and bits 1 to 14 each set one flag. A value of 36
                    // (bits 2 and 5) sets PowerError and PixelError and leaves the rest false.
                    result.CentralCommError = (statusVal & bitmask) != 0;

                    bitmask = (int)Math.Pow(2, 2);
                    result.PowerError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 3);
                    result.AttachedDeviceError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 4);
                    result.LampError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 5);
                    result.PixelError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 6);
                    result.PhotoCellError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 7);
                    result.MessageError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 8);
                    result.ControllerError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 9);
                    result.TemperatureWarning = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 10);
                    result.ClimateControlError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 11);
                    result.CriticalTemperatureError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 12);
                    result.DrumSignRotorError = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 13);
                    result.DoorOpenWarning = (statusVal & bitmask) != 0;
                    bitmask = (int)Math.Pow(2, 14);
                    result.HumidityWarning = (statusVal & bitmask) != 0;
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting short error status: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the informational aspects of the sign based on what the controller reports.
        /// </summary>
        /// <returns>The sign info description object.</returns>
        public DisplayInfo GetDisplayInfo()
        {
            // Gathers display facts in up to three exchanges: HasBeacons, one GET of seven
            // objects, and, for non-24-bit schemes, one more GET of the simple foreground color.
            var result = new DisplayInfo();

            // Beacon support is read first, and a failure there throws before any other object is
            // requested.
            result.HasBeacons = HasBeacons();

            var table = new string[]
            {
                OIDConstants.dmsSignType,
                OIDConstants.vmsCharacterHeightPixels,
                OIDConstants.vmsCharacterWidthPixels,
                OIDConstants.vmsSignHeightPixels,
                OIDConstants.vmsSignWidthPixels,
                OIDConstants.dmsColorScheme,
                OIDConstants.dmsForegroundColor24Bit,
            };

            // Failures of this GET, an error reply included, surface as the library's own
            // exceptions, since nothing here wraps them.
            var vars = this.ReadValuesFromSign(table);

            result.SignType = SignType.Other;
            Variable val = null;

            if (vars.TryGetValue(OIDConstants.dmsSignType, out val))
            {
                var type = ReadIntValue(val, -1);
                if (type == -1)
                {
                    throw new DMSCommsException("Error reading sign type");
                }

                // Each sign type is matched by its enum value or by an extra code: 132 for
                // CharMatrix, 133 for LineMatrix and 134 for FullMatrix; anything else stays
                // Other.
                if (type == (int)SignType.CharMatrix || type == 132)
                {
                    result.SignType = SignType.CharMatrix;
                }
                else if (type == (int)SignType.LineMatrix || type == 133)
                {
                    result.SignType = SignType.LineMatrix;
                }
                else if (type == (int)SignType.FullMatrix || type == 134)
                {
                    result.SignType = SignType.FullMatrix;
                }
            }

            // Each size defaults to -1 when the reply lacks it, and a non-integer value also reads
            // as -1.
            result.CharHeightPixels = -1;
            if (vars.TryGetValue(OIDConstants.vmsCharacterHeightPixels, out val))
            {
                result.CharHeightPixels = ReadIntValue(val, -1);
            }

            result.CharWidthPixels = -1;
            if (vars.TryGetValue(OIDConstants.vmsCharacterWidthPixels, out val))
            {
                result.CharWidthPixels = ReadIntValue(val, -1);
            }

            result.SignHeightPixels = -1;
            if (vars.TryGetValue(OIDConstants.vmsSignHeightPixels, out val))
            {
                result.SignHeightPixels = ReadIntValue(val, -1);
            }

            result.SignWidthPixels = -1;
            if (vars.TryGetValue(OIDConstants.vmsSignWidthPixels, out val))
            {
                result.SignWidthPixels = ReadIntValue(val, -1);
            }

            // colorClassic is assumed when the scheme is absent or is not an integer.
            result.ColorScheme = DmsGraphicType.colorClassic;
            if (vars.TryGetValue(OIDConstants.dmsColorScheme, out val))
            {
                result.ColorScheme = (DmsGraphicType)ReadIntValue(val, (int)result.ColorScheme);
            }

            if (result.ColorScheme == DmsGraphicType.color24bit)
            {
                //read default color
                result.DefaultForegroundColor = DMSColor.Yellow;
                // Only a three-byte value is taken as red, green and blue; any other length keeps
                // Yellow.
                if (vars.TryGetValue(OIDConstants.dmsForegroundColor24Bit, out val) && val != null)
                {
                    var rawColor = ReadOctetStringBytes(val, new byte[0]);
                    if (rawColor.Length == 3)
                    {
                        result.DefaultForegroundColor = DMSColorUtils.FromRGBColor(rawColor[0], rawColor[1], rawColor[2]);
                    }
                }
            }
            else
            {
                //read default color
                var colorVal = this.ReadIntValueFromSign(OIDConstants.dmsForegroundColorSimple, -1);
                // A missing or non-integer simple color leaves DefaultForegroundColor as
                // DisplayInfo initializes it, not Yellow.
                if (colorVal != -1)
                {
                    result.DefaultForegroundColor = DMSColorUtils.FromSimpleColor(colorVal, DMSColor.Yellow);
                }
            }

            return result;
        }


        /// <summary>
        /// Reports beacon support from the beacon type object, read under the lock; a failed read
        /// throws.
        /// </summary>
        public bool HasBeacons()
        {
            var result = false;

            lock (this._Lock)
            {
                try
                {
                    var val = this.ReadIntValueFromSign(OIDConstants.dmsBeaconType, -1);
                    if (val == -1)
                    {
                        throw new DMSCommsException("Sign did not return valid beacon type.");
                    }

                    // Every beacon type except 2 counts as having beacons.
                    if (val != 2)
                    {
                        result = true;
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting default font: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the signs default font
        /// </summary>
        /// <param name="fontIndex">
        /// The numerical index value of the font to make default must be between 1 and 255.
        /// This value is the "fontIndex" property of a Font returned by GetFont().
        /// The default font for most color signs is 254, and for most monochrome boards is 11.
        /// </param>
        public void SetDefaultFont(int fontIndex)
        {
            // Accepts 1 to 255 inclusive, so 0 and 256 are refused before any traffic.
            if (fontIndex <= 0 || fontIndex > 255)
            {
                throw new DMSCommsException("Default font must be a number between 1 and 255.");
            }

            lock (_Lock)
            {
                try
                {
                    var vars = new List<Variable>();

                    // The index is written as given; nothing here checks that a font exists at it.
                    var var = new Variable(new ObjectIdentifier(OIDConstants.defaultFont), new Integer32(fontIndex));
                    SetVariable(var);
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error setting default font: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Indicate if the sign is currently blank.
        /// </summary>
        /// <returns>True if the sing is blank.</returns>
        public bool IsBlank()
        {
            // Holds the lock across GetCurrentMessage and applies DMSMessage.IsBlank to the
            // result.
            bool result = false;
            lock (_Lock)
            {
                result = GetCurrentMessage().IsBlank();
            }

            return result;
        }

        /// <summary>
        /// Gets the specified font from the sign.
        /// </summary>
        /// <param name="fontIndex">The index number of the font to get.</param>
        /// <param name="forceFullScan">Forces the entire font table to be scanned.  By default the font scan is canceled after 50 character indices are scanned with a .</param>
        /// <returns>Returns the font.</returns>
        public Font GetFont(int fontIndex, bool forceFullScan)
        {
            // Builds a Font from the font's entry row and its character rows, reading one GET per
            // character.
            Font result = null;

            lock (_Lock)
            {
                try
                {
                    // The character count both bounds the scan and sizes the array; a missing or
                    // non-integer reply gives 0xFFFF, which can mean up to 65,535 character reads.
                    var maxCharVal = ReadIntValueFromSign(OIDConstants.maxFontCharacters, 0xFFFF);

                    //get font entry
                    var fontEntry = this.GetFontEntry(fontIndex);
                    if (fontEntry == null)
                    {
                        throw new DMSCommsException("Unable to find a font entry at index: " + fontIndex.ToString());
                    }

                    result = new Font();
                    result.Info = fontEntry;

                    //walk through the font table from 1 to the specifed max character pointer.
                    //this could potentially be a very long and useless function call if the font is huge or in a bad state.  
                    var emptyFontCount = 0;
                    // Every slot gets an empty FontChar first, so positions the scan does not
                    // reach are empty rather than null.
                    result.Characters = new FontChar[maxCharVal];
                    for (var i = 0; i < maxCharVal; i++)
                    {
                        result.Characters[i] = new FontChar();
                    }

                    // Character rows run from 1 and are stored at i - 1. Without forceFullScan the
                    // scan stops at the first row with no number or width, or after 50 empty
                    // bitmaps in a row. If characters 1 to 65 have bitmaps and 66 onward are
                    // empty, it stops after reading row 115.
                    for (var i = 1; i <= maxCharVal; i++)
                    {
                        var fontChar = this.GetFontChar(fontIndex, i);
                        if (fontChar != null)
                        {
                            result.Characters[i - 1] = fontChar;
                            if (fontChar.Bitmap.Length > 0)
                            {
                                emptyFontCount = 0;
                            }
                            else
                            {
                                emptyFontCount += 1;
                                if (emptyFontCount >= 50 && !forceFullScan)
                                {
                                    break;
                                }
                            }
                        }
                        else if (!forceFullScan)
                        {
                            break;
                        }
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error getting font: " + ex.Message);
                }
            }

            return result;
        }


        /// <summary>
        /// Deletes the font at the specified index.
        /// </summary>
        /// <param name="fontIndex">Index to delete</param>
        public void DeleteFont(int fontIndex)
        {
            // Accepts 1 to 256 inclusive, one more index than SetDefaultFont allows.
            if (fontIndex <= 0 || fontIndex > 256)
            {
                throw new DMSCommsException("The specified font index is out of bounds.");
            }

            lock (_Lock)
            {
                try
                {
                    var statusOID = OIDConstants.fontStatus + "." + fontIndex.ToString();

                    FontStatus fontStatus = FontStatus.unmanaged;
                    // useFontStatus is false when the status object cannot be read; fontStatus is
                    // then unmanaged, so the in-use check below passes.
                    var useFontStatus = ReadFontStatus(statusOID, out fontStatus);

                    if (useFontStatus)
                    {
                        //if font is permanent or inUse, try again after waiting a moment.
                        for (var i = 1; i < 3; i++)
                        {
                            // A permanent or inUse font is read again at most twice, 500 ms apart,
                            // before the check below refuses it.
                            if (fontStatus != FontStatus.permanent && fontStatus != FontStatus.inUse)
                            {
                                break;
                            }

                            Thread.Sleep(500);
                            ReadFontStatus(statusOID, out fontStatus);
                        }
                    }

                    if (fontStatus == FontStatus.inUse || fontStatus == FontStatus.permanent)
                    {
                        throw new DMSCommsException("Font " + fontIndex.ToString() + " cannot be deleted because it is in use or permanent.");
                    }

                    var vars = new List<Variable>();

                    //if the font status could not be read from the sign then just assume the font is permanent
                    if (useFontStatus)
                    {
                        // With a readable status, the font is first taken to notUsed and waited
                        // for, then put into modify before its height is cleared.
                        vars.Add(new Variable(new ObjectIdentifier(statusOID), new Integer32((int)FontStatus.notUsedReq)));
                        SetVariables(vars);

                        var start = DateTime.Now.Ticks;
                        //very max 300 seconds (5 min)
                        long elapsedSeconds = 0;

                        // The status is kept as a byte, so a -1 fallback reads as 255 and simply
                        // keeps the loop waiting; failed reads are logged and the wait goes on.
                        var status = (byte)DmsGraphicStatus.inUse;

                        while (status != (int)DmsGraphicStatus.notUsed && elapsedSeconds < 300)
                        {
                            try
                            {
                                status = (byte)this.ReadIntValueFromSign(statusOID.ToString(), -1);
                            }
                            catch (Exception ex)
                            {
                                _logger.TraceError(ex, "Error communicating with sign: " + ex.Message);
                            }
                            finally
                            {
                                if (status != (int)DmsGraphicStatus.notUsed)
                                {
                                    //sleep for a bit as it can take time
                                    Thread.Sleep(1000);
                                    // Ticks are 100-nanosecond units, so dividing by 10,000,000
                                    // gives whole seconds; the wait ends once 300 seconds are
                                    // reached.
                                    elapsedSeconds = (DateTime.Now.Ticks - start) / 10000000;
                                    _logger.TraceDebug(string.Format("Font modification request has been in progress for {0} seconds.", elapsedSeconds));
                                }
                            }
                        }

                        if (status != (int)DmsGraphicStatus.notUsed)
                        {
                            throw new DMSCommsException("DMS did not change to font status of not used.");
                        }

                        vars.Clear();
                        // The reply to the modify request is not checked here, and the height
                        // write follows at once.
                        vars.Add(new Variable(new ObjectIdentifier(statusOID), new Integer32((int)FontStatus.modifyReq)));
                        SetVariables(vars);
                    }

                    //set the font H to 0 which clears out the font
                    vars.Clear();
                    // Writing a height of 0 is what clears the font, and it is sent whether or not
                    // the status could be read.
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.fontHeight + "." + fontIndex.ToString()),
                        new Integer32(0)));
                    SetVariables(vars);

                    //try to set the status to deleted
                    try
                    {
                        vars.Clear();
                        // A failure of this final notUsedReq is ignored for fonts without a
                        // readable status and rethrown for the others.
                        vars.Add(new Variable(new ObjectIdentifier(statusOID.ToString()), new Integer32((int)FontStatus.notUsedReq)));
                        SetVariables(vars);
                    }
                    catch (Exception e)
                    {
                        //ignore this as it may not restore font status
                        if (useFontStatus)
                        {
                            throw e;
                        }
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    // Here the original exception is kept as RootCause.
                    throw new DMSCommsException("Error deleting font: " + ex.Message) { RootCause = ex };
                }
            }
        }

        /// <summary>
        /// Reads a font status: it returns true with the value when the read works and false when
        /// it does not. A NoSuchName error reply gives false with unmanaged, any other error status
        /// in a response is rethrown, and other failures give false.
        /// </summary>
        private bool ReadFontStatus(string fontStatusOID, out FontStatus value)
        {
            bool result = false;
            value = FontStatus.unmanaged;

            try
            {
                // A reply without the binding still counts as success, and the -1 fallback becomes
                // (FontStatus)(-1).
                value = (FontStatus)ReadIntValueFromSign(fontStatusOID, -1);
                result = true;
            }
            catch (DMSCommsException dce)
            {
                // ReadIntValueFromSign wraps the library's ErrorException as RootCause, which is
                // how the SNMP error status is reached here.
                ErrorException err = dce.RootCause as ErrorException;
                if (err != null)
                {
                    if (err.Body != null)
                    {
                        ResponseMessage respMsg = err.Body as ResponseMessage;
                        if (respMsg != null)
                        {
                            if (respMsg.ErrorStatus == ErrorCode.NoSuchName)
                            {
                                value = FontStatus.unmanaged;
                            }
                            else
                            {
                                throw dce;
                            }
                        }
                    }
                }
                // Both NoSuchName and errors without a readable response body end here, with value
                // still unmanaged.
                result = false;
            }
            catch (System.Exception e)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Defines or replaces a font stored on the controller.  The font must be big enough to hold all of its characters.  Call GetFont to read a sign font so its storage size will be known.
        /// </summary>
        /// <param name="fontIndex">The index of the font to define, must be between 1 and 255.</param>
        /// <param name="font">The font to store on the controller.</param>
        public void StoreFont(int fontIndex, Font font)
        {
            // Writes a whole font. It refuses permanent or inUse fonts, requests modify and waits
            // when the status is readable, writes the entry values, then each character, then
            // requests readyForUse.
            lock (_Lock)
            {
                try
                {
                    var fontStatus = $"{OIDConstants.fontStatus}.{fontIndex}";

                    var startSeconds = 0L;
                    var start = DateTime.Now.Ticks;

                    _logger.TraceDebug("Store font operation in progress: .");

                    FontStatus fontStatusValue;
                    // When the status cannot be read the value is unmanaged, so the check passes
                    // and all the status handshakes below are skipped.
                    var performFontStatusChecks = ReadFontStatus(fontStatus, out fontStatusValue);
                    if (fontStatusValue == FontStatus.permanent || fontStatusValue == FontStatus.inUse)
                    {
                        throw new DMSCommsException("Font is currently in use or is permanent.  Operation cannnot continue.");
                    }

                    //Try to get the font status. If it can't be read from the sign, skip the font status checks
                    var vars = new List<Variable>();
                    if (performFontStatusChecks)
                    {
                        // The reply count of the modify request is not checked; the loop below
                        // watches the status instead.
                        vars.Add(new Variable(new ObjectIdentifier(fontStatus), new Integer32((int)FontStatus.modifyReq)));
                        SetVariables(vars);

                        //enter modify loop.
                        var status = (byte)FontStatus.modifyReq;

                        //wait for 15min
                        while (status != (int)FontStatus.modifying && startSeconds < 15 * 60)
                        {
                            try
                            {
                                // The fallback is modifyReq itself, so a reply without the binding
                                // keeps the loop waiting; the wait is bounded at 15 * 60 = 900
                                // seconds.
                                status = (byte)this.ReadIntValueFromSign(fontStatus, (byte)FontStatus.modifyReq);
                            }
                            catch (Exception ex)
                            {
                                _logger.TraceDebug("Error communicating with sign: " + ex.Message);
                            }
                            finally
                            {
                                if (status != (int)FontStatus.modifying)
                                {
                                    //on first write to a font it can take some time to start so sleep for a bit and calc elapsed secs.
                                    Thread.Sleep(1000);
                                    startSeconds = (DateTime.Now.Ticks - start) / 10000000;
                                    _logger.TraceDebug(
                                        $"Font modification request has been in progress for {startSeconds} seconds.");
                                }
                            }
                        }
                    }
                    vars.Clear();

                    //set font entry variables
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.fontHeight + "." + fontIndex),
                        new Integer32(font.Info.FontHeight)));
                    // The height is sent alone, before the other entry values, which go together
                    // in the next SET.
                    SetVariables(vars);

                    vars.Clear();
                    // The font number written is the table row itself, so a font stored at row 5
                    // gets number 5.
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.fontNumber + "." + fontIndex),
                        new Integer32(fontIndex)));
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.fontName + "." + fontIndex),
                        new OctetString(font.Info.FontName)));
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.fontCharSpacing + "." + fontIndex),
                        new Integer32(font.Info.FontCharSpacing)));
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.fontLineSpacing + "." + fontIndex),
                        new Integer32(font.Info.FontLineSpacing)));
                    SetVariables(vars);

                    //walk through each character
                    var i = 1;
                    foreach (var fontChar in font.Characters)
                    {
                        // i is the character row being written. The first 255 characters are
                        // always taken; after that only characters with a Number above 0 are
                        // taken, and skipped ones do not advance i.
                        if (i <= 255 || fontChar.Number > 0)
                        {
                            var fontCharVars = new List<Variable>();

                            //setup character properties
                            var widthOID = new ObjectIdentifier(OIDConstants.characterWidth + "." + fontIndex + "." + i);
                            // The character row is i, not fontChar.Number, so rows are filled in
                            // the order of font.Characters.
                            fontCharVars.Add(new Variable(widthOID, new Integer32(fontChar.Width)));

                            var bitmapOID = new ObjectIdentifier(OIDConstants.characterBitmap + "." + fontIndex + "." + i);

                            //only characters with bitmap data are sent to the controller
                            var bitmapBytes = StringToByteArray(fontChar.Bitmap);
                            // Width and bitmap are sent together only when the bitmap parses to at
                            // least one byte; a character with no bitmap sends nothing but still
                            // takes up row i.
                            if (bitmapBytes.Length > 0)
                            {
                                fontCharVars.Add(new Variable(bitmapOID,
                                    new OctetString(StringToByteArray(fontChar.Bitmap))));

                                //issue a set
                                SetVariables(fontCharVars);
                            }

                            i++;

                            startSeconds = (DateTime.Now.Ticks - start) / 10000000;
                            _logger.TraceDebug(
                                $"Font modification request has been in progress for {startSeconds} seconds.");
                        }
                    }

                    if (performFontStatusChecks)
                    {
                        vars.Clear();

                        //request the font be ready for use
                        vars.Add(new Variable(new ObjectIdentifier(fontStatus), new Integer32((int)FontStatus.readyForUseReq)));
                        // readyForUseReq is only sent when the status was readable, matching the
                        // modify request above.
                        SetVariables(vars);
                    }
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DMSCommsException("Error storing font: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Configures the specified glyph of the font at the specified index.
        /// </summary>
        /// <param name="fontIndex">Index of the font who's glyph will be configured.</param>
        /// <param name="fontChar">The font glyph to set.</param>
        public void ConfigureFontCharacter(int fontIndex, FontChar fontChar)
        {
            lock (_Lock)
            {
                try
                {
                    // Only negative indexes are refused; 0 is let through.
                    if (fontIndex < 0)
                    {
                        var error = "Invalid font index: " + fontIndex.ToString();
                        _logger.TraceError(error);
                        throw new DMSCommsException(error);
                    }

                    // The sign is blanked before the font is put into modify, through SetMessage
                    // under the same lock.
                    Blank();

                    //enter font config mode
                    var fontStatusOID = OIDConstants.fontStatus + "." + fontIndex.ToString();
                    var vars = new List<Variable>();
                    vars.Add(new Variable(new ObjectIdentifier(fontStatusOID), new Integer32((int)FontStatus.modifyReq)));
                    SetVariables(vars);

                    var start = DateTime.Now.Ticks;
                    var secs = 0L;
                    _logger.TraceDebug("Store font character operation in progress: .");

                    //wait up to 15 min for modification state
                    var status = (byte)FontStatus.modifyReq;
                    while (status != (int)FontStatus.modifying && secs < 15 * 60)
                    {
                        try
                        {
                            // The same wait as in StoreFont: modifyReq is the fallback, so a
                            // missing reply keeps the loop waiting, for up to 900 seconds.
                            status = (byte)this.ReadIntValueFromSign(fontStatusOID, (byte)FontStatus.modifyReq);
                        }
                        catch (Exception ex)
                        {
                            _logger.TraceError("Error communicating with sign: " + ex.Message);
                        }
                        finally
                        {
                            if (status != (int)FontStatus.modifying)
                            {
                                Thread.Sleep(1000);
                                secs = (DateTime.Now.Ticks - start) / 10000000;
                                _logger.TraceDebug(string.Format("Font char modification request has been in progress for {0} seconds.", secs));
                            }
                        }
                    }

                    // The character row is fontChar.Number, and width and bitmap go in one SET. A
                    // negative Number skips the write, but the font is still asked for
                    // readyForUse.
                    if (fontChar.Number >= 0)
                    {
                        //setup form and post font char to sign
                        var fontCharVars = new List<Variable>();
                        var widthOID = OIDConstants.characterWidth + "." + fontIndex.ToString() + "." + fontChar.Number.ToString();
                        fontCharVars.Add(new Variable(new ObjectIdentifier(widthOID), new Integer32(fontChar.Width)));

                        var bitmapOID = new ObjectIdentifier(OIDConstants.characterBitmap + "." + fontIndex.ToString() + "." + fontChar.Number.ToString());

                        var bitmap = new OctetString(StringToByteArray(fontChar.Bitmap));

                        fontCharVars.Add(new Variable(bitmapOID, bitmap));
                        SetVariables(fontCharVars);
                    }

                    //update font status
                    vars.Clear();
                    vars.Add(new Variable(new ObjectIdentifier(fontStatusOID), new Integer32((int)FontStatus.readyForUseReq)));
                    SetVariables(vars);
                }
                catch (DMSCommsException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    var rootCause = new DMSCommsException("Error configuring font character: " + ex.Message);
                    rootCause.RootCause = ex;
                    throw rootCause;
                }
            }
        }

        /// <summary>
        /// Gets an Enumberable list of fonts currently stored by the sign.
        /// </summary>
        /// <param name="checkFullTable">Specify a full read of all possible font locations in the font table.  Usually this means in the table but not in the sign font table.</param>
        /// <returns>Enumberable list of the fonts</returns>
        public IEnumerable<FontEntry> GetFontList(bool checkFullTable)
        {
            // Scans font rows 1 to 255 and keeps each entry that has a non-empty name.
            var results = new List<FontEntry>();

            lock (_Lock)
            {
                for (var i = 1; i < 256; i++)
                {
                    try
                    {
                        var fontEntry = GetFontEntry(i);
                        // Without checkFullTable, the first empty or unnamed row ends the scan, so
                        // fonts after a gap are not listed; GetFontEntry also returns null after a
                        // logged error, which ends the scan the same way.
                        if (fontEntry != null && !string.IsNullOrEmpty(fontEntry.FontName))
                        {
                            results.Add(fontEntry);
                        }
                        else if (!checkFullTable)
                        {
                            break;
                        }
                    }
                    catch (DMSCommsException ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw new DMSCommsException("Error getting font etries: " + ex.Message);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Clears all messages at or below the runtime priority specified using the users location.
        /// </summary>
        public void Blank()
        {
            // Sends a new DMSMessage through SetMessage, whose activation step treats a MULTI that
            // trims to empty as a blank message.
            lock (_Lock)
            {
                DMSMessage blank = new DMSMessage();
                this.SetMessage(blank);
            }
        }

        /// <summary>
        /// Attempts to reset the controller.  Current method to reset the controller is unknown.
        /// </summary>
        public void Reset()
        {
            // Blanks the sign, requests a full software reset, waits for the reset object to
            // report no action, then keeps trying to blank until that works; all of this waiting
            // shares one 15-minute budget.
            try
            {
                lock (_Lock)
                {
                    Blank();

                    //Reset
                    var resetVar = new Variable(new ObjectIdentifier(OIDConstants.dmsSWReset), new Integer32((int)DMSResetType.All));
                    // The reset value written is the integer of DMSResetType.All.
                    SetVariable(resetVar);

                    var start = DateTime.Now.Ticks;
                    var secs = 0L;

                    this._logger.TraceDebug("Controller reset in progress: .");

                    // The byte starts at the requested value, which is also the read fallback, so
                    // a sign that does not answer keeps the loop waiting; read errors are logged,
                    // not thrown.
                    var resetStatus = (byte)DMSResetType.All;
                    while (resetStatus != (int)DMSResetType.NoAction && secs < 15 * 60)
                    {
                        try
                        {
                            resetStatus = (byte)this.ReadIntValueFromSign(OIDConstants.dmsSWReset, (int)DMSResetType.All);
                        }
                        catch (Exception ex)
                        {
                            this._logger.TraceDebug("Error communicating with sign: " + ex.Message);
                        }
                        finally
                        {
                            if (resetStatus != (int)DMSResetType.NoAction)
                            {
                                Thread.Sleep(1000);
                                secs = (DateTime.Now.Ticks - start) / 10000000;
                                this._logger.TraceDebug(string.Format("Reset has been in progress for {0} seconds.", secs));
                            }
                        }
                    }

                    //try to blank message using one second delay loop.  
                    var completedBlank = false;
                    // secs carries over from the reset wait, so a reset that took 10 minutes
                    // leaves 5 minutes for this blanking loop.
                    while (!completedBlank && secs < 15 * 60)
                    {
                        try
                        {
                            Blank();
                            completedBlank = true;
                        }
                        catch (Exception ex)
                        {
                            Thread.Sleep(1000);
                            secs = (DateTime.Now.Ticks - start) / 10000000;
                            this._logger.TraceDebug(string.Format("Reset has been in progress for {0} seconds.", secs));
                        }
                    }

                    // Reaching neither state only produces a debug line; the method returns
                    // normally in both cases.
                    if (completedBlank)
                    {
                        this._logger.TraceDebug(string.Format("Reset completed successfully in {0} seconds.", secs));
                    }
                    else
                    {
                        this._logger.TraceDebug(string.Format("Reset issued but sign could not be controlled after {0} seconds.  Giving up!", secs));
                    }
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string msg = "Error performing controller reset: " + ex.Message;
                _logger.TraceError(ex, msg);
                throw new DMSCommsException(msg);
            }
        }

        /// <summary>
        /// Starts a pixel test in the background and returns its Guid at once; GetPixelTestResults
        /// gives its progress and outcome.
        /// </summary>
        public Guid PerformPixelTest()
        {
            var results = new PixelTestResults();
            // The result is stored before the test starts, so a lookup right after this call finds
            // it before the test has marked it complete.
            this._pixelTestResults.Add(results.Guid, results);
            // The Task is not kept, so any exception that DoPixelTest rethrows stays inside it;
            // callers learn of failures through the stored results.
            Task.Run(() => DoPixelTest(results));
            return results.Guid;
        }

        /// <summary>
        /// Executes the pixel test and stores the failed pixels if any in the results.
        /// </summary>
        private void DoPixelTest(PixelTestResults results)
        {
            // Blanks the sign, starts the test, polls for completion for up to 10 minutes, and
            // records the outcome and any failed pixels in results.
            try
            {
                this.Blank();

                //Send Activation
                var actVar = new Variable(new ObjectIdentifier(OIDConstants.pixelTestActivation), new Integer32(3));
                // Writes the value 3 to the activation object; the poll below waits for that
                // object to read 2.
                this.SetVariable(actVar);

                //Wait for pixel test to complete for 10 min
                var start = DateTime.Now.Ticks;
                var secs = 0L;
                var status = 3;
                while (status != 2 && secs < 10 * 60)
                {
                    // A missing or non-integer reply reads as 1, so the wait continues; a read
                    // error ends the test through the catch blocks below.
                    status = (byte) this.ReadIntValueFromSign(OIDConstants.pixelTestActivation, 1);
                    if (status != 2)
                    {
                        Thread.Sleep(1000);
                        secs = (DateTime.Now.Ticks - start) / 10000000;
                    }
                }

                // On timeout the sign is blanked again and the test counts as failed, but the
                // failure rows are still read below.
                if (status != 2)
                {
                    this.Blank();
                    results.Success = false;
                }
                else
                {
                    results.Success = true;
                }

                //Read pixel fail rows if any and return
                lock (_Lock)
                {
                    // The completion fields and the failure rows are set under the lock that
                    // GetPixelTestResults uses, so a lookup waits while the failure rows are being
                    // read.
                    results.IsComplete = true;
                    results.TestCompletionTimeUtc = DateTime.UtcNow;
                    results.PixelFailures = this.GetPixelTestFailureRows();
                }
            }
            catch (DMSCommsException ex)
            {
                // On error the result is marked complete and failed and the message is recorded,
                // then the exception is rethrown into the background Task.
                lock (_Lock)
                {
                    results.IsComplete = true;
                    results.TestCompletionTimeUtc = DateTime.UtcNow;
                    results.Success = false;
                    results.ErrorMeesages.Add("Error during pixel test: " + ex.Message);
                }

                throw ex;
            }
            catch (Exception ex)
            {
                var msg = "Error during pixel test: " + ex.Message;
                lock (_Lock)
                {
                    results.IsComplete = true;
                    results.TestCompletionTimeUtc = DateTime.UtcNow;
                    results.Success = false;
                    results.ErrorMeesages.Add(msg);
                }

                throw new DMSCommsException(msg);
            }
        }

        /// <summary>
        /// Gets the message currently shown on the sign.
        /// </summary>
        /// <returns>The currently selected message.  A blank message is reported as a valid DMSMessage with a blank message string.</returns>
        public DMSMessage GetCurrentMessage()
        {
            // Reads the active message in one GET of five objects, under the lock, and builds a
            // DMSMessage from them.
            lock (_Lock)
            {
                var names = new string[]
                {
                    OIDConstants.dmsActiveMsgMultiString, OIDConstants.dmsActiveMessageTimeRemaining,
                    OIDConstants.dmsActiveMsgOwner, OIDConstants.dmsActiveMessageRunTimePriority,
                    OIDConstants.dmsActiveMsgBeaconOID
                };

                var vars = this.ReadValuesFromSign(names);

                //read message
                Variable val = null;
                // Objects missing from the reply keep their defaults: null MULTI and owner, -1
                // duration, 0 priority and no beacons. A MULTI, duration or owner that is present
                // but unreadable throws.
                string msgMulti = null;
                if (vars.TryGetValue(OIDConstants.dmsActiveMsgMultiString, out val))
                {
                    msgMulti = ReadStringValue(val, null);
                    if (msgMulti == null)
                    {
                        throw new DMSCommsException("Active message MULTI could not be read from sign.");
                    }

                    //test if sign responded with unicode
                    if (this._unicode)
                    {
                        // With _unicode set, the MULTI is converted back from its unicode form,
                        // undoing what SetMessage stored.
                        msgMulti = MultiUtils.MultiFromUnicode(msgMulti);
                    }
                }

                //read duration remaining
                int duration = -1;
                if (vars.TryGetValue(OIDConstants.dmsActiveMessageTimeRemaining, out val))
                {
                    duration = ReadIntValue(val, -1);
                    if (duration == -1)
                    {
                        throw new DMSCommsException("Error reading message remaining run time.");
                    }
                }

                string owner = null;
                if (vars.TryGetValue(OIDConstants.dmsActiveMsgOwner, out val))
                {
                    owner = ReadStringValue(val, null);
                    if (owner == null)
                    {
                        throw new DMSCommsException("Active message owner could not be read from sign.");
                    }
                }

                //read runtime priority
                byte priority = 0;
                if (vars.TryGetValue(OIDConstants.dmsActiveMessageRunTimePriority, out val))
                {
                    // A non-integer priority reads as -1, which the byte cast turns into 255.
                    priority = (byte)ReadIntValue(val, -1);
                }

                var beacons = false;
                if (vars.TryGetValue(OIDConstants.dmsActiveMsgBeaconOID, out val))
                {
                    // Any positive beacon value means beacons are on.
                    if (ReadIntValue(val, 0) > 0)
                    {
                        beacons = true;
                    }
                }

                // Priority and duration are set through initializers after the constructor has
                // taken the MULTI, beacon flag and owner.
                return new DMSMessage(msgMulti, beacons, owner) { Priority = priority, DurationMins = duration };
            }
        }

        /// <summary>
        /// Sets the message on the sign.  
        /// </summary>
        /// <param name="msg"></param>
        public void SetMessage(DMSMessage msg)
        {
            //keep vars outside of lock for readability of exception messages should one be thrown.
            var vars = new List<Variable>();

            // Message sequence on row UseMsgIndex: write the status and wait for Modifying, write
            // the MULTI, owner, priority and beacon flag, request Validated and wait for Valid,
            // then send the 12-byte activation code and check the activation error.
            try
            {
                lock (_Lock)
                {
                    // msgRow is the status OID for row UseMsgIndex, so row 1 gives the status OID
                    // followed by .1; the same text is polled below.
                    var msgRow = string.Format("{0}.{1}", OIDConstants.dmsMessageStatus, this.UseMsgIndex);
                    var msgStatusOID = new ObjectIdentifier(msgRow);
                    // The integer 6 is written to the status first, and the loop below waits for
                    // the Modifying state.
                    var msgVar = new Variable(msgStatusOID, new Integer32(6));
                    vars.Add(msgVar);
                    if (SetVariables(vars).Count != 1)
                    {
                        throw new DMSCommsException("Error changing message status to modify.");
                    }

                    //wait for sign to enter modify state
                    var status = -1;
                    var retryCount = 0;
                    // Up to MaxRetries reads, with a _RetryDelayMillis sleep after each miss: 10
                    // reads and about 2.5 seconds with the defaults.
                    while (status != (int)DmsMessageStatus.Modifying && retryCount < MaxRetries)
                    {
                        status = this.ReadIntValueFromSign(msgRow, -1);
                        if (status != (int)DmsMessageStatus.Modifying)
                        {
                            Thread.Sleep(NtcipDmsComms._RetryDelayMillis);
                            retryCount += 1;
                        }
                    }

                    //check if entering modifying state
                    if (status != (int)DmsMessageStatus.Modifying)
                    {
                        throw new DMSCommsException("Sign did not enter modifying state when attempting to configure message.");
                    }

                    vars.Clear();

                    // multi is the text that gets stored and hashed; a blank message is never
                    // converted to unicode.
                    var multi = msg.Multi;
                    //test for message type
                    if (this._unicode && !msg.IsBlank())
                    {
                        multi = MultiUtils.MultiToUnicode(msg.Multi);
                    }

                    //create vars
                    vars.Add(new Variable(new ObjectIdentifier(string.Format("{0}.{1}", OIDConstants.dmsCurrMsgMultiStringNew, this.UseMsgIndex)), new OctetString(multi)));
                    vars.Add(new Variable(new ObjectIdentifier(string.Format("{0}.{1}", OIDConstants.dmsCurrMsgOwnerOIDNew, this.UseMsgIndex)), new OctetString(msg.Owner)));
                    vars.Add(new Variable(new ObjectIdentifier(string.Format("{0}.{1}", OIDConstants.dmsMessageRunTimePriorityNew, this.UseMsgIndex)), new Integer32(msg.Priority)));
                    // The beacon flag is sent as Integer32 1 or 0, the same value that goes into
                    // the CRC trailer below.
                    vars.Add(new Variable(new ObjectIdentifier(string.Format("{0}.{1}", OIDConstants.dmsCurrMsgBeaconOIDNew, this.UseMsgIndex)), new Integer32(msg.BeaconsActive ? 1 : 0)));

                    //issue set
                    if (this.SetVariables(vars).Count != 4)
                    {
                        // Any number of echoed bindings other than four counts as a failed write.
                        throw new DMSCommsException("Error setting message variables.");
                    }

                    vars.Clear();

                    //issue validate
                    var validateVar = new Variable(msgStatusOID, new Integer32((int)DmsMessageStatus.Validated));
                    // Validation is requested on the same status OID, and the sign must reach
                    // Valid within the same retry budget.
                    vars.Add(validateVar);
                    if (this.SetVariables(vars).Count != 1)
                    {
                        throw new DMSCommsException("Error validating message");
                    }

                    //wait for validate
                    status = -1;
                    retryCount = 0;
                    while (status != (int)DmsMessageStatus.Valid && retryCount < MaxRetries)
                    {
                        status = this.ReadIntValueFromSign(msgRow, -1);
                        if (status != (int)DmsMessageStatus.Valid)
                        {
                            retryCount += 1;
                            Thread.Sleep(NtcipDmsComms._RetryDelayMillis);
                        }
                    }

                    if (status != (int)DmsMessageStatus.Valid)
                    {
                        // The validation error object explains the failure. A value of 5 gets the
                        // message naming the MULTI, and a missing value reads as 1, which gets the
                        // general message.
                        var validateError = this.ReadIntValueFromSign(OIDConstants.dmsValidateMessageError, 1);

                        if (validateError == 5)
                        {
                            throw new DMSCommsException("Sign did not enter valid state after configuring message, MULTI is invalid or not valid for sign.");
                        }
                        else
                        {
                            throw new DMSCommsException("Sign did not enter valid state after configuring message, message is invalid: ");
                        }
                    }

                    //prepare to issue message activation
                    //multi with <bp10> <nl> no crc
                    var multiBytes = Encoding.ASCII.GetBytes(multi);
                    // The activation CRC covers the MULTI bytes followed by two trailer bytes: the
                    // beacon flag (1 or 0) and a zero. For "ABC" with beacons on, the checksummed
                    // bytes are 41 42 43 01 00. The MULTI hashed is the one stored on the sign, in
                    // its Unicode form when _unicode is set.
                    Array.Resize<byte>(ref multiBytes, multiBytes.Length + 2);
                    multiBytes[multiBytes.Length - 2] = (byte)(msg.BeaconsActive ? 1 : 0);
                    multiBytes[multiBytes.Length - 1] = 0;
                    // Crc16.ComputeChecksum runs over the MULTI bytes and the trailer. When
                    // UseSignCrcIfDifferentFromCalculated is set, a CRC read back from the sign
                    // for the same row replaces it if the two differ.
                    var crc = Crc16.ComputeChecksum(multiBytes);
                    if (UseSignCrcIfDifferentFromCalculated)
                    {
                        // ReadMessageCRC swaps the sign's byte order into the platform's, so the
                        // comparison is made in the same byte order as the computed value.
                        ushort signCrc = ReadMessageCRC();

                        if (crc != signCrc)
                        {
                            crc = signCrc;
                        }
                    }

                    // The owner address bytes are copied into a new IPAddress for the activation
                    // code, which uses its first four bytes.
                    var ipBytes = msg.OwnerIP.GetAddressBytes();
                    // Duration and row number are narrowed to 16 bits; in an unchecked context a
                    // duration of -1 becomes 65535.
                    var duration = (ushort)msg.DurationMins;
                    byte msgType = (byte)DMSMessageMemoryType.Changeable;
                    var msgNumber = (ushort)this.UseMsgIndex;

                    // Blankness is tested on msg.Multi, not on the possibly converted multi. A
                    // blank activation uses the Blank memory type, message number 1 and CRC 0.
                    if (msg.Multi.Trim().Length == 0)
                    {
                        msgType = (byte)DMSMessageMemoryType.Blank;
                        msgNumber = 1;
                        crc = 0;
                    }

                    // The activation code goes out in its own SET and must be echoed exactly once.
                    var msgActivationVal = CreateMessageActivationCode(duration, msg.Priority, msgType, msgNumber, msg.Multi, crc, new IPAddress(ipBytes));

                    vars.Clear();
                    vars.Add(new Variable(new ObjectIdentifier(OIDConstants.dmsActivateMessage), new OctetString(msgActivationVal)));
                    if (SetVariables(vars).Count != 1)
                    {
                        throw new DMSCommsException("DMS rejected attempt to activate message");
                    }

                    //read activate error
                    var error = ReadIntValueFromSign(OIDConstants.dmsActivateMsgError, -255);
                    // A missing or non-integer reply reads as -255; anything other than the
                    // integer of OperationalError.NoError throws, with the code in the message.
                    if (error != (int)OperationalError.NoError)
                    {
                        throw new DMSCommsException("DMS activate message resulted in error: " + error.ToString());
                    }
                    else
                    {
                        // The short error status is read after a successful activation, and its
                        // value is not used.
                        ReadIntValueFromSign(OIDConstants.shortErrorStatus, 0);
                    }
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string errorMsg = "Unexpected error setting message on sign: " + ex.Message;
                // vars holds the batch built most recently when the failure happened, for example
                // the four message bindings if that SET failed, and it is listed in the message.
                if (vars.Count > 0)
                {
                    errorMsg += " Variables list: ";
                    foreach (var var in vars)
                    {
                        errorMsg += var.ToString();
                    }
                }

                _logger.TraceError(errorMsg);

                // The original exception is kept as RootCause.
                throw new DMSCommsException(errorMsg) { RootCause = ex };
            }
        }

        /// <summary>
        /// Sets the time in minutes that a message can remain on the screen after comms are lost to the controller.
        /// </summary>
        /// <param name="minutes">The number of minutes to set the comm loss timeout</param>
        public void SetCommLossTimeout(int minutes)
        {
            try
            {
                // The minutes are written without a range check.
                var timeoutVar = new Variable(new ObjectIdentifier(OIDConstants.dmsTimeCommLoss), new Integer32(minutes));
                this.SetVariable(timeoutVar);
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DMSCommsException("Error setting DMS comm loss timeout: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the specified variable on the sign.
        /// </summary>
        /// <param name="var">The variable and data to set.</param>
        private IList<Variable> SetVariable(Variable var)
        {
            // Single-binding form of SetVariables, returning the bindings echoed by the sign.
            var vars = new List<Variable>();
            vars.Add(var);

            return SetVariables(vars);
        }

        /// <summary>
        /// Resolves the text to the first address that Dns.GetHostAddresses returns; an address
        /// literal comes back as it is, and an empty list gives null.
        /// </summary>
        private IPAddress ResolveIP(string ip)
        {
            IPAddress resolved = null;
            IPAddress[] ipList = Dns.GetHostAddresses(ip);
            if (ipList != null && ipList.Length > 0)
            {
                resolved = ipList[0];
            }

            return resolved;
        }

        /// <summary>
        /// Sends one SET of all the bindings, retrying up to MaxRetries times, and returns the
        /// bindings of the first reply with error status 0; a failure on the last attempt is thrown
        /// as DMSCommsException listing the bindings.
        /// </summary>
        private IList<Variable> SetVariables(List<Variable> vars)
        {
            //walk through variables list to display prior to set in case of errors.
            IList<Variable> result = new List<Variable>();

            foreach (var var in vars)
            {
                // Each value is logged before sending; octet strings containing non-printable
                // bytes are shown as dashed hex instead of text.
                var msg = var.Data.ToString();
                try
                {
                    if (var.Data.TypeCode == SnmpType.OctetString)
                    {
                        var octet = var.Data as OctetString;
                        // BitConverter.ToString joins the byte pairs with dashes, so bytes 0x01
                        // 0x02 are logged as 01-02.
                        if (NtcipDmsComms.IsHex(octet))
                        {
                            msg = BitConverter.ToString(octet.GetRaw());
                        }
                    }

                    this._logger.TraceDebug(string.Format("Write oid: {0} value: {1}", var.Id, msg));
                }
                catch (Exception ex)
                {
                    this._logger.TraceDebug(string.Format("Write oid: {0} value: non-printable value", var.Id));
                    //ignore printing the variable that cannot be represented.
                }
            }

            // An error status in a reply is retried at once without sleeping; only thrown
            // exceptions sleep _RetryDelayMillis before the next attempt.
            for (var i = 0; i < MaxRetries; i++)
            {
                try
                {
                    //create set message.  code comes from snmpwalk library.
                    var endPoint = new IPEndPoint(ResolveIP(_SignIP), _Port);

                    // The endpoint is resolved again on each attempt, so a host name is looked up
                    // once per try.
                    SetRequestMessage request;
                    if (this._SnmpVersion != VersionCode.V3)
                    {
                        // For v1 and v2 the community string goes with the request, and a fresh id
                        // comes from _idGenerator.
                        request = new SetRequestMessage(this._idGenerator.NextId(), this._SnmpVersion, new OctetString(this._Community), vars);
                    }
                    else
                    {
                        //Request Key
                        var report = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu).GetResponse(60000, endPoint);

                        // For v3 a discovery round trip with a fixed 60-second timeout comes
                        // first, and its report is passed to the request along with the user name
                        // and privacy provider; this adds one exchange per attempt.
                        var reqId = this._idGenerator.NextId();
                        request = new SetRequestMessage(VersionCode.V3, reqId, Messenger.NextRequestId, new OctetString(this._Username), new OctetString(this._Community), vars,
                            this._PrivProtocol, Messenger.MaxMessageSize, report);
                    }

                    var response = request.GetResponse(this.CommTimeoutMillis, endPoint);

                    // On success the reply's bindings are returned, and callers count them against
                    // what they sent.
                    if (response.Pdu().ErrorStatus.ToInt32() == 0)
                    {
                        result = response.Pdu().Variables;
                        break;
                    }
                    else if (i >= MaxRetries - 1)
                    {
                        var msg = "Error setting variables on sign: (" + response.Pdu().ErrorStatus.ToInt32().ToString();
                        msg += ")  Variable list: ";
                        foreach (var var in vars)
                        {
                            msg += "(" + var.ToString() + ")";
                        }

                        _logger.TraceError(msg);

                        // This throw is inside the try, so on the last attempt the catch below
                        // catches it and throws a new DMSCommsException without the error status,
                        // keeping this one as RootCause.
                        throw new DMSCommsException(msg);
                    }
                }
                catch (Exception ex)
                {
                    // Failures before the last attempt are swallowed and retried; only the last
                    // attempt throws.
                    if (i == MaxRetries - 1)
                    {
                        var msg = "Error setting variables on sign: ";
                        foreach (var var in vars)
                        {
                            msg += "(" + var.ToString() + ")";
                        }

                        _logger.TraceError(msg);

                        throw new DMSCommsException(msg) { RootCause = ex };
                    }

                    Thread.Sleep(NtcipDmsComms._RetryDelayMillis);
                }
            }

            return result;
        }


        /// <summary>
        /// Test to see if any of the bytes are outside of the valid ASCII character set indicating the string is most likely hex.
        /// </summary>
        /// <param name="octet">OctetString to test.</param>
        /// <returns>True if any byte in array is less than 32 or greater than 127</returns>
        static bool IsHex(OctetString octet)
        {
            // Returns true as soon as one byte is below 32 or above 127; an empty octet string
            // gives false.
            var raw = octet.GetRaw();

            foreach (var _byte in raw)
            {
                //enumerate array testing if any byte is outside of ascii range (32 - 127)
                if (_byte < 32 || _byte > 0x7f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the message octet string for activation of a DMS message
        /// </summary>
        /// <param name="duration">duration for message to display in minutes</param>
        /// <param name="priority">run time priority (see NTCIP documentation section 2.2.164)</param>
        /// <param name="msgType">message memory type (see NTCIP documentation section 2.2.165)</param>
        /// <param name="msgNum">message number (see NTCIP documentation section 2.2.165)</param>
        /// <param name="multi">the MULTI message being set</param>
        /// <param name="crc">13 bit CRC of multi and beacon settings</param>
        /// <param name="ip">the IP address of the sender</param>
        /// <returns></returns>
        static byte[] CreateMessageActivationCode(ushort duration, byte priority, byte msgType, ushort msgNum, string multi, ushort crc, IPAddress ip)
        {
            //create container
            var octet = new byte[12];
            //setup message code
            var durationByte = BitConverter.GetBytes(duration);
            // Layout of the 12 bytes: duration (2), priority (1), memory type (1), message number
            // (2), CRC (2), address (4). Duration and number are written most significant byte
            // first, so a duration of 30 is 00 1E and number 1 is 00 01.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(durationByte);
            }

            var numByte = BitConverter.GetBytes(msgNum);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(numByte);
            }

            // The CRC bytes are not reversed, so they go in the order BitConverter gives on this
            // platform, least significant byte first on a little-endian machine.
            var msgCRCByte = BitConverter.GetBytes(crc);
            var ipBytes = ip.GetAddressBytes();

            //create code from message properties
            octet[0] = durationByte[0];
            octet[1] = durationByte[1];
            octet[2] = priority;
            octet[3] = msgType;
            octet[4] = numByte[0];
            octet[5] = numByte[1];
            octet[6] = msgCRCByte[0];
            octet[7] = msgCRCByte[1];
            // Only the first four address bytes are copied, which is the whole of an IPv4 address.
            octet[8] = ipBytes[0];
            octet[9] = ipBytes[1];
            octet[10] = ipBytes[2];
            octet[11] = ipBytes[3];

            return octet;
        }

        /// <summary>
        /// Gets an int value from the sign using an OID
        /// </summary>
        /// <param name="oid">The OID to read from the sign.</param>
        /// <param name="defaultValue">A default value to return if the sign did not respond with a valid value.</param>
        /// <returns></returns>
        private int ReadIntValueFromSign(string oid, int defaultValue)
        {
            // Reads one OID with a one-item GET and returns its Integer32 value, or defaultValue
            // when the reply lacks it or holds another type; other errors, SNMP error replies
            // included, are wrapped with RootCause set.
            int result = defaultValue;

            try
            {
                var names = new string[] { oid };
                var vars = ReadValuesFromSign(names);

                Variable val = null;
                vars.TryGetValue(oid, out val);
                if (val != null)
                {
                    result = ReadIntValue(val, defaultValue);
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DMSCommsException(string.Format("Request failed: {0}", ex.Message)) { RootCause = ex };
            }

            return result;
        }

        private string ReadStringValueFromSign(string oid, string defaultValue)
        {
            // Works like ReadIntValueFromSign, but returns the octet string as spaced hex pairs
            // through ReadOctetString.
            var result = defaultValue;

            try
            {
                var names = new string[] { oid };
                var vars = this.ReadValuesFromSign(names);

                Variable val = null;
                vars.TryGetValue(oid, out val);
                if (val != null)
                {
                    result = ReadOctetString(val, defaultValue);
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DMSCommsException(string.Format("Request failed: {0}", ex.Message)) { RootCause = ex };
            }

            return result;
        }

        /// <summary>
        /// Gets an Dictionary of variables from the sign with the OIDs as keys
        /// </summary>
        /// <param name="oids">An array of string oids to request.</param>
        /// <returns>Returns a dictionary of Variables indexed by OID</returns>
        private Dictionary<string, Variable> ReadValuesFromSign(string[] oids)
        {
            // Sends one GET with a null-valued binding per OID and returns the reply's bindings
            // keyed by their OID text. Keys come from ObjectIdentifier.ToString, so a caller's
            // lookup only hits when its OID string is in that same dotted form.
            var result = new Dictionary<string, Variable>();
            var vars = new List<Variable>();

            foreach (var oid in oids)
            {
                var v = new Variable(new ObjectIdentifier(oid));
                vars.Add(v);
            }

            // The address is resolved on every call, and a failed GET is not retried here, unlike
            // in SetVariables.
            var raddress = ResolveIP(_SignIP);
            var endPoint = new IPEndPoint(raddress, this._Port);

            GetRequestMessage request;
            if (this._SnmpVersion != VersionCode.V3)
            {
                // v1 and v2 GETs use request id 0.
                request = new GetRequestMessage(0, this._SnmpVersion, new OctetString(this._Community), vars);
            }
            else
            {
                //this return problem if connection fail
                var report = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu).GetResponse(1000 * 60, endPoint);

                // v3 GETs first fetch a discovery report with a fixed 60-second timeout, then
                // build the request with the user name and privacy provider.
                var reqId = this._idGenerator.NextId();
                request = new GetRequestMessage(VersionCode.V3, reqId, Messenger.NextRequestId, new OctetString(this._Username), new OctetString(this._Community), vars,
                    this._PrivProtocol, Messenger.MaxMessageSize, report);
            }

            var response = request.GetResponse(this.CommTimeoutMillis, endPoint);
            if (response.Pdu().ErrorStatus.ToInt32() != 0)
            {
                // A non-zero error status throws the library's ErrorException holding the
                // response, which ReadFontStatus and GetFontEntry inspect for NoSuchName.
                throw ErrorException.Create("error in response", raddress, response);
            }

            //walk through response log and return vari
            foreach (var val in response.Pdu().Variables)
            {
                try
                {
                    this._logger.TraceDebug(string.Format("Read Oid: {0} Value: {1}", val.Id, val.Data.ToString()));
                }
                catch (Exception ex)
                {
                    this._logger.TraceDebug(string.Format("Read Oid: {0} Value: non-printable string", val.Id));
                }

                var key = val.Id.ToString();
                // A reply that repeats the same OID would make Dictionary.Add throw.
                result.Add(key, val);
            }

            return result;
        }

        /// <summary>
        /// Reads and int value from a variable binding
        /// </summary>
        /// <param name="val">The variable binding where the value exists</param>
        /// <param name="defaultValue">A default value to return</param>
        /// <returns>The value or defaultValue</returns>
        static int ReadIntValue(Variable val, int defaultValue)
        {
            // Only an Integer32 value counts; a null binding or any other data type gives
            // defaultValue.
            var result = defaultValue;

            if (val != null)
            {
                var i = val.Data as Integer32;
                if (i != null)
                {
                    result = i.ToInt32();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads an OctetString value from a variable binding and converts to string.
        /// </summary>
        /// <param name="val">The variable binding where the value exists</param>
        /// <param name="defaultVal">The default to return</param>
        /// <returns>The converted string value or defaultValue</returns>
        static string ReadOctetString(Variable val, string defaultVal)
        {
            // Turns an octet string into hex pairs separated by single spaces, appended to
            // defaultVal: bytes 0x12 0x34 become "1234" and then "12 34". A non-octet value or an
            // empty string returns defaultVal unchanged.
            var result = defaultVal;

            if (val != null)
            {
                var octet = val.Data as OctetString;
                if (octet != null)
                {
                    var value = octet.ToHexString();
                    if (value != null && value.Length > 0)
                    {
                        // A space goes before every even position after the first, so each two hex
                        // digits form one pair.
                        for (var i = 0; i < value.Length; i++)
                        {
                            if (i > 0 && i % 2 == 0)
                            {
                                result += " ";
                            }

                            result += value[i].ToString();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads an OctetString value from a variable binding as a byte array.
        /// </summary>
        /// <param name="val">The variable binding where the value exists.</param>
        /// <param name="defaultVal">The default to return if no octet string exists.</param>
        /// <returns>A byte array read from the sign or the default.</returns>
        static byte[] ReadOctetStringBytes(Variable val, byte[] defaultVal)
        {
            // Returns the raw bytes of an octet string, or defaultVal for a null binding or
            // another data type.
            var result = defaultVal;

            if (val != null)
            {
                var octet = val.Data as OctetString;
                if (octet != null)
                {
                    result = octet.GetRaw();
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes an octet string as text through OctetString.ToString, unlike ReadOctetString,
        /// which gives hex.
        /// </summary>
        public static string ReadStringValue(Variable val, string defaultValue)
        {
            var result = defaultValue;

            if (val != null)
            {
                var str = val.Data as OctetString;
                if (str != null)
                {
                    result = str.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the font entry attributes for the font at the specified index.
        /// </summary>
        /// <param name="index">The index to query.</param>
        /// <returns>Null if the index was empty or an error occurred, The FontEntry data if the table location is not empty.</returns>
        private FontEntry GetFontEntry(int index)
        {
            // Reads a font table row. Null comes back for a missing or mistyped value, a
            // NoSuchName or body-less error reply, an SnmpException caused by an
            // ArgumentException, or any other exception, which is logged. Other SNMP error
            // statuses, other SnmpExceptions and DMSCommsException are rethrown.
            FontEntry result = null;

            try
            {
                //hardcode my vars to read.
                var indexOID = OIDConstants.fontIndex + "." + index.ToString();
                var numberOID = OIDConstants.fontNumber + "." + index.ToString();
                var nameOID = OIDConstants.fontName + "." + index.ToString();
                var statusOID = OIDConstants.fontStatus + "." + index.ToString();
                var hightOID = OIDConstants.fontHeight + "." + index.ToString();
                var charSpacingOID = OIDConstants.fontCharSpacing + "." + index.ToString();
                var lineSpacingOID = OIDConstants.fontLineSpacing + "." + index.ToString();
                var versionOID = OIDConstants.fontVersionID + "." + index.ToString();

                // The status is left out of this GET and read separately through ReadFontStatus,
                // so a sign without font status still yields entries.
                var tableRows = new string[] { indexOID, numberOID, nameOID, hightOID, charSpacingOID, lineSpacingOID, versionOID };

                var fontIndex = -1;
                var vars = this.ReadValuesFromSign(tableRows);
                Variable val = null;
                if (vars.TryGetValue(indexOID, out val))
                {
                    fontIndex = ReadIntValue(val, -1);
                }

                var multiNumber = -1;
                val = null;

                if (vars.TryGetValue(numberOID, out val))
                {
                    multiNumber = ReadIntValue(val, -1);
                }

                string fontName = null;
                val = null;

                if (vars.TryGetValue(nameOID, out val))
                {
                    fontName = ReadStringValue(val, null);
                }

                var fontHeight = -1;
                val = null;

                if (vars.TryGetValue(hightOID, out val))
                {
                    fontHeight = ReadIntValue(val, -1);
                }

                int fontCharSpacing = -1;
                val = null;

                if (vars.TryGetValue(charSpacingOID, out val))
                {
                    fontCharSpacing = ReadIntValue(val, -1);
                }

                int fontLineSpacing = -1;
                val = null;

                if (vars.TryGetValue(lineSpacingOID, out val))
                {
                    fontLineSpacing = ReadIntValue(val, -1);
                }

                var fontVersion = -1;
                val = null;

                if (vars.TryGetValue(versionOID, out val))
                {
                    fontVersion = ReadIntValue(val, -1);
                }

                // All seven values must be present; a name of any length passes here, and
                // GetFontList then drops empty names.
                if (fontIndex != -1 && multiNumber != -1 && fontName != null && fontHeight != -1 && fontCharSpacing != -1 && fontLineSpacing != -1 && fontVersion != -1)
                {
                    var fontEntry = new FontEntry();
                    FontStatus status = FontStatus.unmanaged;
                    // An unreadable status is stored as unmanaged.
                    if (ReadFontStatus(statusOID, out status))
                    {
                        fontEntry.FontStatus = status;
                    }
                    else
                    {
                        fontEntry.FontStatus = FontStatus.unmanaged;
                    }

                    // Index and number are narrowed to bytes.
                    fontEntry.FontIndex = (byte)fontIndex;
                    fontEntry.FontName = fontName;
                    fontEntry.MultiNumber = (byte)multiNumber;
                    fontEntry.FontHeight = fontHeight;
                    fontEntry.FontCharSpacing = fontCharSpacing;
                    fontEntry.FontLineSpacing = fontLineSpacing;
                    fontEntry.FontVersionID = fontVersion;

                    result = fontEntry;
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (ErrorException ex)
            {
                var body = ex.Body as ResponseMessage;
                if (body != null && body.ErrorStatus != ErrorCode.NoSuchName)
                {
                    throw ex;
                }
            }
            catch (SnmpException e)
            {
                if (!(e.InnerException is ArgumentException))
                {
                    throw e;
                }

                //silently ignore exception if error is result of get of nonexistent font
            }
            catch (Exception ex)
            {
                // Any other exception is only logged, and null is returned just as for an empty
                // row.
                _logger.TraceError(ex, "Error getting font entry from sign: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets the font glyph from the specified font index.
        /// </summary>
        /// <param name="fontIndex">The index value of the font in the font table.</param>
        /// <param name="charIndex">THe increment value of the font character.</param>
        /// <returns>Null if the index is out of bounds or empty.  The font char if valid and used.</returns>
        private FontChar GetFontChar(int fontIndex, int charIndex)
        {
            // Reads one character row with a single GET of number, width and bitmap.
            FontChar result = null;

            try
            {
                //create vars to request
                var charNumberOID = OIDConstants.characterNumber + "." + fontIndex.ToString() + "." + charIndex.ToString();
                var charWidthOID = OIDConstants.characterWidth + "." + fontIndex.ToString() + "." + charIndex.ToString();
                var charBitmapOID = OIDConstants.characterBitmap + "." + fontIndex.ToString() + "." + charIndex.ToString();

                var colName = new string[] { charNumberOID, charWidthOID, charBitmapOID };

                //get vars
                var vars = this.ReadValuesFromSign(colName);

                //read number
                var charNum = -1;
                Variable val = null;
                if (vars.TryGetValue(charNumberOID, out val))
                {
                    charNum = ReadIntValue(val, -1);
                }

                //read width
                var charWidth = -1;
                val = null;
                if (vars.TryGetValue(charWidthOID, out val))
                {
                    charWidth = ReadIntValue(val, -1);
                }


                //read bitmap
                string bitmap = null;
                val = null;
                if (vars.TryGetValue(charBitmapOID, out val))
                {
                    bitmap = ReadOctetString(val, null);
                }

                _logger.TraceDebug("Querying character: " + charIndex.ToString());

                // Number and width must both be present. A character with both but no bitmap data
                // still comes back, with Bitmap set to an empty string.
                if (charNum != -1 && charWidth != -1)
                {
                    result = new FontChar();
                    result.Number = charNum;
                    result.Width = charWidth;
                    if (bitmap != null && bitmap.Length > 0)
                    {
                        result.Bitmap = bitmap;
                    }
                    else
                    {
                        result.Bitmap = "";
                    }
                }
            }
            catch (DMSCommsException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any failure, SNMP error replies included, is thrown as DMSCommsException rather
                // than returned as null, which ends GetFont's scan.
                throw new DMSCommsException("Error getting font entry: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Converts a space delimited Hex string to a ByteArray
        /// </summary>
        /// <param name="hex">The source string of hex chars</param>
        /// <returns>ByteArray.  If an exception is encountered this means the process terminated early.</returns>
        public static byte[] StringToByteArray(string hex)
        {
            // Parses hex pairs separated by single spaces, so "0A 1F" gives 0x0A, 0x1F. Null,
            // empty or all-space input gives an empty array.
            var result = new byte[0];

            try
            {
                if (hex.Trim().Length > 0)
                {
                    var chars = new char[] { ' ' };
                    // Splitting on single spaces means two spaces in a row produce an empty token.
                    var bytes = hex.Split(chars);
                    result = new byte[bytes.Length];

                    for (var i = 0; i < bytes.Length; i++)
                    {
                        // A token that does not parse ends the loop; the array keeps its full
                        // length, with that position and all later ones left at 0.
                        result[i] = Convert.ToByte(bytes[i], 16);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Privately reads the transmitted message CRC from the sign.
        /// </summary>
        /// <returns>CRC 16 cast to unsigned and referencing the local platform endian format.</returns>
        ushort ReadMessageCRC()
        {
            // Reads the CRC of row UseMsgIndex and returns it byte-swapped on little-endian
            // machines; a missing or non-integer value throws.
            ushort result = 0;
            var oid = string.Format("{0}.{1}", OIDConstants.dmsMessageCRCNew, this.UseMsgIndex);
            var names = new string[] { oid };
            var vars = this.ReadValuesFromSign(names);

            //read CRC from vars and return
            Variable val = null;
            vars.TryGetValue(names[0], out val);
            if (val == null)
            {
                throw new DMSCommsException("Error reading message CRC from sign.");
            }

            var int32 = val.Data as Integer32;
            if (int32 == null)
            {
                throw new DMSCommsException("Sign returned invalid CRC '" + val.Data.ToString() + "'");
            }

            // The cast keeps the low 16 bits of the integer.
            result = (ushort)int32.ToInt32();

            //switch endian.  Note: the DMS sign returns this as MOST significant byte first but 
            //  PC and PPX are LEAST significant byte first.  The Math.CRC() and veryify() functions all use
            //  the c#, atmega, and PC local endian.  The Sign is the only exception.
            if (BitConverter.IsLittleEndian)
            {
                // Swapping the bytes turns 0x1234 into 0x3412.
                var crcBytes = BitConverter.GetBytes(result);
                Array.Reverse(crcBytes);
                result = BitConverter.ToUInt16(crcBytes, 0);
            }

            return result;
        }

        /// <summary>
        /// Replaces the logger for all later traces, including those of a pixel test that is
        /// already running.
        /// </summary>
        public void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        #region privates

        /// <summary>
        /// Set once by the constructor; it decides between community-based and v3 requests in
        /// ReadValuesFromSign and SetVariables.
        /// </summary>
        private readonly VersionCode _SnmpVersion;
        /// <summary>
        /// User name for v3 requests; it stays empty for v1 and v2.
        /// </summary>
        private readonly string _Username = "";

        /// <summary>
        /// Authentication provider chosen from authp; it is only used to build _PrivProtocol.
        /// </summary>
        private readonly IAuthenticationProvider _AuthProtocol;
        /// <summary>
        /// Privacy provider passed to every v3 request; it stays null unless the version is 3.
        /// </summary>
        private readonly IPrivacyProvider _PrivProtocol;

        #endregion
    }
}
