/*
 * Holds a sign's live state: communication status, current message, brightness, hardware status,
 * mode and a custom library message. Each assignment to Msg through its setter stamps
 * LastMsgUpdateTime with the local time. That timestamp therefore tracks when the message was last
 * assigned here. LocalizedMode turns the current Mode into a resource label on every read.
 */
using System;
using Lantedor.ITS.DMS.Common.Properties;
using DMSComms;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class DMSStatus
    {
        /// <summary>
        /// Fixed start value for LastCommTime, shared by every instance. LastMsgUpdateTime starts
        /// at DateTime.MinValue instead.
        /// </summary>
        private static readonly DateTime DefaultLastCommTime = new DateTime(1980, 1, 1, 0, 0, 0);

        public DMSStatus() { }

        public DMSCommStatus CommStatus { get; set; }
        private DMSMessage m_msg = new DMSMessage();

        public DMSMessage Msg
        {
            get
            {
                return m_msg;
            }
            set
            {
                m_msg = value;
                LastMsgUpdateTime = DateTime.Now;
            }
        }

        public BrightnessStatus CurrentBrightnessStatus { get; set; } = new BrightnessStatus { Mode = BrightnessMode.photocell };
        public HWStatus HwStatus { get; set; } = new HWStatus();
        public DmsMsgData MsgData { get; set; } = new DmsMsgData();
        public DateTime LastMsgUpdateTime { get; set; } = DateTime.MinValue;
        public DateTime LastCommTime { get; set; } = DefaultLastCommTime;
        public DMSMode Mode { get; set; } = DMSMode.Passive;
        public string LocalizedMode => GetLocalizedMode(Mode);

        /// <summary>
        /// Each status object gets its own custom message, named Custom, with a fresh random Guid.
        /// </summary>
        public DMSLibraryMsg CustomMsg { get; set; } = new DMSLibraryMsg(Guid.NewGuid(), "Custom");

        /// <summary>
        /// Maps the four known modes to localized labels. Any other value, such as an undefined
        /// integer cast to DMSMode, throws ArgumentOutOfRangeException, so reading LocalizedMode
        /// can throw.
        /// </summary>
        private static string GetLocalizedMode(DMSMode mode)
        {
            switch (mode)
            {
                case DMSMode.Online:
                    return Resources.STE_LABEL_MODE_ONLINE;
                case DMSMode.Offline:
                    return Resources.STE_LABEL_MODE_OFFLINE;
                case DMSMode.Maintenance:
                    return Resources.STE_LABEL_MODE_MAINTENANCE;
                case DMSMode.Passive:
                    return Resources.STE_LABEL_MODE_PASSIVE;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        // We'll keep track of the ballpark brightness of the DMS (since we can't really tell from the msg)
        public int MaxManualBrightnessLevel { get; set; } = 255;
    }
}
