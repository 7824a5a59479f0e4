/*
 * Base push data source config: a name, an enabled flag that defaults to true, and a Guid
 * generated for each instance, with ordering and update that subclasses can override.
 */
namespace Lantedor.ITS.DMS.Common.DataSources
{
	using System;

	public class PushDataSourceConfig : IComparable<PushDataSourceConfig>
	{
		public string DataSourceName { get; set; }

		public Guid Guid { get; set; } = Guid.NewGuid();

		public bool Enabled { get; set; } = true;

		public virtual int CompareTo(PushDataSourceConfig other)
		{
			if (ReferenceEquals(this, other)) return 0;
			if (ReferenceEquals(null, other)) return 1;
			// Orders by Guid, then Enabled (false before true), then name compared ordinally; a
			// null other sorts first.
			var res = Guid.CompareTo(other.Guid);
			if (res != 0) return res;
			res = Enabled.CompareTo(other.Enabled);
			if (res != 0) return res;
			return string.Compare(DataSourceName, other.DataSourceName, StringComparison.Ordinal);
		}

		/// <summary>
		/// Copies only the name and the flag, so this instance keeps its own Guid.
		/// </summary>
		public virtual void Update(PushDataSourceConfig config)
		{
			Enabled = config.Enabled;
			DataSourceName = config.DataSourceName;
		}
	}
}
