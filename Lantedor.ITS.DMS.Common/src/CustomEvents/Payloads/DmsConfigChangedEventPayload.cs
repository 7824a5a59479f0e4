/*
 * Plain payload classes for DMS events. The config and status payloads are serialized by
 * CustomEventsManager, and their ToString overrides build a short summary from the last update
 * time and the MULTI text.
 */
using System;

namespace Lantedor.ITS.DMS.Common.CustomEvents.Payloads
{
	public class DmsConfigChangedEventPayload
	{
		public Guid EntityGuid { get; set; }
		public Dms.DMSInfo Info { get; set; }

		public override string ToString()
		{
			// Needs Info and Info.Status to be non-null; only a null Msg is tolerated, and it
			// gives empty message text.
			var pre = $"ConfigChangedEvt {Info.Status.LastMsgUpdateTime}";
			var msgString = "";
			if (Info.Status.Msg != null) msgString = Info.Status.Msg.Multi;
			return pre + "Info: " + msgString;
		}
	}

	public class DmsStatusChangedEventPayload
	{
		public Guid EntityGuid { get; set; }

		/// <summary>
		///     Whether or not the message has changed as opposed to a Pixel status change
		/// </summary>
		public bool HasMsgChanged { get; set; }

		public Dms.DMSStatus Status { get; set; }

		public UserInfo InitiatedBy { get; set; }

		public override string ToString()
		{
			var pre = $"StatusChanged {Status.LastMsgUpdateTime}";
			// Needs Status and Status.Msg to be non-null.
			return pre + "Status: " + Status.Msg.Multi + " " + $"HasChanged: {HasMsgChanged}\n";
		}
	}

	public class DmsCommandFailureEventPayload
	{
		public Guid EntityGuid { get; set; }
		public string Msg { get; set; }
		public DateTime FailedTimestamp { get; set; }
	}
}
