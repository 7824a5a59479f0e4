/*
 * Message pair whose request data gives a font Guid, an integer index and a target sign Guid; the
 * response data type declares no members.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class AddFontToSignRequest : RequestBase<AddFontToSignRequestData, AddFontToSignRequest>
	{
	}

	public class AddFontToSignRequestData : SerializableBase<AddFontToSignRequestData>
	{
		public System.Guid FontGuid { get; set; }
		/// <summary>
		/// Any int is accepted; this type enforces no range.
		/// </summary>
		public int Index { get; set; }
		public System.Guid SignId { get; set; }
	}

	public class AddFontToSignResponse : ResponseBase<AddFontToSignResponseData, AddFontToSignResponse>
	{
	}

	public class AddFontToSignResponseData : SerializableBase<AddFontToSignResponseData>
	{
	}
}
