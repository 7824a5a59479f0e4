/*
 * Request type that sets the default font, naming it by Guid in the same way the font request
 * does.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class SetDefaultFontRequest : RequestBase<SetDefaultFontRequestData, SetDefaultFontRequest>
    {
    }

    public class SetDefaultFontRequestData : SerializableBase<SetDefaultFontRequestData>
    {
        public Guid FontID { get; set; }
    }
}
