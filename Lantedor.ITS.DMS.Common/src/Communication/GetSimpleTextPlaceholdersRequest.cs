using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request for all simple text placeholders; the result is keyed by GUID in the response.
    /// </summary>
    public class GetSimpleTextPlaceholdersRequest : RequestBase<GetSimpleTextPlaceholdersRequestData, GetSimpleTextPlaceholdersRequest>
    {
    }

    /// <summary>
    /// Request to get the simple text placeholders
    /// </summary>
    public class GetSimpleTextPlaceholdersRequestData : SerializableBase<GetSimpleTextPlaceholdersRequestData>
    {
    }
}
