/*
 * Request type asking for the display information of one sign; its payload names the sign only by
 * its Guid.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetSignDisplayInfoRequest : RequestBase<GetSignDisplayInfoRequestData, GetSignDisplayInfoRequest>
    {
    }

    public class GetSignDisplayInfoRequestData : SerializableBase<GetSignDisplayInfoRequestData>
    {
        public Guid SignId { get; set; }
    }

}
