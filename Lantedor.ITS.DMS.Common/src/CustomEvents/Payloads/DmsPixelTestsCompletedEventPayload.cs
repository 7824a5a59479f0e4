using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.CustomEvents.Payloads
{
	/// <summary>
	/// Starts empty, so the list is never null.
	/// </summary>
	public class DmsPixelTestsCompletedEventPayload
	{
		/// <summary>
		///     A list of of pixel tests that were recently completed.
		/// </summary>
		public List<Dms.PixelTestInfo> RecentlyCompletedTests { get; set; } = new List<Dms.PixelTestInfo>();
	}
}
