using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the response information for the request
    /// <see cref="DeleteMessageFromSignLibraryRequest"/>
    /// </summary>
    public class DeleteMessageFromSignLibraryResponse : ResponseBase<DeleteMessageFromSignLibraryResponseData, DeleteMessageFromSignLibraryResponse>
    {
    }

    /// <summary>
    /// Empty payload; success or failure of the library message deletion is reported only through
    /// the base response.
    /// </summary>
    public class DeleteMessageFromSignLibraryResponseData : SerializableBase<DeleteMessageFromSignLibraryResponseData>
    {
    }
}
