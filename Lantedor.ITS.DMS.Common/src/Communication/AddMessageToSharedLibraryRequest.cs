/*
 * Message pair whose request data carries a library message and the requesting user; unlike the
 * sign-library variant, it has no sign Guid. The response data type declares no members.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class AddMessageToSharedLibraryRequest :
		RequestBase<AddMessageToSharedLibraryRequestData, AddMessageToSharedLibraryRequest>
	{
	}

	public class AddMessageToSharedLibraryRequestData : SerializableBase<AddMessageToSharedLibraryRequestData>
	{
		public DMSLibraryMsg Message { get; set; }
		public UserInfo User { get; set; }
	}

	public class AddMessageToSharedLibraryResponse :
		ResponseBase<AddMessageToSharedLibraryResponseData, AddMessageToSharedLibraryResponse>
	{
	}

	public class AddMessageToSharedLibraryResponseData : SerializableBase<AddMessageToSharedLibraryResponseData>
	{
	}
}
