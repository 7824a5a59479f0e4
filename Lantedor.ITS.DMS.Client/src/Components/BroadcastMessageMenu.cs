using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Workspace.ContextualAction;

namespace Lantedor.ITS.DMS.Client.Components
{
    /// <summary>
    /// Context-menu action that opens the broadcast wizard, which activates or deactivates a tag's
    /// library messages on the signs chosen there. It needs the library-message privilege.
    /// </summary>
    public class BroadcastMessageMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("{583abb58-1f29-44df-ba27-77cb92357aa7}");

        /// <summary>
        /// The wizard chooses its own signs, so it is offered whatever this sign's mode.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes = new List<DMSMode>
        {
            DMSMode.Offline,
            DMSMode.Online,
            DMSMode.Maintenance,
            DMSMode.Passive
        };

        public BroadcastMessageMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Properties.Resources.STE_LABEL_BROADCAST_MESSAGES;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeUseDmsLibraryMessage))
            {
                return false;
            }

            return base.CanExecute(context);
        }

        public override void DoExecute(ContextualActionContext context, IDMSControlService service, Guid dmsId, UserInfo user)
        {
            new BroadcastMessageWizard
            {
                Title = Properties.Resources.STE_TITLE_BROADCAST_A_DMS_MESSAGE,
                Owner = Workspace.ActiveMonitor.Window
            }.ShowDialog();
        }
    }
}
