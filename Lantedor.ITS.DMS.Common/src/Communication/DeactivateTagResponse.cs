using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Response class for deactivating a tag
    /// </summary>
    public class DeactivateTagResponse : ResponseBase<DeactivateTagResponseData, DeactivateTagResponse>
    {
    }

    /// <summary>
    /// Response class for deactivating a tag
    /// </summary>
    public class DeactivateTagResponseData : SerializableBase<DeactivateTagResponseData>
    {
    }
}
