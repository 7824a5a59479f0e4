/*
 * Request type for the font list of one sign; the payload names the sign by its Guid and also
 * holds a GetFromSign boolean.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetFontListForSignRequest : RequestBase<GetFontListForSignRequestData, GetFontListForSignRequest>
    {
    }

    public class GetFontListForSignRequestData : SerializableBase<GetFontListForSignRequestData>
    {
        public Guid SignId { get; set; }

        public bool GetFromSign { get; set; }
    }

}
