/*
 * Endpoint entry holding one URI path. CompareTo orders entries by ordinal path comparison, and a
 * null other sorts first; SimpleTextDataSourceConfig uses this to compare endpoint lists.
 */
namespace Lantedor.ITS.DMS.Common.DataSources
{
	using System;

	public class EndpointConfig : IComparable<EndpointConfig>
	{
		public string UriPath { get; set; }

		public EndpointConfig(string uriPath)
		{
			UriPath = uriPath;
		}

		public int CompareTo(EndpointConfig other)
		{
			if (ReferenceEquals(this, other)) return 0;
			if (ReferenceEquals(null, other)) return 1;
			return string.Compare(UriPath, other.UriPath, StringComparison.Ordinal);
		}
	}
}
