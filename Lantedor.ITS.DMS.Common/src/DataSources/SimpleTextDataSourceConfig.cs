/*
 * Push data source config with a port, an HTTPS flag, authentication settings and a list of
 * endpoint paths, all marked for Json.NET serialization. CompareTo extends the base ordering field
 * by field and ends with an element-wise comparison of the endpoint lists. Update copies
 * everything except the Guid from another instance of the same type.
 */
namespace Lantedor.ITS.DMS.Common.DataSources
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	public class SimpleTextDataSourceConfig : PushDataSourceConfig
	{
		[JsonProperty]
		public string AuthenticationHostname { get; set; } = "localhost";

		[JsonProperty]
		public int AuthenticationPort { get; set; } = 443;

		[JsonProperty]
		public bool IsHttps { get; set; }

		[JsonProperty]
		public int Port { get; set; }

		[JsonProperty]
		public bool RequireAuthentication { get; set; }

		[JsonProperty]
		public IList<EndpointConfig> Endpoints { get; } = new List<EndpointConfig>();

		public SimpleTextDataSourceConfig(int port, bool isHttps, bool requireAuthentication,
			string authHost = "localhost", int authPort = 443)
		{
			Port = port;
			IsHttps = isHttps;
			RequireAuthentication = requireAuthentication;
			AuthenticationHostname = authHost;
			AuthenticationPort = authPort;
		}

		public override int CompareTo(PushDataSourceConfig other)
		{
			var res = base.CompareTo(other);
			if (res != 0) return res;
			// When the base fields tie, a plain base-type other sorts before this instance.
			if (!(other is SimpleTextDataSourceConfig config)) return 1;

			res = Port.CompareTo(config.Port);
			if (res != 0) return res;
			res = IsHttps.CompareTo(config.IsHttps);
			if (res != 0) return res;

			res = RequireAuthentication.CompareTo(config.RequireAuthentication);
			if (res != 0) return res;
			// Hostnames are compared with the culture-sensitive string.CompareTo, unlike the
			// ordinal name comparison in the base.
			res = AuthenticationHostname.CompareTo(config.AuthenticationHostname);
			if (res != 0) return res;
			res = AuthenticationPort.CompareTo(config.AuthenticationPort);
			if (res != 0) return res;

			return CompareLists(Endpoints, config.Endpoints);
		}

		public override void Update(PushDataSourceConfig config)
		{
			base.Update(config);
			// If config is only a base instance, only the base fields are copied.
			if (!(config is SimpleTextDataSourceConfig newConfig)) return;

			Port = newConfig.Port;
			IsHttps = newConfig.IsHttps;
			RequireAuthentication = newConfig.RequireAuthentication;
			AuthenticationHostname = newConfig.AuthenticationHostname;
			AuthenticationPort = newConfig.AuthenticationPort;

			Endpoints.Clear();
			// References are copied, so both configs share the same EndpointConfig objects
			// afterwards.
			foreach (var endpoint in newConfig.Endpoints) Endpoints.Add(endpoint);
		}

		/// <summary>
		/// The shorter list always sorts first, so lists of 1 and 2 endpoints give -1 without any
		/// paths being compared. Lists of equal length are compared pair by pair at each index, and
		/// the first difference decides.
		/// </summary>
		private int CompareLists(IList<EndpointConfig> list1, IList<EndpointConfig> list2)
		{
			if (list1.Count < list2.Count) return -1;
			if (list1.Count > list2.Count) return 1;

			for (var i = 0; i < list1.Count; ++i)
			{
				var res = list1[i].CompareTo(list2[i]);
				if (res != 0) return res;
			}

			return 0;
		}
	}
}
