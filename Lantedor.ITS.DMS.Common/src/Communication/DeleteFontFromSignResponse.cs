/*
 * Response type for deleting a font from a sign; its payload type declares no fields of its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class DeleteFontFromSignResponse : ResponseBase<DeleteFontFromSignResponseData, DeleteFontFromSignResponse>
    {
    }

    public class DeleteFontFromSignResponseData : SerializableBase<DeleteFontFromSignResponseData>
    {
    }
}
