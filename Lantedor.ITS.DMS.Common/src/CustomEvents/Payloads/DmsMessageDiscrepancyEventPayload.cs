/*
 * Internal payload holding the message on the sign, the expected message, the initiator and the
 * entity; it is serialized for discrepancy events.
 */
using System;

namespace Lantedor.ITS.DMS.Common.CustomEvents.Payloads
{
	class DmsMessageDiscrepancyEventPayload
	{

		public DMSComms.DMSMessage MsgOnSign { get; set; }
		public DMSComms.DMSMessage ExpectedMsg { get; set; }
		public UserInfo InitiatedBy { get; set; }
		public Guid EntityGuid { get; set; }
	}
}
