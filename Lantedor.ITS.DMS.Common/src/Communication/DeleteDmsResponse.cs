using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Delete DMS response class for communicating answer to request
    /// </summary>
    public class DeleteDmsResponse : ResponseBase<DeleteDmsResponseData, DeleteDmsResponse>
    {
    }

    /// <summary>
    /// Response data
    /// </summary>
    public class DeleteDmsResponseData : SerializableBase<DeleteDmsResponseData>
    {        
    }
}
