using System;

namespace Lantedor.ITS.DMS.Common
{
    /// <summary>
    /// Fixed identifiers shared by the plugin parts; changing any value breaks the match with
    /// entities, privileges and reports already created with it.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Custom event id raised for simple-text changes; sender and receiver must use the same
        /// number.
        /// </summary>
        public const int DMSSimpleTextCustomEventId = 734001030;
        public const string DmsPixelTestsCompletedEventName = "Dms pixel tests completed event";

        public static readonly Guid PluginIdentifier = new Guid("CAE7431B-0B5D-4E8A-A9C0-868D0431545F");

        /// <summary>
        /// The role sub-type of travel-time plug-ins, the roles asked for routes; it must match the
        /// sub-type the travel-time plug-in registers.
        /// </summary>
        public static readonly Guid TravelTimePluginIdentifier = new Guid("BA25F6BD-9AF9-46D8-98BA-9C001FA28AC7");
        public static readonly Guid DmsEntityTypeIdentifier = new Guid("F95B8604-87B0-4032-82DF-1A850292CC44");

        /// <summary>
        /// The platform's kind of entity the signs are (custom entities of DmsEntityTypeIdentifier).
        /// </summary>
        public const Lantedor.Sdk.EntityType DmsInfoEntityType = Lantedor.Sdk.EntityType.CustomEntity;
        public static readonly Guid FindPluginQueryGuid = new Guid("DDBC6CFA-FB73-4AFC-96AF-71512972F94C");
        public static readonly string SimulationIPAddress = "0.0.0.0";

        /// <summary>
        ///     The DMS message history report engine guid, to generate and execute the report.
        /// </summary>
        public static readonly Guid DmsMessageHistoryReportGuid = new Guid("A40805C0-E752-46D5-B623-677958B9826B");

        /// <summary>
        ///     The DMS message history report type: 'Complex' report type
        /// </summary>
        public static readonly Guid DmsMessageHistoryReportType = new Guid("EC8FE5AB-52C9-409A-90BD-C5F4D3D2728E");

        /// <summary>
        ///     The REST endpoint GUID for REST entities to associate with DMS sign simple text
        /// </summary>
        public static readonly Guid DmsRestEndpointSimpleTextGuid = new Guid("479B3111-750B-4004-953D-947DABE23E0C");

        /// <summary>
        /// Privilege identifiers checked before the matching sign actions; each Guid must stay
        /// unique and unchanged.
        /// </summary>
        public static readonly Guid
        PrivilegeSetDmsCustomMessage = new Guid("{E69CADAB-420E-4981-93D8-99FB5C436200}");

        public static readonly Guid PrivilegeUseDmsLibraryMessage = new Guid("{0B682DC7-939E-49D2-BC6E-E4EB21087FDB}");

        // Privilege Guid to restrict users from executing Positive Blank action
        public static readonly Guid PrivilegeBlankDms = new Guid("{58DE11DD-A681-486A-B915-7FF2767D7AFD}");

        // Privilege Guid to restrict users from changing DMS mode
        public static readonly Guid PrivilegeChangeDmsMode = new Guid("{6622EBD5-F372-4265-A2E0-D434DE00CF74}");

        // Privilege Guid to restrict users from executing Poll action
        public static readonly Guid PrivilegePollDms = new Guid("{79808AD2-4B75-456C-A192-528B856B4722}");

        // Privilege Guid to restrict users from executing Reset action
        public static readonly Guid PrivilegeResetDms = new Guid("{9C2622AB-2718-459E-9BC4-426F67645BAD}");

        // Privilege Guid to restrict users from activating a test message
        public static readonly Guid PrivilegeActivateDmsTestMessage = new Guid("{CD8BB6BC-8346-406B-88F7-0C8E1C68DC6E}");

        // Privilege Guid to restrict users from add/remove DMS actions
        public static readonly Guid PrivilegeAddRemoveDms = new Guid("{56688BAD-6C4D-47CA-8AB9-E5976757954F}");

        //privilege guid use to Set DMS sign brightness
        public static readonly Guid
        PrivilegeSetSignBrightness = new Guid("{06EFC9E5-7B91-4E04-B119-7F795525461F}");

        //privilege GUID to save message to library
        public static readonly Guid PrivilegeSaveMessageToLibrary = new Guid("{D73C9730-2457-4FCC-83CF-42AC2D5D37F2}");

        //Instrumented area for diagnostics
        public static readonly Guid InstrumentedAreaEntity = new Guid("{1AEC5BF0-1B36-454F-BAC6-0AD43596813E}");
    }
}
