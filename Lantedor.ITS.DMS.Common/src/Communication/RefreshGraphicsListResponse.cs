using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the response information for the request
    /// <see cref="RefreshGraphicsListRequest"/>
    /// </summary>
    public class RefreshGraphicsListResponse : ResponseBase<RefreshGraphicsListResponseData, RefreshGraphicsListResponse>
    {
    }

    /// <summary>
    /// Empty payload; the refreshed graphic list is not returned here, only the outcome through the
    /// base response.
    /// </summary>
    public class RefreshGraphicsListResponseData : SerializableBase<RefreshGraphicsListResponseData>
    {
    }
}
