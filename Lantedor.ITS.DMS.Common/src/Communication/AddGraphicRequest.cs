/*
 * Message pair whose request data carries a target sign Guid, the requesting user and a graphic
 * object; the response data type declares no members.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class AddGraphicRequest : RequestBase<AddGraphicRequestData, AddGraphicRequest>
	{
	}

	public class AddGraphicRequestData : SerializableBase<AddGraphicRequestData>
	{
		public System.Guid SignId { get; set; }
		public UserInfo User { get; set; }
		/// <summary>
		/// The whole graphic object is sent inline, not referred to by number.
		/// </summary>
		public DMSComms.Graphics.DMSGraphics Graphic { get; set; }
	}

	public class AddGraphicResponse : ResponseBase<AddGraphicResponseData, AddGraphicResponse>
	{
	}

	public class AddGraphicResponseData : SerializableBase<AddGraphicResponseData>
	{
	}
}
