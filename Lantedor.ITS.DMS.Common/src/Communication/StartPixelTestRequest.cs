using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Start pixel test request class 
    /// </summary>
    public class StartPixelTestRequest : RequestBase<StartPixelTestRequestData, StartPixelTestRequest>
    {
    }

    /// <summary>
    /// Start Pixel Test Request data
    /// </summary>
    public class StartPixelTestRequestData : SerializableBase<StartPixelTestRequestData>
    {
        /// <summary>
        /// GUID of the sign
        /// </summary>
        public Guid DmsGuid { get; set; }
    }
}
