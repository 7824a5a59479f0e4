/*
 * Context menu command that takes a DMS offline from online, maintenance or passive mode. It is
 * gated by the same mode-change privilege as the other mode commands. DoExecute sends the offline
 * target mode through the control service's SetMode on behalf of the given user.
 */
namespace Lantedor.ITS.DMS.Client.Components
{
    using Lantedor.Sdk.Workspace.ContextualAction;
    using Resources = Lantedor.ITS.DMS.Client.Properties.Resources;
    using Lantedor.ITS.DMS.Client.Contracts;
    using Lantedor.ITS.DMS.Common;
    using System;
    using System.Collections.Generic;
    using Lantedor.ITS.DMS.Common.Dms;

    public class TakeOfflineMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("4D3A449B-391B-46A4-A809-585C08E28138");

        /// <summary>
        /// Offline is the fixed target, and the allowed list below omits it.
        /// </summary>
        private static readonly DMSMode TargetMode = DMSMode.Offline;

        private static readonly List<DMSMode> AllowedModes =
            new List<DMSMode> { DMSMode.Online, DMSMode.Maintenance, DMSMode.Passive };

        public TakeOfflineMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_PUT_OFFLINE;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            // A missing privilege returns false before the base class is consulted.
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeChangeDmsMode))
            {
                return false;
            }

            return base.CanExecute(context);
        }

        public override void DoExecute(
            ContextualActionContext context,
            IDMSControlService service,
            Guid dmsId,
            UserInfo user)
        {
            // A null service throws, while dmsId and user are forwarded unchecked.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            service.SetMode(dmsId, TargetMode, user);
        }
    }
}
