using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to get dms tags ids
    /// </summary>
    public class GetTagsRequest : RequestBase<GetTagsRequestData, GetTagsRequest>
    {
    }

    /// <summary>
    /// Request to get dms tags ids
    /// </summary>
    public class GetTagsRequestData : SerializableBase<GetTagsRequestData>
    {
    }
}
