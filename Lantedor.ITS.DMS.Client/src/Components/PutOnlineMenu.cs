/*
 * Context menu command that brings a DMS online from offline, maintenance or passive mode.
 * CanExecute refuses without the mode-change privilege and otherwise defers to the base class.
 * DoExecute passes the online target mode, sign id and user to the control service's SetMode.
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

    public class PutOnlineMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("E6AEA4F9-A5D9-4635-8373-8A3B979D13BE");

        private static readonly DMSMode TargetMode = DMSMode.Online;

        /// <summary>
        /// Online is left out of this list because the command moves a sign into that mode.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes =
            new List<DMSMode> { DMSMode.Offline, DMSMode.Maintenance, DMSMode.Passive };

        public PutOnlineMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_PUT_ONLINE;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            // The privilege is checked before the base checks, so without it the base logic never
            // runs.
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
            // A null service throws ArgumentNullException naming the parameter.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            service.SetMode(dmsId, TargetMode, user);
        }
    }
}
