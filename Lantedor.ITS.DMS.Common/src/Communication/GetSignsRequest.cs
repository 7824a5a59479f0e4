using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to get available signs
    /// </summary>
    public class GetSignsRequest : RequestBase<GetSignsRequestData, GetSignsRequest>
    {
    }

    /// <summary>
    /// Request to get available signs
    /// </summary>
    public class GetSignsRequestData : SerializableBase<GetSignsRequestData>
    {
    }
}
