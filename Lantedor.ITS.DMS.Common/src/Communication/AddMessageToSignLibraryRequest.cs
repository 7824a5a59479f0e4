/*
 * Message pair whose request data carries a library message, the target sign's Guid and the
 * requesting user; the response data type declares no members.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class AddMessageToSignLibraryRequest :
		RequestBase<AddMessageToSignLibraryRequestData, AddMessageToSignLibraryRequest>
	{
	}

	public class AddMessageToSignLibraryRequestData : SerializableBase<AddMessageToSignLibraryRequestData>
	{
		public DMSLibraryMsg Message { get; set; }
		/// <summary>
		/// Chooses which sign's library receives Message.
		/// </summary>
		public System.Guid SignId { get; set; }
		public UserInfo User { get; set; }
	}

	public class AddMessageToSignLibraryResponse : ResponseBase<AddMessageToSignLibraryResponseData,
		AddMessageToSignLibraryResponse>
	{
	}

	public class AddMessageToSignLibraryResponseData : SerializableBase<AddMessageToSignLibraryResponseData>
	{
	}
}
