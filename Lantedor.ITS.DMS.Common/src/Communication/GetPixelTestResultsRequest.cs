using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Get pixel test results request class 
    /// </summary>
    public class GetPixelTestResultsRequest : RequestBase<GetPixelTestResultsRequestData, GetPixelTestResultsRequest>
    {
    }

    /// <summary>
    /// Get Pixel Test Results Request data
    /// </summary>
    public class GetPixelTestResultsRequestData : SerializableBase<GetPixelTestResultsRequestData>
    {
        /// <summary>
        /// GUID of the sign
        /// </summary>
        public Guid DmsGuid { get; set; }

        /// <summary>
        /// GUID of the test to get results. Get latest test results if not set
        /// </summary>
        public Guid TestGuid { get; set; } = Guid.Empty;
    }
}
