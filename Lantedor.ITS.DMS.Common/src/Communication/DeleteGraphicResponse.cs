using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the response information for the request
    /// <see cref="DeleteGraphicRequest"/>
    /// </summary>
    public class DeleteGraphicResponse : ResponseBase<DeleteGraphicResponseData, DeleteGraphicResponse>
    {
    }

    /// <summary>
    /// Empty payload; any result of the graphic deletion is reported through the base response.
    /// </summary>
    public class DeleteGraphicResponseData : SerializableBase<DeleteGraphicResponseData>
    {
    }
}
