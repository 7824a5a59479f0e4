/*
 * Response type whose payload carries the default font in two forms: a DMSComms Font object and a
 * separate Guid identifier.
 */
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetDefaultFontResponse : ResponseBase<GetDefaultFontResponseData, GetDefaultFontResponse>
    {
    }

    public class GetDefaultFontResponseData : SerializableBase<GetDefaultFontResponseData>
    {
        public Font DefaultFont { get; set; }
        public Guid DefaultFontGuid { get; set; }
    }
}
