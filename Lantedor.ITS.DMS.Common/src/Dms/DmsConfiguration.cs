/*
 * Holds every setting for one sign: how to reach it (address, port, SNMP credentials and version,
 * timeouts, retries) and what it can show (pixel size, pages, rows, spacing, justification,
 * colours, font and graphics support). It also covers how it is drawn on screen (aspect ratio,
 * pixel shape, beacon and frame colours) and which hardware faults raise alarms. Other code reads
 * these values directly: CanFitDms compares a message's size with WidthPixels and HeightPixels,
 * and ImageHelper takes spacing, colours and page times from here. GetConfigToCopy builds a new
 * instance from the current values.
 */
using System.Collections.Generic;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using System.Drawing;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class DMSConfiguration
    {
        public ControlMode ControlMode { get; set; }
        public DmsModel Model { get; set; }
        public byte DropAddress { get; set; } = 48;
        public string ExternalId { get; set; }
        public string IPAddress { get; set; } = "0.0.0.0";
        public string Community { get; set; } = "";
        /// <summary>
        /// Port is kept as a string; 161 is the standard SNMP agent port, and SnmpVersion below
        /// starts at V1.
        /// </summary>
        public string Port { get; set; } = "161";
        public string Username { get; set; } = "";
        public string AuthKey { get; set; } = "";
        public string PrivKey { get; set; } = "";
        public DmsCommSnmpVersion SnmpVersion { get; set; } = DmsCommSnmpVersion.V1;
        public bool RequiresSpaceWhenBlanking { get; set; }
        public bool PushMessageOnEveryPoll { get; set; }
        public DMSCommAuthProtocol AuthProtocol { get; set; }
        public DMSCommPrivProtocol PrivProtocol { get; set; }
        /// <summary>
        /// WidthPixels and HeightPixels start at 100 by 24. CanFitDms rejects a message whose
        /// widest or tallest page exceeds them, and ImageHelper passes them to the page image
        /// renderer.
        /// </summary>
        public int WidthPixels { get; set; } = 100;
        public int HeightPixels { get; set; } = 24;
        public bool HasBeacons { get; set; }
        public bool SkipFontUpload { get; set; } = true;
        public bool IsUnicode { get; set; }
        public DMSDirection Direction { get; set; }
        public string Location { get; set; } = "";
        public int MaxPages { get; set; } = 3;
        public bool LimitRowsPerPage { get; set; }
        public int MaxRowsPerPage { get; set; } = 6;
        /// <summary>
        /// CanFitDms uses these two spacing values only when UseFontCharSpacing is false.
        /// ImageHelper always passes them on when rendering.
        /// </summary>
        public int InterCharSpacing { get; set; } = 1;
        public int InterLineSpacing { get; set; } = 1;
        public MultiJustification DefaultJustification { get; set; } = MultiJustification.Center;
        public MultiPageJustification DefaultAlignment { get; set; } = MultiPageJustification.Top;
        public SignType SignType { get; set; } = SignType.FullMatrix;
        public int PageOnTime { get; set; } = 25;
        public int PageOffTime { get; set; }
        public string TestMessageMULTI { get; set; }
        public int PollIntervalSeconds { get; set; } = 30;
        public int CommLostTimeoutMins { get; set; } = 5;
        public int CommTimeoutSeconds { get; set; } = 5;
        public int FontQueryTimeoutSeconds { get; set; } = 300;
        public int MaxCommRetries { get; set; } = 2;
        public int InterCommandDelaySeconds { get; set; }
        public bool SupportsFont { get; set; } = true;
        public System.Guid FontGuid { get; set; }
        public int UseMessageIndex { get; set; } = 23;
        public bool SupportsGraphics { get; set; } = true;
        public DmsGraphicType ColorScheme { get; set; } = DmsGraphicType.monochome1bit;
        public DMSColor DefaultBackgroundColor { get; set; }
        public DMSColor DefaultFontColor { get; set; } = DMSColor.Amber;
        /// <summary>
        /// When true, CanFitDms passes -1 for both character and line spacing in place of
        /// InterCharSpacing and InterLineSpacing.
        /// </summary>
        public bool UseFontCharSpacing { get; set; }
        public DmsHardwareAlarmConfig HardwareAlarmConfig { get; set; } = new DmsHardwareAlarmConfig();
        public int AspectRatioWidth { get; set; } = 8;
        public int AspectRatioHeight { get; set; } = 5;
        /// <summary>
        /// Recomputed on each read and rounded to three decimals: 8 by 5 gives 1.6, and 4 by 3
        /// gives 1.333. A zero AspectRatioHeight yields infinity, or NaN when both values are zero.
        /// </summary>
        public float AspectRatio => (float)System.Math.Round((float)AspectRatioWidth / AspectRatioHeight, 3);
        public GraphicPage.PixelShape PixelShape { get; set; }
        public int GridSizePixels { get; set; }
        public Color BeaconColor { get; set; } = Color.Yellow;
        public Color FrameColor { get; set; } = Color.Gray;
        public System.Guid PluginGuid { get; set; }
        /// <summary>
        /// Nullable, so it can hold no value as well as true or false; GetConfigToCopy carries null
        /// across unchanged.
        /// </summary>
        public bool? LogMessageChangesToDb { get; set; }
        /// <summary>
        /// Get-only list created per instance. GetConfigToCopy does not copy it, so a copy starts
        /// with an empty list.
        /// </summary>
        public IList<DMSScheduledMsg> ScheduledMessages { get; } = new List<DMSScheduledMsg>();
        public bool IsMessageDiscrepancyCheckEnabled { get; set; } = true;

        /// <summary>
        /// Virtual, so derived configurations can extend the copy. Number, flag and string settings
        /// are copied, and strings are immutable, so the copy can change them independently.
        /// HardwareAlarmConfig is a class, so the copy receives the same instance rather than a new
        /// one. AspectRatio follows from the copied width and height, and ScheduledMessages is left
        /// empty.
        /// </summary>
        public virtual DMSConfiguration GetConfigToCopy()
        {
            return new DMSConfiguration
            {
                ControlMode = ControlMode,
                Model = Model,
                DropAddress = DropAddress,
                ExternalId = ExternalId,
                IPAddress = IPAddress,
                Community = Community,
                Port = Port,
                Username = Username,
                AuthKey = AuthKey,
                PrivKey = PrivKey,
                RequiresSpaceWhenBlanking = RequiresSpaceWhenBlanking,
                PushMessageOnEveryPoll = PushMessageOnEveryPoll,
                AuthProtocol = AuthProtocol,
                PrivProtocol = PrivProtocol,
                SnmpVersion = SnmpVersion,
                WidthPixels = WidthPixels,
                HeightPixels = HeightPixels,
                HasBeacons = HasBeacons,
                SkipFontUpload = SkipFontUpload,
                Location = Location,
                IsUnicode = IsUnicode,
                Direction = Direction,
                MaxPages = MaxPages,
                LimitRowsPerPage = LimitRowsPerPage,
                MaxRowsPerPage = MaxRowsPerPage,
                InterCharSpacing = InterCharSpacing,
                InterLineSpacing = InterLineSpacing,
                DefaultJustification = DefaultJustification,
                DefaultAlignment = DefaultAlignment,
                SignType = SignType,
                PageOnTime = PageOnTime,
                PageOffTime = PageOffTime,
                TestMessageMULTI = TestMessageMULTI,
                PollIntervalSeconds = PollIntervalSeconds,
                CommLostTimeoutMins = CommLostTimeoutMins,
                CommTimeoutSeconds = CommTimeoutSeconds,
                FontQueryTimeoutSeconds = FontQueryTimeoutSeconds,
                MaxCommRetries = MaxCommRetries,
                InterCommandDelaySeconds = InterCommandDelaySeconds,
                SupportsFont = SupportsFont,
                FontGuid = FontGuid,
                UseMessageIndex = UseMessageIndex,
                SupportsGraphics = SupportsGraphics,
                ColorScheme = ColorScheme,
                DefaultFontColor = DefaultFontColor,
                DefaultBackgroundColor = DefaultBackgroundColor,
                UseFontCharSpacing = UseFontCharSpacing,
                HardwareAlarmConfig = HardwareAlarmConfig,
                AspectRatioWidth = AspectRatioWidth,
                AspectRatioHeight = AspectRatioHeight,
                PixelShape = PixelShape,
                GridSizePixels = GridSizePixels,
                BeaconColor = BeaconColor,
                FrameColor = FrameColor,
                PluginGuid = PluginGuid,
                IsMessageDiscrepancyCheckEnabled = IsMessageDiscrepancyCheckEnabled,
                LogMessageChangesToDb = LogMessageChangesToDb
            };
        }
    }
}
