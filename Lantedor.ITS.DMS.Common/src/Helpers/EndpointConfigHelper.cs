/*
 * Gathers the UriPath of each endpoint, in input order, into a new list; empty input gives an
 * empty list.
 */
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.DataSources;

namespace Lantedor.ITS.DMS.Common.Helpers
{
	public static class EndpointConfigHelper
	{
		public static IEnumerable<string> GetPaths(IEnumerable<EndpointConfig> endpoints)
		{
			List<string> list = new List<string>();
			foreach (EndpointConfig endpoint in endpoints)
			{
				list.Add(endpoint.UriPath);
			}
			return list;
		}
	}
}
