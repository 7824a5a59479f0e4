/*
 * Context menu command that blanks a DMS and is offered in online and maintenance modes.
 * CanExecute requires the blank-sign privilege before it defers to the base checks. DoExecute
 * passes the sign id and user straight to the control service's Blank call.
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

    public class BlankSignMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("2874C262-F28D-498D-952F-348B201B60E6");

        /// <summary>
        /// Online and maintenance are the two modes handed to the base constructor.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes =
            new List<DMSMode> { DMSMode.Online, DMSMode.Maintenance };

        public BlankSignMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_BLANK_SIGN;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeBlankDms))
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
            // A null service throws instead of doing nothing, and dmsId and user are passed on
            // unchecked.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            service.Blank(dmsId, user);
        }
    }
}
