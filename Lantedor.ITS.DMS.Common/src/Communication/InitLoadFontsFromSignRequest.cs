/*
 * Request type naming a sign by its Guid along with the requesting user's UserInfo; unlike the
 * single-font load request, it takes no font index.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class InitLoadFontsFromSignRequest : RequestBase<InitLoadFontsFromSignRequestData, InitLoadFontsFromSignRequest>
    {
    }

    public class InitLoadFontsFromSignRequestData : SerializableBase<InitLoadFontsFromSignRequestData>
    {
        public Guid SignId { get; set; }
        public UserInfo User { get; set; }
    }
}
