/*
 * Context menu command that lets a user edit the custom message of an online DMS. DoExecute
 * fetches the sign from the control service and builds a font provider and font list for it. It
 * then opens the message editor with the sign's current custom message and, if the editor hands
 * back a message, sends it through SetMessage. Nothing is sent when the sign lookup returns null
 * or the editor returns null.
 */
namespace Lantedor.ITS.DMS.Client.Components
{
    using System;
    using System.Collections.Generic;

    using DMSComms;
    using DMSComms.Contracts;

    using Lantedor.ITS.DMS.Client.Contracts;
    using Lantedor.ITS.DMS.Client.Helpers;
    using Lantedor.ITS.DMS.Common;
    using Lantedor.ITS.DMS.Common.Dms;
    using Lantedor.ITS.DMS.Common.Extensions;

    using Lantedor.Sdk.Workspace.ContextualAction;

    using Resources = Lantedor.ITS.DMS.Client.Properties.Resources;

    public class EditMessageMenu : DMSMenuItem
    {
        public static readonly Guid Identifier = new Guid("39c2727d-ba63-43a7-bf8c-e92c2fab4e62");

        private static readonly List<DMSMode> AllowedModes =
            new List<DMSMode> { DMSMode.Online };

        public EditMessageMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Resources.STE_MENU_CMD_EDIT_MESSAGE;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            // This uses the custom-message privilege rather than the mode-change privilege that
            // the mode commands check.
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeSetDmsCustomMessage))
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

            // A null lookup result ends the command quietly, before any editor is shown or any
            // font is loaded.
            var dmsInfo = service.GetDms(dmsId);
            if (dmsInfo == null)
            {
                return;
            }

            IFontProvider fontProvider = FontHelper.CreateFontProvider(dmsInfo, service);
            IEnumerable<FontEntry> availableFonts = FontHelper.GetAvailableFonts(dmsInfo, service);

            // The dialog title is formed by inserting the sign's configured location into the
            // title resource, and the editor starts from Status.CustomMsg.
            DMSLibraryMsg editedMessage = MessageEditor.EditLibraryMessage(
                Workspace,
                string.Format(Resources.STE_TITLE_EDIT_MESSAGE, dmsInfo.Config.Location),
                dmsInfo,
                dmsInfo.Status.CustomMsg,
                false,
                fontProvider,
                availableFonts,
                true);

            if (editedMessage == null)
            {
                return;
            }

            // The message is sent under the workspace's logged-in user, built from its Guid and
            // Name, and not under the user argument given to DoExecute.
            var loggedUser = new UserInfo
            {
                Guid = Workspace.Sdk.LoggedUser.Guid,
                Name = Workspace.Sdk.LoggedUser.Name
            };
            service.SetMessage(dmsId, editedMessage, loggedUser);
        }
    }
}
