/*
 * Pairs an activate-tag request that carries TagRequestData with a response whose data type
 * declares no members.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class ActivateTagRequest : RequestBase<TagRequestData, ActivateTagRequest>
	{
	}

	public class ActivateTagResponse : ResponseBase<ActivateTagResponseData, ActivateTagResponse>
	{
	}

	public class ActivateTagResponseData : SerializableBase<ActivateTagResponseData>
	{
	}
}
