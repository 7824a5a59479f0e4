/*
 * Request pairs a source DMSInfo with a list of destination sign Guids for copying configuration;
 * the response data type declares no members.
 */
using System.Collections.Generic;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class CopyDmsConfigurationRequest : RequestBase<CopyDmsConfigurationRequestData, CopyDmsConfigurationRequest>
	{
	}

	public class CopyDmsConfigurationRequestData : SerializableBase<CopyDmsConfigurationRequestData>
	{
		/// <summary>
		/// May be null or empty; this type checks neither.
		/// </summary>
		public List<System.Guid> Destinations { get; set; }
		public DMSInfo Source { get; set; }
	}

	public class CopyDmsConfigurationResponse : ResponseBase<CopyDmsConfigurationResponseData,
		CopyDmsConfigurationResponse>
	{
	}

	public class CopyDmsConfigurationResponseData : SerializableBase<CopyDmsConfigurationResponseData>
	{
	}
}
