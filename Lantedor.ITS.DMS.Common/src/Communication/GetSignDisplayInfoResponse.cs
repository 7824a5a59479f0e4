/*
 * Response type whose payload returns a DMSComms DisplayInfo object, held in a property of the
 * same name.
 */
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetSignDisplayInfoResponse : ResponseBase<GetSignDisplayInfoResponseData, GetSignDisplayInfoResponse>
    {
    }

    public class GetSignDisplayInfoResponseData : SerializableBase<GetSignDisplayInfoResponseData>
    {
        public DisplayInfo DisplayInfo { get; set; }
    }
}
