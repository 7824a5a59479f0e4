using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Response class for changing the brightness of a sign
    /// </summary>
    public class SetBrightnessResponse : ResponseBase<SetBrightnessResponseData, SetBrightnessResponse>
    {
    }

    /// <summary>
    /// Response class for changing the brightness of a sign
    /// </summary>
    public class SetBrightnessResponseData : SerializableBase<SetBrightnessResponseData>
    {
    }
}
