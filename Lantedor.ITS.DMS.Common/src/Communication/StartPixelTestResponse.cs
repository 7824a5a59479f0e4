using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Start pixel test request class for communicating answer to request
    /// </summary>
    public class StartPixelTestResponse : ResponseBase<StartPixelTestResponseData, StartPixelTestResponse>
    {
    }

    /// <summary>
    /// Response data
    /// </summary>
    public class StartPixelTestResponseData : SerializableBase<StartPixelTestResponseData>
    {        
        /// <summary>
        /// Information about test
        /// </summary>
        public PixelTestInfo TestInfo { get; set; }
    }
}
