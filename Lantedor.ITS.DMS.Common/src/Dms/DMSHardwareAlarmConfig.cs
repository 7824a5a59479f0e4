/*
 * Holds one on/off switch for each kind of hardware fault or warning. Every switch starts true, so
 * a new instance raises alarms for all of them until a flag is cleared.
 */
namespace Lantedor.ITS.DMS.Common.Dms
{
    /// <summary>
    /// DMSConfiguration creates one of these per configuration. Its GetConfigToCopy hands this same
    /// instance to the copy, so clearing a flag through either configuration affects both.
    /// </summary>
    public class DmsHardwareAlarmConfig
    {
        public bool AlarmOnCentralCommError { get; set; } = true;
        
        public bool AlarmOnPowerError { get; set; } = true;

        public bool AlarmOnAttachedDeviceError { get; set; } = true;

        public bool AlarmOnLampError { get; set; } = true;

        public bool AlarmOnPixelError { get; set; } = true;

        public bool AlarmOnPhotoCellError { get; set; } = true;

        public bool AlarmOnMessageError { get; set; } = true;

        public bool AlarmOnControllerError { get; set; } = true;

        public bool AlarmOnTemperatureWarning { get; set; } = true;

        public bool AlarmOnClimateControlError { get; set; } = true;

        public bool AlarmOnCriticalTemperatureError { get; set; } = true;

        public bool AlarmOnDrumSignRotorError { get; set; } = true;

        public bool AlarmOnDoorOpenWarning { get; set; } = true;

        public bool AlarmOnHumidityWarning { get; set; } = true;
    }
}
