using System;
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Changes the brightness of a sign.
    /// </summary>
    public class SetBrightnessRequest : RequestBase<SetBrightnessRequestData, SetBrightnessRequest>
    {
    }

    /// <summary>
    /// Changes the brightness of a sign.
    /// </summary>
    public class SetBrightnessRequestData : SerializableBase<SetBrightnessRequestData>
    {
        /// <summary>
        /// GUID of the sign
        /// </summary>
        public Guid DMSGuid { get; set; }

        /// <summary>
        /// Select manual or auto brightness adjustment
        /// </summary>
        public BrightnessMode BrightnessMode { get; set; }

        /// <summary>
        /// Brightness level if in manual mode
        /// </summary>
        public int BrightnessLevel { get; set; }
    }
}
