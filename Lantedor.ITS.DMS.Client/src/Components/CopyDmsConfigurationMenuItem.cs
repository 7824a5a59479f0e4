/*
 * Adds a context-menu action that copies one sign's configuration to other signs. The action is
 * offered in every sign mode but only to users holding the custom-message privilege; when run, it
 * loads all signs, lets a dialog pick the source and destinations, and passes them to the
 * service's CopyDmsConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Components.Dialogs;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Workspace.ContextualAction;

namespace Lantedor.ITS.DMS.Client.Components
{
    public class CopyDmsConfigurationMenuItem : DMSMenuItem
    {
        /// <summary>
        /// The sign modes passed to the base class for this action: copying a configuration does
        /// not talk to the sign, so every mode.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes = new List<DMSMode>
        {
            DMSMode.Offline,
            DMSMode.Online,
            DMSMode.Maintenance,
            DMSMode.Passive
        };

        private static readonly Logger Logger = Logger.CreateClassLogger(typeof(CopyDmsConfigurationMenuItem));
        private static Guid Identifier = new Guid("695D42A1-9BC3-4B96-8E55-7C830B3C682E");

        public CopyDmsConfigurationMenuItem() : base(Identifier, AllowedModes)
        {
            Name = Properties.Resources.STE_CONTEXT_MENU_COPY_CONFIGURATION;
            Icon = new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/copy.png", UriKind.RelativeOrAbsolute));
        }

        /// <inheritdoc />
        public override bool CanExecute(ContextualActionContext context)
        {
            // The privilege check comes first, so the base class's mode checks run only for users
            // who hold it.
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeSetDmsCustomMessage))
            {
                return false;
            }

            return base.CanExecute(context);
        }

        /// <inheritdoc />
        public override void DoExecute(ContextualActionContext context, IDMSControlService service, Guid dmsId, UserInfo user)
        {
            if (service == null)
            {
                return;
            }

            Logger.TraceDebug("User wants to copy a DMS.");
            // With no signs there is nothing to copy from or to, so the action ends silently.
            var dmsList = service.GetAllSigns()?.ToList();
            if (dmsList == null || dmsList.Count < 1)
            {
                return;
            }

            DMSInfo dmsToCopy;
            List<Guid> destinationDmsIds;

            // Any exception while creating the dialog or reading its choices is logged as a
            // warning and stops the action before anything is sent.
            try
            {
                var dialog = CopyDmsConfigDialog.CreateDialog(dmsId, dmsList);
                dmsToCopy = CopyDmsConfigDialog.GetSourceDms(dialog);
                destinationDmsIds = CopyDmsConfigDialog.GetDestinationList(dialog);
            }
            catch (Exception exception)
            {
                Logger.TraceWarning(exception);
                return;
            }

            // A failed copy is only written to the debug log along with the service's error
            // message; this method shows the user no message.
            if (!service.CopyDmsConfig(dmsToCopy, destinationDmsIds, out string errorMessage))
            {
                Logger.TraceDebug(
                    $"Unable to copy dms config {dmsToCopy.Name} to the {destinationDmsIds.Count} selected dms devices: {errorMessage}");
            }
        }
    }
}
