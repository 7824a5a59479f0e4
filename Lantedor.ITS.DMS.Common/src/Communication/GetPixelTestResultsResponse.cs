using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using DMSComms;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Get pixel test results response class for communicating answer to request
    /// </summary>
    public class GetPixelTestResultsResponse : ResponseBase<GetPixelTestResultsResponseData, GetPixelTestResultsResponse>
    {
    }

    /// <summary>
    /// Response data
    /// </summary>
    public class GetPixelTestResultsResponseData : SerializableBase<GetPixelTestResultsResponseData>
    {        
        /// <summary>
        /// Test results
        /// </summary>
        public PixelTestResults Results { get; set; }
    }
}
