/*
 * Response type for loading one font from a sign; its payload type declares no fields of its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class LoadFontFromSignResponse : ResponseBase<LoadFontFromSignResponseData, LoadFontFromSignResponse>
    {
    }

    public class LoadFontFromSignResponseData : SerializableBase<LoadFontFromSignResponseData>
    {
    }
}
