/*
 * Holds the sign's hardware condition as separate flags, so any number of them can be set
 * together; a new instance reports none.
 */
namespace DMSComms
{
    /// <summary>
    /// The sign's short error status, one flag per condition.
    /// </summary>
    public class HWStatus
    {
        public bool CentralCommError { get; set; }
        public bool PowerError { get; set; }
        public bool AttachedDeviceError { get; set; }
        public bool LampError { get; set; }
        public bool PixelError { get; set; }
        public bool PhotoCellError { get; set; }
        public bool MessageError { get; set; }
        public bool ControllerError { get; set; }
        /// <summary>
        /// Warnings and errors are plain flags side by side, and nothing here ranks one above
        /// another.
        /// </summary>
        public bool TemperatureWarning { get; set; }
        public bool ClimateControlError { get; set; }
        public bool CriticalTemperatureError { get; set; }
        public bool DrumSignRotorError { get; set; }
        public bool DoorOpenWarning { get; set; }
        public bool HumidityWarning { get; set; }
    }
}
