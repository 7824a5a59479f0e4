/*
 * Serializable payload naming a tag and whether the trigger activates it.
 */
namespace Lantedor.ITS.DMS.Common.CustomEvents.Payloads
{
	using System;

	[Serializable]
	public class DmsTagTriggerEventPayload
	{
		public string TagName { get; set; }
		public bool IsTagActivation { get; set; }
	}
}
