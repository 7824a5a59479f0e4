/*
 * Message pair for a blacklist check: the request sends one DMSMessage, and the response returns a
 * blacklisted-phrase flag together with a message.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class CheckBlackListRequest : RequestBase<CheckBlackListRequestData, CheckBlackListRequest>
	{
	}

	public class CheckBlackListRequestData : SerializableBase<CheckBlackListRequestData>
	{
		public DMSComms.DMSMessage Message { get; set; }
	}

	public class CheckBlackListResponse : ResponseBase<CheckBlackListResponseData, CheckBlackListResponse>
	{
	}

	public class CheckBlackListResponseData : SerializableBase<CheckBlackListResponseData>
	{
		public bool ContainsBlackListedPhrase { get; set; }

		/// <summary>
		/// The response carries its own message, separate from the one in the request.
		/// </summary>
		public DMSComms.DMSMessage Message { get; set; }
	}
}
