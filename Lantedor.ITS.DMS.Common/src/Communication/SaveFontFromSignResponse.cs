/*
 * Response type for saving a font from a sign; its payload type declares no fields of its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class SaveFontFromSignResponse : ResponseBase<SaveFontFromSignResponseData, SaveFontFromSignResponse>
    {
    }

    public class SaveFontFromSignResponseData : SerializableBase<SaveFontFromSignResponseData>
    {
    }
}
