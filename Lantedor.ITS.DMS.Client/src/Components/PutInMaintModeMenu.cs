/*
 * Context menu command that switches a DMS into maintenance mode. Its allowed list names offline,
 * online and passive and leaves out the target mode itself. It requires the mode-change privilege
 * ahead of the base checks, then calls SetMode with the fixed target mode.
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

    public class PutInMaintModeMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("27953610-5218-4252-8A54-1DF3D769E16C");

        /// <summary>
        /// Target mode sent by DoExecute, and it is absent from AllowedModes below.
        /// </summary>
        private static readonly DMSMode TargetMode = DMSMode.Maintenance;

        private static readonly List<DMSMode> AllowedModes =
            new List<DMSMode> { DMSMode.Offline, DMSMode.Online, DMSMode.Passive };

        public PutInMaintModeMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_PUT_IN_MAINTENANCE_MODE;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            // The same privilege constant guards the passive, online and offline mode commands.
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
            if (service == null)
            {
                // A null service throws, while dmsId and user reach SetMode without any check
                // here.
                throw new ArgumentNullException("service");
            }

            service.SetMode(dmsId, TargetMode, user);
        }
    }
}
