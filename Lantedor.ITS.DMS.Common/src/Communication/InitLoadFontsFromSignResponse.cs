/*
 * Response type for the initial load of fonts from a sign; its payload type declares no fields of
 * its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class InitLoadFontsFromSignResponse : ResponseBase<InitLoadFontsFromSignResponseData, InitLoadFontsFromSignResponse>
    {
    }

    public class InitLoadFontsFromSignResponseData : SerializableBase<InitLoadFontsFromSignResponseData>
    {
    }
}
