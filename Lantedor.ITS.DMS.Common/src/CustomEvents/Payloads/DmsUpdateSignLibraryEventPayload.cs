/*
 * Payload carrying a sign entity's library messages and a user Guid; it is serialized by
 * RaiseUpdateSignLibraryEvent.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.CustomEvents.Payloads
{
	public class DmsUpdateSignLibraryEventPayload
	{
		public Guid EntityGuid { get; set; }
		public IEnumerable<Dms.DMSLibraryMsg> Library { get; set; }
		public Guid UserGuid { get; set; }
	}
}
