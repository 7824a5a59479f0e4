/*
 * Shows the sign chosen in the workspace as a list of its library messages above four action
 * buttons. The constructor builds this layout once and wires the handlers. Update(context) works
 * out the sign's id from the content group, reads the sign through IDMSControlService, and refills
 * the list. UpdateButtons runs after each Update and each selection change, so each button's
 * enabled state follows four things: whether there is a sign, the selected message, the sign's
 * custom message and the user's privileges. The click handlers check their inputs again before
 * calling the service or a dialog. Selection changes are also passed on to listeners through
 * MessageSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lantedor.ITS.DMS.Client.Components.Dialogs;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ContentGroups;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Client.TileWidgets.ViewModel;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Workspace.Components;
using Lantedor.Sdk.Workspace.Components.TileWidget;
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.ITS.DMS.Client.TileWidgets
{
    /// <summary>
    /// Panel beside a sign's tile: sends one of the sign's library messages, keeps the sign's
    /// current custom message in its library or in the shared library, and sets its brightness.
    /// Each action is offered to users holding its privilege.
    /// </summary>
    public sealed class DMSTileWidget : TileWidget
    {
        /// <summary>
        /// Used only to record a failed brightness change.
        /// </summary>
        private readonly Logger _logger = Logger.CreateClassLogger(typeof(DMSTileWidget));

        /// <summary>
        /// The panel that View returns; the order of its children is the order shown on screen.
        /// </summary>
        private readonly StackPanel _view = new StackPanel { Margin = new Thickness(5) };

        /// <summary>
        /// Each item is shown by its Name. MaxHeight keeps a long library from pushing the buttons
        /// down.
        /// </summary>
        private readonly ListBox _messageList = new ListBox { DisplayMemberPath = nameof(DMSLibraryMsg.Name), MaxHeight = 200 };

        /// <summary>
        /// Shown only when the library is empty; Update sets its visibility.
        /// </summary>
        private readonly TextBlock _emptyLibrary = new TextBlock { Text = Resources.STE_MESSAGE_NO_MESSAGES_IN_LIBRARY };

        private readonly Button _sendButton = new Button { Content = Resources.STE_BUTTON_SUBMIT, Margin = new Thickness(0, 5, 0, 0) };

        private readonly Button _addToLibraryButton = new Button { Content = Resources.STE_TITLE_ADD_TO_DMS_LIBRARY, Margin = new Thickness(0, 5, 0, 0) };

        private readonly Button _addToSharedLibraryButton = new Button { Content = Resources.STE_TITLE_STORE_IN_SHARED_LIBRARY, Margin = new Thickness(0, 5, 0, 0) };

        private readonly Button _brightnessButton = new Button { Content = Resources.STE_MENU_CMD_SET_SIGN_BRIGHTNESS, Margin = new Thickness(0, 5, 0, 0) };

        /// <summary>
        /// Guid.Empty stands for "no sign", and every action handler returns early on it.
        /// </summary>
        private Guid _dmsGuid = Guid.Empty;

        /// <summary>
        /// Null when there is no sign or the service returned none. UpdateButtons reads it to
        /// enable the buttons.
        /// </summary>
        private DMSInfo _dmsInfo;

        /// <summary>
        /// Set only through OnMessageSelectionChanged; null while nothing is selected.
        /// </summary>
        private DMSLibraryMsg _selectedMessage;

        public DMSTileWidget()
        {
            // The order of these Add calls is the top-to-bottom order in the panel.
            _view.Children.Add(new TextBlock { Text = Resources.STE_TITLE_LIBRARY_MESSAGES });
            _view.Children.Add(_messageList);
            _view.Children.Add(_emptyLibrary);
            _view.Children.Add(_sendButton);
            _view.Children.Add(_addToLibraryButton);
            _view.Children.Add(_addToSharedLibraryButton);
            _view.Children.Add(_brightnessButton);

            // SelectedItem cast with "as" gives null when nothing is selected, so listeners also
            // learn that the selection was cleared.
            _messageList.SelectionChanged += (s, e) =>
                OnMessageSelectionChanged(new MessageSelectionChangedEventArgs(_messageList.SelectedItem as DMSLibraryMsg));
            _sendButton.Click += (s, e) => SendSelectedMessage();
            // Both save buttons share one handler; the flag chooses the sign's own library or the
            // shared one.
            _addToLibraryButton.Click += (s, e) => AddCurrentMessageToLibrary(false);
            _addToSharedLibraryButton.Click += (s, e) => AddCurrentMessageToLibrary(true);
            _brightnessButton.Click += (s, e) => SetBrightness();
        }

        public override UIElement View => _view;

        /// <summary>
        /// Raised when the user picks another library message, or none.
        /// </summary>
        public event EventHandler<MessageSelectionChangedEventArgs> MessageSelectionChanged;

        /// <summary>
        /// Takes the sign from a sign's content group or from an entity group; the sign is read
        /// again from the plug-in, so the library is the current one.
        /// </summary>
        public override void Update(TilePluginContext context)
        {
            // Cleared first, so a context with neither kind of group leaves no sign, and all
            // buttons turn off.
            _dmsGuid = Guid.Empty;
            if (context?.ContentGroup is DMSContentGroup dmsGroup)
            {
                _dmsGuid = dmsGroup.DMSGuid;
            }
            else if (context?.ContentGroup is EntityContentGroup entityGroup)
            {
                // For an entity group, the entity's id is used as the sign's id.
                _dmsGuid = entityGroup.EntityId;
            }

            // The sign is fetched on every Update rather than cached, so the list shows the
            // library the service holds now.
            _dmsInfo = _dmsGuid == Guid.Empty ? null : IoC.GetInstance<IDMSControlService>().GetDms(_dmsGuid);
            // With no sign or no library the list gets an empty collection, which also clears any
            // earlier messages.
            var messages = _dmsInfo?.Library?.GetMessages() ?? new List<DMSLibraryMsg>();
            // Sort uses the messages' own comparison, so the list order matches the order the
            // server ranks them in.
            messages.Sort();
            _messageList.ItemsSource = messages;
            _emptyLibrary.Visibility = messages.Any() ? Visibility.Collapsed : Visibility.Visible;
            UpdateButtons();
        }

        private void OnMessageSelectionChanged(MessageSelectionChangedEventArgs args)
        {
            // Stored before UpdateButtons so the Send button sees the new selection.
            _selectedMessage = args.LibraryMsg;
            UpdateButtons();
            // Raised last, after the buttons already reflect the new selection.
            MessageSelectionChanged?.Invoke(this, args);
        }

        private void UpdateButtons()
        {
            var security = Workspace.Sdk.SecurityManager;
            var hasSign = _dmsInfo != null;
            // Sending needs a sign, a selected message and the library-message privilege.
            _sendButton.IsEnabled = hasSign && _selectedMessage != null && security.IsPrivilegeGranted(Constants.PrivilegeUseDmsLibraryMessage);
            // Both save buttons need the sign's current custom message to have a Msg to save, plus
            // the save privilege.
            var canSave = hasSign && _dmsInfo.Status?.CustomMsg?.Msg != null && security.IsPrivilegeGranted(Constants.PrivilegeSaveMessageToLibrary);
            _addToLibraryButton.IsEnabled = canSave;
            _addToSharedLibraryButton.IsEnabled = canSave;
            _brightnessButton.IsEnabled = hasSign && security.IsPrivilegeGranted(Constants.PrivilegeSetSignBrightness);
        }

        private UserInfo GetUser()
        {
            // The logged-in user goes with each request so the server knows who made it.
            return new UserInfo { Guid = Workspace.Sdk.LoggedUser.Guid, Name = Workspace.Sdk.LoggedUser.Name };
        }

        private void SendSelectedMessage()
        {
            // The buttons are normally disabled in these cases; this check keeps a click from
            // sending without a sign or a message.
            if (_selectedMessage == null || _dmsGuid == Guid.Empty)
            {
                return;
            }

            // The server copies Selected from the message it gets and shows only selected library
            // messages.
            _selectedMessage.Selected = true;
            // The message goes to the service along with the sign id and the acting user.
            IoC.GetInstance<IDMSControlService>().SetMessage(_dmsGuid, _selectedMessage, GetUser());
        }

        /// <summary>
        /// Offers the sign's current custom message, under a name the user gives, to the sign's
        /// library or to the shared library.
        /// </summary>
        private void AddCurrentMessageToLibrary(bool isSharedLibrary)
        {
            // The custom message is read from the status fetched at the last Update.
            var currentMessage = _dmsInfo?.Status?.CustomMsg;
            if (currentMessage?.Msg == null)
            {
                return;
            }

            // The dialog gets the service and asks the user for the name itself.
            AddLibraryMessageDialog.Show(IoC.GetInstance<IDMSControlService>(), _dmsGuid, currentMessage, GetUser(), isSharedLibrary);
        }

        private void SetBrightness()
        {
            if (_dmsGuid == Guid.Empty)
            {
                return;
            }

            // When the user cancels, the dialog returns false and nothing is sent.
            if (!SetBrightnessDialog.ShowDialog(Workspace.Sdk, _dmsGuid, out var mode, out var level))
            {
                return;
            }

            // A failure is only written to the log; the user sees no message.
            if (!IoC.GetInstance<IDMSControlService>().SetSignFaceBrightness(_dmsGuid, mode, level, out var errorMessage))
            {
                _logger.TraceError($"Cannot set the brightness of sign {_dmsGuid}: {errorMessage}");
            }
        }
    }
}
