/*
 * Declares enums for external-control file type, text encoding and message text format, plus a
 * static class of string keys. The keys are const, so their values are compiled into every
 * referencing assembly, and changing one requires rebuilding those assemblies.
 */
namespace Lantedor.ITS.DMS.Common
{
    public enum ExternalControlEncodingType
    {
        Utf16, 
        Utf8
    }

    public enum ExternalControlFileType
    {
        Json,
        Xml
    }

    public enum ExternalControlMessageTextFormat
    {
        PlainText,
        Multi
    }

    /// <summary>
    /// The string value, not the constant name, is the key that is actually used.
    /// </summary>
    public static class Fields
    {
        /// <summary>
        /// The entity Guid is stored under the key "Id".
        /// </summary>
        public const string EntityGuid = "Id";

        public const string SourceEntityGuid = "SourceEntityGuid";

        public const string LogId = "LogId";

        /// <summary>
        /// MultiMsg maps to "PlainMultiMsg", while PlainMsg maps to "Msg", so the names and the
        /// keys do not line up.
        /// </summary>
        public const string MultiMsg = "PlainMultiMsg";

        public const string PlainMsg = "Msg";

        public const string Timestamp = "Timestamp";

        public const string Beacons = "Beacons";

        public const string Initiator = "Initiator";

        public const string IsReport = "IsReport";

        public const string PageImageIds = "PageImageIds";
    }
}
