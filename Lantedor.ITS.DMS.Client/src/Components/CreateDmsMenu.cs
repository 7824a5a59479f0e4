/*
 * Provides the add-entity menu entry that creates a new sign. It is offered only to users allowed
 * to add and remove signs and only on two specific page types. When run, a dialog collects the
 * name, id and model, which are sent to the service together with the logged-in user's id and
 * name, and the sign is placed under the selected area if exactly one is selected.
 */
using System;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Components.Dialogs;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.ContextualAction;

namespace Lantedor.ITS.DMS.Client.Components
{
    /// <summary>
    /// Menu for adding DMS.
    /// </summary>
    public class CreateDmsMenu : ContextualAction
    {
        /// <inheritdoc />
        public override Guid Id { get; } = new Guid("{07746E3E-20A6-4E07-9DD6-4FBD59111DB5}");

        public CreateDmsMenu()
        {
            Name = "DMS";
            Icon = new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/dms-small.png", UriKind.RelativeOrAbsolute));
        }

        /// <inheritdoc />
        public override bool CanExecute(ContextualActionContext context)
        {
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeAddRemoveDms))
            {
                return false;
            }

            bool canExecute = false;
            if (context is AddEntityContextualActionContext addEntityContextualActionContext && addEntityContextualActionContext.Page != null)
            {
                var type = addEntityContextualActionContext.Page.Type;
                // The page's type must match one of these two fixed ids; any other page, or a
                // context without a page, leaves the action unavailable.
                if (type.Equals(Guid.Parse("aec56a55-d8a7-45c1-874d-e61445f4ab83")) ||
                    type.Equals(Guid.Parse("82e1c422-7ee5-4da6-8c84-907f4e140f7c")))
                {
                    canExecute = true;
                }
            }

            return canExecute;
        }

        /// <inheritdoc />
        public override bool Execute(ContextualActionContext context)
        {
            bool execute = false;
            if (context is AddEntityContextualActionContext addEntityContextualActionContext)
            {
                var service = IoC.GetInstance<IDMSControlService>();
                if (service == null)
                {
                    return false;
                }

                // Cancelling the dialog ends the action without contacting the service.
                if (!AddDmsDialog.ShowDialog(Workspace, out string name, out Guid id, out DmsModel model))
                {
                    return false;
                }

                var userInfo = new UserInfo {Guid = Workspace.Sdk.LoggedUser.Guid, Name = Workspace.Sdk.LoggedUser.Name};

                string errorMessage;
                Guid parentId = GetParentArea(addEntityContextualActionContext);
                var dmsId = service.CreateDms(id, name, userInfo, parentId, model, out errorMessage);
                // CreateDms signals failure by returning Guid.Empty and filling errorMessage,
                // which is shown in a warning box; the method still returns true once the dialog
                // was confirmed.
                if (dmsId == Guid.Empty)
                {
                    EmoMessageBox.Show("Add DMS", "Add DMS failed: " + errorMessage, "Ok", null, "Cancel", null, Image.Warning,
                        Input.IgnoreInput, new TimeSpan(0, 0, 0));
                }

                execute = true;
            }

            return execute;
        }

        private Guid GetParentArea(AddEntityContextualActionContext context)
        {
            Guid result = Guid.Empty;
            // A parent area is used only when exactly one entity is selected and it resolves to an
            // Area; no selection, several selections or a non-area entity all yield Guid.Empty.
            if (context.SelectedEntities.Count == 1)
            {
                if (Workspace.Sdk.GetEntity(context.SelectedEntities[0]) is Area parent)
                {
                    result = parent.Guid;
                }
            }

            return result;
        }
    }
}
