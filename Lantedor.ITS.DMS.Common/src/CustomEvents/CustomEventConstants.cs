/*
 * Fixed group identifiers that CustomEventsManager stamps as GroupId on five kinds of DMS custom
 * events.
 */
using Lantedor.ITS.Common.ITSCommon;
using Lantedor.ITS.Common.ITSCommon.Events;
using System;

namespace Lantedor.ITS.DMS.Common.CustomEvents
{
	public static class CustomEventConstants
	{
		/// <summary>
		/// Each value is a constant; changing one changes the group reported by every later event
		/// of that kind.
		/// </summary>
		public static readonly Guid DMSStatusChangedGroupId = new Guid("6298e63a-47cd-45c2-8008-a0d4a37303f7");
		public static readonly Guid DMSConfigChangedGroupId = new Guid("E6333838-7E68-47A8-A2F1-BB09B69FFF6B");
		public static readonly Guid DMSCmdFailedGroupId = new Guid("314411F8-2725-4A35-90FC-71C286B60F6F");
		public static readonly Guid DMSUpdateSignLibraryGroupId = new Guid("89836782-8B16-4B2F-8AFA-9D1741D2FA3E");
		public static readonly Guid DMSMessageDiscrepancyGroupId = new Guid("12E2B8A9-A6B7-44FB-80B2-725BE122CE9F");
	}
}
