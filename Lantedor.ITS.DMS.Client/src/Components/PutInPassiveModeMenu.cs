/*
 * Context menu command that switches a DMS into passive mode. It lists offline, maintenance and
 * online as allowed modes and leaves out passive itself. It checks the mode-change privilege
 * before the base checks and calls SetMode with the passive target and the given user.
 */
namespace Lantedor.ITS.DMS.Client.Components
{
    using Lantedor.Sdk.Workspace.ContextualAction;
    using Lantedor.ITS.DMS.Client.Contracts;
    using Lantedor.ITS.DMS.Common;
    using System;
    using System.Collections.Generic;
    using Lantedor.ITS.DMS.Common.Dms;
    using Resources = Lantedor.ITS.DMS.Client.Properties.Resources;

    public class PutInPassiveModeMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("545d5286-f98f-49b6-b773-bdc5a5c96066");

        /// <summary>
        /// Target mode is static and read-only, so every instance requests the same mode.
        /// </summary>
        private static readonly DMSMode TargetMode = DMSMode.Passive;

        private static readonly List<DMSMode> AllowedModes =
            new List<DMSMode> {DMSMode.Offline, DMSMode.Maintenance, DMSMode.Online};

        public PutInPassiveModeMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_PUT_IN_PASSIVE_MODE;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            // Without the privilege the base checks are never reached.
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
            // A null service throws, while dmsId and user reach SetMode without any check here.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            service.SetMode(dmsId, TargetMode, user);
        }
    }
}
