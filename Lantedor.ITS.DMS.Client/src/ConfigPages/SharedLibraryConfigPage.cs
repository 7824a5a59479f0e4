/*
 * Keeps two views of one library in step: m_library, the model sent to the service, and Messages,
 * the view models the list binds to through a name-sorted CollectionViewSource. Each editing
 * command changes m_library before Messages and then sets IsDirty. Refresh rebuilds both from the
 * service and clears the selection and the dirty flag. The page is shown only for this plug-in's
 * role, and m_pluginGuid is set only then, so service calls use that plug-in's id. Initialize must
 * run before Refresh or any command, since it resolves the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using DMSComms;
using GalaSoft.MvvmLight.CommandWpf;
using Lantedor.ITS.DMS.Client.Components;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.FontProviders;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of the plug-in's shared message library. Changes are marked in the
    /// SharedLibraryMsgs the plug-in gave (added, updated, deleted) and sent back on Save.
    /// Messages are edited against a sign-less DMSInfo that names the plug-in, with the
    /// plug-in's common fonts; without a default font the editor cannot open.
    /// </summary>
    public sealed class SharedLibraryConfigPage : ConfigPage
    {
        /// <summary>
        /// Set only by the Entity setter, for a role of this plug-in. It stays Guid.Empty until
        /// then.
        /// </summary>
        private Guid m_pluginGuid;
        private IDMSControlService m_service;
        /// <summary>
        /// Replaced on every Refresh with the service's copy. Commands record their changes on it.
        /// </summary>
        private SharedLibraryMsgs m_library = new SharedLibraryMsgs();
        /// <summary>
        /// The plug-in's tags, offered in the tag editor and reloaded on Refresh.
        /// </summary>
        private List<TagViewModel> m_availableTags = new List<TagViewModel>();
        private DMSLibraryMsgVM m_selectedMessage;
        private ICommand m_addMessageCommand;
        private ICommand m_editMessageCommand;
        private ICommand m_deleteMessageCommand;
        private ICommand m_editTagsCommand;

        protected override string Name => Resources.STE_TITLE_SHARED_LIBRARY_MESSAGES;

        /// <summary>
        /// The page is offered on roles, and the Entity setter narrows that to this plug-in's role.
        /// </summary>
        protected override EntityType EntityType => EntityType.Role;

        protected override Guid Entity
        {
            set
            {
                // The as cast gives null for an entity that is not a Role, and that hides the
                // page.
                var role = Workspace.Sdk.GetEntity(value) as Role;
                IsVisible = role != null && role.Type == RoleType.Plugin && role.SubType == Constants.PluginIdentifier;
                // A hidden page leaves m_pluginGuid at its last value.
                if (IsVisible)
                    m_pluginGuid = value;
            }
        }

        public ObservableCollection<DMSLibraryMsgVM> Messages { get; } = new ObservableCollection<DMSLibraryMsgVM>();

        /// <summary>
        /// Set in Initialize. With live sorting on, the list can re-sort when an item's Name
        /// changes, not only when an item is inserted.
        /// </summary>
        public CollectionViewSource MessageCollectionViewSource { get; private set; }

        public DMSLibraryMsgVM SelectedMessage
        {
            get { return m_selectedMessage; }
            set
            {
                // Selecting the same item again raises no change notification.
                if (Equals(value, m_selectedMessage))
                    return;
                m_selectedMessage = value;
                OnPropertyChanged(nameof(SelectedMessage));
            }
        }

        protected override void Initialize()
        {
            m_service = IoC.GetInstance<IDMSControlService>();
            MessageCollectionViewSource = new CollectionViewSource { Source = Messages, IsLiveSortingRequested = true };
            MessageCollectionViewSource.SortDescriptions.Add(new SortDescription(nameof(DMSLibraryMsgVM.Name), ListSortDirection.Ascending));
            View = new LibraryConfigPageView { DataContext = this, WorkSpace = Workspace };
        }

        protected override void Refresh()
        {
            // Messages is cleared before the service is asked, so a failing call leaves the list
            // empty.
            Messages.Clear();
            m_library = m_service.GetSharedLibrary(m_pluginGuid);
            foreach (var msg in m_library.Library.GetMessages())
            {
                Messages.Add(new DMSLibraryMsgVM(msg));
            }

            // Each tag is wrapped in a view model for the tag editor.
            m_availableTags = m_service.GetTagsForPlugin(m_pluginGuid).Select(t => new TagViewModel(t)).ToList();
            SelectedMessage = null;
            IsDirty = false;
            // An empty name tells bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        protected override void Save()
        {
            // The whole library, with its marks, goes to the service in one call.
            m_service.UpdateSharedLibrary(m_pluginGuid, m_library);
            // The plug-in has taken the marks; reading the library again starts from its state.
            Refresh();
        }

        public ICommand AddMessageCommand => m_addMessageCommand ?? (m_addMessageCommand = new RelayCommand(ExecuteAddMessageCommand));

        public void ExecuteAddMessageCommand()
        {
            // A new message gets a fresh id, an empty name and an empty DMSMessage before the
            // editor opens.
            var msg = EditMessage(Resources.STE_TITLE_NEW_MESSAGE, new DMSLibraryMsg(Guid.NewGuid(), string.Empty) { Msg = new DMSMessage() });
            if (msg == null)
                return;

            m_library.AddOrUpdateMsg(msg);
            var vm = new DMSLibraryMsgVM(msg);
            Messages.Add(vm);
            // The new item is selected so that Edit, Delete and Tags act on it at once.
            SelectedMessage = vm;
            IsDirty = true;
        }

        public ICommand EditMessageCommand => m_editMessageCommand ?? (m_editMessageCommand = new RelayCommand(ExecuteEditMessageCommand, () => SelectedMessage != null));

        public void ExecuteEditMessageCommand()
        {
            var vm = SelectedMessage;
            // Guards a direct call. The command's CanExecute already needs a selection.
            if (vm == null)
                return;

            var msg = EditMessage(Resources.STE_TITLE_EDIT_MESSAGE, vm.LibraryMsg);
            if (msg == null)
                return;

            m_library.AddOrUpdateMsg(msg);
            // The same view model gets the edited message, so it keeps its place in Messages and
            // stays selected.
            vm.LibraryMsg = msg;
            IsDirty = true;
        }

        public ICommand DeleteMessageCommand => m_deleteMessageCommand ?? (m_deleteMessageCommand = new RelayCommand(ExecuteDeleteMessageCommand, () => SelectedMessage != null));

        public void ExecuteDeleteMessageCommand()
        {
            // Removed from the library model first, while SelectedMessage still points at it.
            // Clearing the selection first would pass null here.
            m_library.RemoveMsg(SelectedMessage.LibraryMsg);
            Messages.Remove(SelectedMessage);
            SelectedMessage = null;
            IsDirty = true;
        }

        public ICommand EditTagsCommand => m_editTagsCommand ?? (m_editTagsCommand = new RelayCommand(ExecuteEditTagsCommand, () => SelectedMessage != null));

        public void ExecuteEditTagsCommand()
        {
            // When the tag editor returns false, nothing is marked.
            if (!MessageTagEditor.EditTags(SelectedMessage, m_availableTags))
                return;

            // After a confirmed edit, the library model is told about the selected message so that
            // its tags are sent on Save.
            m_library.EditTags(SelectedMessage.LibraryMsg);
            IsDirty = true;
        }

        /// <summary>
        /// Opens the message editor on the plug-in's default geometry and common fonts; null when
        /// the user cancels.
        /// </summary>
        private DMSLibraryMsg EditMessage(string title, DMSLibraryMsg msg)
        {
            // Asked on every open, so a default font set since the last edit is used.
            var defaultFont = m_service.GetDefaultFont(m_pluginGuid);
            if (defaultFont == null)
            {
                EmoMessageBox.Show(Resources.STE_TITLE_ERROR, Resources.STE_ERROR_NO_DEFAULT_FONT, Resources.STE_BUTTON_OK);
                return null;
            }

            // The editor works on a DMSInfo with an empty id and the page title as its name. Its
            // configuration carries only the plug-in's guid, and the default font is its font.
            var dms = new DMSInfo(Guid.Empty, Resources.STE_TITLE_SHARED_LIBRARY_MESSAGES)
            {
                Config = new DMSConfiguration { PluginGuid = m_pluginGuid },
                Font = defaultFont
            };
            // The font provider is disposed once the editor call returns, so it lives for one edit
            // only.
            using (var fontProvider = new SharedFontProvider(m_pluginGuid, defaultFont, m_service))
            {
                return MessageEditor.EditLibraryMessage(Workspace, title, dms, msg, true, fontProvider, m_service.GetCommonFontList(m_pluginGuid));
            }
        }
    }
}
