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
        private readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSTileWidget));

        private readonly StackPanel m_view = new StackPanel { Margin = new Thickness(5) };

        private readonly ListBox m_messageList = new ListBox { DisplayMemberPath = nameof(DMSLibraryMsg.Name), MaxHeight = 200 };

        private readonly TextBlock m_emptyLibrary = new TextBlock { Text = Resources.STE_MESSAGE_NO_MESSAGES_IN_LIBRARY };

        private readonly Button m_sendButton = new Button { Content = Resources.STE_BUTTON_SUBMIT, Margin = new Thickness(0, 5, 0, 0) };

        private readonly Button m_addToLibraryButton = new Button { Content = Resources.STE_TITLE_ADD_TO_DMS_LIBRARY, Margin = new Thickness(0, 5, 0, 0) };

        private readonly Button m_addToSharedLibraryButton = new Button { Content = Resources.STE_TITLE_STORE_IN_SHARED_LIBRARY, Margin = new Thickness(0, 5, 0, 0) };

        private readonly Button m_brightnessButton = new Button { Content = Resources.STE_MENU_CMD_SET_SIGN_BRIGHTNESS, Margin = new Thickness(0, 5, 0, 0) };

        private Guid m_dmsGuid = Guid.Empty;

        private DMSInfo m_dmsInfo;

        private DMSLibraryMsg m_selectedMessage;

        public DMSTileWidget()
        {
            m_view.Children.Add(new TextBlock { Text = Resources.STE_TITLE_LIBRARY_MESSAGES });
            m_view.Children.Add(m_messageList);
            m_view.Children.Add(m_emptyLibrary);
            m_view.Children.Add(m_sendButton);
            m_view.Children.Add(m_addToLibraryButton);
            m_view.Children.Add(m_addToSharedLibraryButton);
            m_view.Children.Add(m_brightnessButton);

            m_messageList.SelectionChanged += (s, e) =>
                OnMessageSelectionChanged(new MessageSelectionChangedEventArgs(m_messageList.SelectedItem as DMSLibraryMsg));
            m_sendButton.Click += (s, e) => SendSelectedMessage();
            m_addToLibraryButton.Click += (s, e) => AddCurrentMessageToLibrary(false);
            m_addToSharedLibraryButton.Click += (s, e) => AddCurrentMessageToLibrary(true);
            m_brightnessButton.Click += (s, e) => SetBrightness();
        }

        public override UIElement View => m_view;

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
            m_dmsGuid = Guid.Empty;
            if (context?.ContentGroup is DMSContentGroup dmsGroup)
            {
                m_dmsGuid = dmsGroup.DMSGuid;
            }
            else if (context?.ContentGroup is EntityContentGroup entityGroup)
            {
                m_dmsGuid = entityGroup.EntityId;
            }

            m_dmsInfo = m_dmsGuid == Guid.Empty ? null : IoC.GetInstance<IDMSControlService>().GetDms(m_dmsGuid);
            var messages = m_dmsInfo?.Library?.GetMessages() ?? new List<DMSLibraryMsg>();
            messages.Sort();
            m_messageList.ItemsSource = messages;
            m_emptyLibrary.Visibility = messages.Any() ? Visibility.Collapsed : Visibility.Visible;
            UpdateButtons();
        }

        private void OnMessageSelectionChanged(MessageSelectionChangedEventArgs args)
        {
            m_selectedMessage = args.LibraryMsg;
            UpdateButtons();
            MessageSelectionChanged?.Invoke(this, args);
        }

        private void UpdateButtons()
        {
            var security = Workspace.Sdk.SecurityManager;
            var hasSign = m_dmsInfo != null;
            m_sendButton.IsEnabled = hasSign && m_selectedMessage != null && security.IsPrivilegeGranted(Constants.PrivilegeUseDmsLibraryMessage);
            var canSave = hasSign && m_dmsInfo.Status?.CustomMsg?.Msg != null && security.IsPrivilegeGranted(Constants.PrivilegeSaveMessageToLibrary);
            m_addToLibraryButton.IsEnabled = canSave;
            m_addToSharedLibraryButton.IsEnabled = canSave;
            m_brightnessButton.IsEnabled = hasSign && security.IsPrivilegeGranted(Constants.PrivilegeSetSignBrightness);
        }

        private UserInfo GetUser()
        {
            return new UserInfo { Guid = Workspace.Sdk.LoggedUser.Guid, Name = Workspace.Sdk.LoggedUser.Name };
        }

        private void SendSelectedMessage()
        {
            if (m_selectedMessage == null || m_dmsGuid == Guid.Empty)
            {
                return;
            }

            IoC.GetInstance<IDMSControlService>().SetMessage(m_dmsGuid, m_selectedMessage, GetUser());
        }

        /// <summary>
        /// Offers the sign's current custom message, under a name the user gives, to the sign's
        /// library or to the shared library.
        /// </summary>
        private void AddCurrentMessageToLibrary(bool isSharedLibrary)
        {
            var currentMessage = m_dmsInfo?.Status?.CustomMsg;
            if (currentMessage?.Msg == null)
            {
                return;
            }

            AddLibraryMessageDialog.Show(IoC.GetInstance<IDMSControlService>(), m_dmsGuid, currentMessage, GetUser(), isSharedLibrary);
        }

        private void SetBrightness()
        {
            if (m_dmsGuid == Guid.Empty)
            {
                return;
            }

            if (!SetBrightnessDialog.ShowDialog(Workspace.Sdk, m_dmsGuid, out var mode, out var level))
            {
                return;
            }

            if (!IoC.GetInstance<IDMSControlService>().SetSignFaceBrightness(m_dmsGuid, mode, level, out var errorMessage))
            {
                m_logger.TraceError($"Cannot set the brightness of sign {m_dmsGuid}: {errorMessage}");
            }
        }
    }
}
