/*
 * Response type for setting the default font; its payload type declares no fields of its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class SetDefaultFontResponse : ResponseBase<SetDefaultFontResponseData, SetDefaultFontResponse>
    {
    }

    public class SetDefaultFontResponseData : SerializableBase<SetDefaultFontResponseData>
    {
    }
}
