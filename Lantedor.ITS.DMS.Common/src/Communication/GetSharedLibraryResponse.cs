using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the shared library
    /// </summary>
    public class GetSharedLibraryResponse : ResponseBase<GetSharedLibraryResponseData, GetSharedLibraryResponse>
    {
    }

    /// <summary>
    /// Response when sending the shared library
    /// </summary>
    public class GetSharedLibraryResponseData : SerializableBase<GetSharedLibraryResponseData>
    {
        /// <summary>
        /// Gets or sets the shared library
        /// </summary>
        public SharedLibraryMsgs Library { get; set; }
    }
}
