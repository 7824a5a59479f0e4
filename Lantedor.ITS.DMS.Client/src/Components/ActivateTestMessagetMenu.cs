/*
 * Context menu command for activating a DMS test message, offered only while the sign is in
 * maintenance mode and the user holds the test-message privilege. Executing it calls the control
 * service's SetMessage with the sign id, the given user and null as the message.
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

    public class ActivateTestMessagetMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("EA4BE904-B8FE-4813-8C12-A048352F0EE2");

        /// <summary>
        /// Maintenance is the only mode in this list, which goes to the base constructor along with
        /// the identifier.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes = new List<DMSMode> { DMSMode.Maintenance };

        public ActivateTestMessagetMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_ACTIVATE_TEST_MESSAGE;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            // The privilege check comes first, so the base checks run only when the privilege is
            // granted.
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeActivateDmsTestMessage))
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
                throw new ArgumentNullException("service");
            }

            // Null is passed deliberately as the message argument, and this command supplies no
            // message content of its own.
            service.SetMessage(dmsId, null, user);
        }
    }
}
