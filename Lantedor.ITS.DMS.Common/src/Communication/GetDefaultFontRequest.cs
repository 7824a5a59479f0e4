/*
 * Request type for the default font; its payload type, GetDefaultRequestData, declares no fields
 * of its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetDefaultFontRequest : RequestBase<GetDefaultRequestData, GetDefaultFontRequest>
    {
    }

    public class GetDefaultRequestData : SerializableBase<GetDefaultRequestData>
    {
    }

}
