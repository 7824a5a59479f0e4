using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to get the shared Library
    /// </summary>
    public class GetSharedLibraryRequest : RequestBase<GetSharedLibraryRequestData, GetSharedLibraryRequest>
    {
    }

    /// <summary>
    /// Request to get the shared library
    /// </summary>
    public class GetSharedLibraryRequestData : SerializableBase<GetSharedLibraryRequestData>
    {
    }
}
