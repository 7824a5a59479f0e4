/*
 * Lists the SNMP object identifiers used to read and control a sign, as dotted strings under one
 * shared enterprise prefix. Scalar objects end in ".0", the SNMP instance suffix for a single
 * value, and can be requested as written. Table objects follow the SNMP table layout: a table OID
 * T has its entry at T.1, and column n of that entry is T.1.n. A column OID by itself names no
 * instance; a row index must be appended before a value can be read or set. Some message objects
 * here already carry trailing index components after the column number.
 */
namespace DMSComms.NTCIP
{
    public sealed class OIDConstants
    {
        public OIDConstants() { }

        /// <summary>
        /// The objects from here to dmsMessageStatus are scalars that end in ".0".
        /// </summary>
        public static readonly string dmsActivateMessage = "1.3.6.1.4.1.1206.4.2.3.6.3.0";
        public static readonly string dmsActivateMsgError = "1.3.6.1.4.1.1206.4.2.3.6.17.0";
        /// <summary>
        /// These share the entry prefix ...3.5.8.1 and differ in the column number, followed by one
        /// or more further index components that are already fixed in the string.
        /// </summary>
        public static readonly string dmsMessageStatus = "1.3.6.1.4.1.1206.4.2.3.5.8.1.9.3";
        public static readonly string dmsMessageRunTimePriorityNew = "1.3.6.1.4.1.1206.4.2.3.5.8.1.8.3";
        public static readonly string dmsMessageCRCNew = "1.3.6.1.4.1.1206.4.2.3.5.8.1.5.3";
        public static readonly string dmsCurrMsgMultiStringNew = "1.3.6.1.4.1.1206.4.2.3.5.8.1.3.3";
        public static readonly string dmsCurrMsgOwnerOIDNew = "1.3.6.1.4.1.1206.4.2.3.5.8.1.4.3";
        public static readonly string dmsCurrMsgBeaconOIDNew = "1.3.6.1.4.1.1206.4.2.3.5.8.1.6.3";
        public static readonly string dmsActiveMsgMultiString = "1.3.6.1.4.1.1206.4.2.3.5.8.1.3.5.1";
        public static readonly string dmsActiveMsgBeaconOID = "1.3.6.1.4.1.1206.4.2.3.5.8.1.6.5.1";
        public static readonly string dmsActiveMsgOwner = "1.3.6.1.4.1.1206.4.2.3.5.8.1.4.5.1";
        public static readonly string dmsActiveMessageRunTimePriority = "1.3.6.1.4.1.1206.4.2.3.5.8.1.8.5.1";
        public static readonly string dmsActiveMessageTimeRemaining = "1.3.6.1.4.1.1206.4.2.3.6.4.0";
        public static readonly string pixelTestActivation = "1.3.6.1.4.1.1206.4.2.3.9.7.4.0";
        public static readonly string dmsSWReset = "1.3.6.1.4.1.1206.4.2.3.6.2.0";
        /// <summary>
        /// A subtree prefix rather than a single object, so it suits walks that collect everything
        /// beneath it. vmsCharacterHeightPixels through vmsSignWidthPixels are scalars inside it.
        /// </summary>
        public static readonly string configOID = "1.3.6.1.4.1.1206.4.2.3.2";
        public static readonly string dmsValidateMessageError = "1.3.6.1.4.1.1206.4.2.3.5.9.0";
        /// <summary>
        /// The font table root. The fontIndex to fontStatus entries below are its columns 1 to 8
        /// under the entry at fontTable + ".1".
        /// </summary>
        public static readonly string fontTable = "1.3.6.1.4.1.1206.4.2.3.3.2";
        public static readonly string fontIndex = "1.3.6.1.4.1.1206.4.2.3.3.2.1.1";
        public static readonly string fontNumber = "1.3.6.1.4.1.1206.4.2.3.3.2.1.2";
        public static readonly string fontName = "1.3.6.1.4.1.1206.4.2.3.3.2.1.3";
        public static readonly string fontHeight = "1.3.6.1.4.1.1206.4.2.3.3.2.1.4";
        public static readonly string fontCharSpacing = "1.3.6.1.4.1.1206.4.2.3.3.2.1.5";
        public static readonly string fontLineSpacing = "1.3.6.1.4.1.1206.4.2.3.3.2.1.6";
        public static readonly string fontVersionID = "1.3.6.1.4.1.1206.4.2.3.3.2.1.7";
        public static readonly string fontStatus = "1.3.6.1.4.1.1206.4.2.3.3.2.1.8";
        public static readonly string defaultFont = "1.3.6.1.4.1.1206.4.2.3.4.5.0";
        /// <summary>
        /// The entry prefix of the character table. characterNumber, characterWidth and
        /// characterBitmap are its columns 1 to 3 and need row indexes appended.
        /// </summary>
        public static readonly string allFontChars = "1.3.6.1.4.1.1206.4.2.3.3.4.1";
        public static readonly string maxFontCharacters = "1.3.6.1.4.1.1206.4.2.3.3.3.0";
        public static readonly string characterNumber = "1.3.6.1.4.1.1206.4.2.3.3.4.1.1";
        public static readonly string characterWidth = "1.3.6.1.4.1.1206.4.2.3.3.4.1.2";
        public static readonly string characterBitmap = "1.3.6.1.4.1.1206.4.2.3.3.4.1.3";
        public static readonly string dmsBeaconType = "1.3.6.1.4.1.1206.4.2.3.1.8.0";
        public static readonly string dmsSignType = "1.3.6.1.4.1.1206.4.2.3.1.2.0";
        public static readonly string dmsSignTechnology = "1.3.6.1.4.1.1206.4.2.3.1.9.0";
        public static readonly string vmsCharacterHeightPixels = "1.3.6.1.4.1.1206.4.2.3.2.1.0";
        public static readonly string vmsCharacterWidthPixels = "1.3.6.1.4.1.1206.4.2.3.2.2.0";
        public static readonly string vmsSignHeightPixels = "1.3.6.1.4.1.1206.4.2.3.2.3.0";
        public static readonly string vmsSignWidthPixels = "1.3.6.1.4.1.1206.4.2.3.2.4.0";
        /// <summary>
        /// The graphic scalars that follow describe graphic storage as a whole; each ends in ".0".
        /// </summary>
        public static readonly string dmsGraphicMaxEntries = "1.3.6.1.4.1.1206.4.2.3.10.1.0";
        public static readonly string dmsGraphicMaxSize = "1.3.6.1.4.1.1206.4.2.3.10.3.0";
        public static readonly string dmsGraphicNumEntries = "1.3.6.1.4.1.1206.4.2.3.10.2.0";
        public static readonly string dmsGraphicBlockSize = "1.3.6.1.4.1.1206.4.2.3.10.5.0";
        /// <summary>
        /// The graphic table root. dmsGraphicIndex through dmsGraphicStatus are its columns 1 to
        /// 10.
        /// </summary>
        public static readonly string dmsGraphicTable = "1.3.6.1.4.1.1206.4.2.3.10.6";
        public static readonly string dmsGraphicIndex = "1.3.6.1.4.1.1206.4.2.3.10.6.1.1";
        public static readonly string dmsGraphicNumber = "1.3.6.1.4.1.1206.4.2.3.10.6.1.2";
        public static readonly string dmsGraphicName = "1.3.6.1.4.1.1206.4.2.3.10.6.1.3";
        public static readonly string dmsGraphicHeight = "1.3.6.1.4.1.1206.4.2.3.10.6.1.4";
        public static readonly string dmsGraphicWidth = "1.3.6.1.4.1.1206.4.2.3.10.6.1.5";
        public static readonly string dmsGraphicType = "1.3.6.1.4.1.1206.4.2.3.10.6.1.6";
        public static readonly string dmsGraphicID = "1.3.6.1.4.1.1206.4.2.3.10.6.1.7";
        public static readonly string dmsGraphicTransparentEnabled = "1.3.6.1.4.1.1206.4.2.3.10.6.1.8";
        public static readonly string dmsGraphicTransparentColor = "1.3.6.1.4.1.1206.4.2.3.10.6.1.9";
        public static readonly string dmsGraphicStatus = "1.3.6.1.4.1.1206.4.2.3.10.6.1.10";
        public static readonly string dmsColorScheme = "1.3.6.1.4.1.1206.4.2.3.4.11.0";
        public static readonly string dmsForegroundColorSimple = "1.3.6.1.4.1.1206.4.2.3.4.2.0";
        public static readonly string dmsForegroundColor24Bit = "1.3.6.1.4.1.1206.4.2.3.4.13.0";
        /// <summary>
        /// The entry prefix of the graphic bitmap block table, with columns 1 to 3 listed below it.
        /// </summary>
        public static readonly string dmsGraphicBitmapEntry = "1.3.6.1.4.1.1206.4.2.3.10.7.1";
        public static readonly string dmsGraphicBlockIndex = "1.3.6.1.4.1.1206.4.2.3.10.7.1.1";
        public static readonly string dmsGraphicBlockNumber = "1.3.6.1.4.1.1206.4.2.3.10.7.1.2";
        public static readonly string dmsGraphicBlockBitmap = "1.3.6.1.4.1.1206.4.2.3.10.7.1.3";
        public static readonly string dmsIllumControl = "1.3.6.1.4.1.1206.4.2.3.7.1.0";
        public static readonly string dmsIllumBrightLevelStatus = "1.3.6.1.4.1.1206.4.2.3.7.5.0";
        public static readonly string dmsIllumManLevel = "1.3.6.1.4.1.1206.4.2.3.7.6.0";
        public static readonly string dmsIllumNumBrightLevels = "1.3.6.1.4.1.1206.4.2.3.7.4.0";
        public static readonly string shortErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.1.0";
        public static readonly string pixelFailureTableNumRows = "1.3.6.1.4.1.1206.4.2.3.9.7.2.0";
        public static readonly string dmsPixelFailureTestRows = "1.3.6.1.4.1.1206.4.2.3.9.7.19.0";
        public static readonly string dmsPixelFailureMessageRows = "1.3.6.1.4.1.1206.4.2.3.9.7.20.0";
        /// <summary>
        /// Columns 3 to 5 of the pixel failure table entry at ...3.9.7.3.1. A row index must be
        /// appended to each.
        /// </summary>
        public static readonly string pixelFailureXLocation = "1.3.6.1.4.1.1206.4.2.3.9.7.3.1.3";
        public static readonly string pixelFailureYLocation = "1.3.6.1.4.1.1206.4.2.3.9.7.3.1.4";
        public static readonly string pixelFailureStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.3.1.5";
        public static readonly string dmsTimeCommLoss = "1.3.6.1.4.1.1206.4.2.3.6.13.0";
        public static readonly string dmsControlMode = "1.3.6.1.4.1.1206.4.2.3.6.1.0";
        public static readonly string dmsCommunicationLossMessage = "1.3.6.1.4.1.1206.4.2.3.6.12.0";
    }
}
