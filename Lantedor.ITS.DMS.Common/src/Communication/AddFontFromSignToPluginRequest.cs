/*
 * Message pair whose request data names a sign by Guid and a font slot by integer index; the
 * response data type declares no members.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class AddFontFromSignToPluginRequest :
		RequestBase<AddFontFromSignToPluginRequestData, AddFontFromSignToPluginRequest>
	{
	}

	public class AddFontFromSignToPluginRequestData : SerializableBase<AddFontFromSignToPluginRequestData>
	{
		public System.Guid SignId { get; set; }
		/// <summary>
		/// Any int is accepted; this type enforces no range.
		/// </summary>
		public int FontIndex { get; set; }
	}

	public class AddFontFromSignToPluginResponse :
		ResponseBase<AddFontFromSignToPluginResponseData, AddFontFromSignToPluginResponse>
	{
	}

	public class AddFontFromSignToPluginResponseData : SerializableBase<AddFontFromSignToPluginResponseData>
	{
	}
}
