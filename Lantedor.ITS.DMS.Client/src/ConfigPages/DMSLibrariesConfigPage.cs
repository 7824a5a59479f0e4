/*
 * Keeps a working list of one sign's library messages, which the user adds, edits, retags and
 * deletes, and sends the whole list to the server on Save. Refresh reloads the messages and the
 * sign's tags from IDMSControlService and clears both the selection and the dirty flag. Each
 * command marks the page dirty only when it changed something. The commands are created on first
 * use and cached. Add and Edit stay disabled while m_dms is null, that is, until Refresh has found
 * the sign.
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
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of a sign's message library: messages are added and edited in the message
    /// editor, their tags in the tag editor, and the whole library is sent to the sign on Save.
    /// </summary>
    public sealed class DMSLibrariesConfigPage : DmsEntityConfigPage
    {
        /// <summary>
        /// Fetched in Initialize, so Refresh and Save depend on Initialize having run first.
        /// </summary>
        private IDMSControlService m_service;
        private DMSInfo m_dms;
        /// <summary>
        /// The tags the sign can use, handed to the tag editor and rebuilt on each Refresh.
        /// </summary>
        private List<TagViewModel> m_availableTags = new List<TagViewModel>();
        private DMSLibraryMsgVM m_selectedMessage;
        private ICommand m_addMessageCommand;
        private ICommand m_editMessageCommand;
        private ICommand m_deleteMessageCommand;
        private ICommand m_editTagsCommand;

        protected override string Name => Resources.STE_TITLE_LIBRARY_MESSAGES;

        public ObservableCollection<DMSLibraryMsgVM> Messages { get; } = new ObservableCollection<DMSLibraryMsgVM>();

        public CollectionViewSource MessageCollectionViewSource { get; private set; }

        public DMSLibraryMsgVM SelectedMessage
        {
            get { return m_selectedMessage; }
            set
            {
                if (Equals(value, m_selectedMessage))
                    return;
                m_selectedMessage = value;
                OnPropertyChanged(nameof(SelectedMessage));
            }
        }

        protected override void Initialize()
        {
            m_service = IoC.GetInstance<IDMSControlService>();
            // Only the view is sorted, by name. Messages itself keeps insertion order. Live
            // sorting is requested so the view's order can follow a message whose name changes.
            MessageCollectionViewSource = new CollectionViewSource { Source = Messages, IsLiveSortingRequested = true };
            MessageCollectionViewSource.SortDescriptions.Add(new SortDescription(nameof(DMSLibraryMsgVM.Name), ListSortDirection.Ascending));
            View = new DMSLibrariesConfigPageView { DataContext = this };
        }

        protected override void Refresh()
        {
            Messages.Clear();
            m_dms = m_service.GetDms(m_dmsGuid);
            // A missing sign or library gives an empty list instead of an exception.
            foreach (var msg in m_dms?.Library?.GetMessages() ?? new List<DMSLibraryMsg>())
            {
                Messages.Add(new DMSLibraryMsgVM(msg));
            }

            m_availableTags = m_service.GetTagsForDms(m_dmsGuid).Select(t => new TagViewModel(t)).ToList();
            // Cleared so that no command acts on a view model from the list just discarded.
            SelectedMessage = null;
            IsDirty = false;
            // Refreshes every binding at once, including MessageCollectionViewSource, whose setter
            // in Initialize raised no notification.
            OnPropertyChanged(string.Empty);
        }

        protected override void Save()
        {
            // The list sent replaces the sign's library, so a deleted message is simply absent
            // from it. GetUserInfo names the sender.
            m_service.UpdateSignLibrary(m_dmsGuid, Messages.Select(m => m.LibraryMsg).ToList(), GetUserInfo());
            IsDirty = false;
        }

        public ICommand AddMessageCommand => m_addMessageCommand ?? (m_addMessageCommand = new RelayCommand(ExecuteAddMessageCommand, () => m_dms != null));

        public void ExecuteAddMessageCommand()
        {
            // A new entry gets a fresh guid, an empty name and an empty DMSMessage. When the
            // editor is cancelled it returns null, and nothing is added.
            var msg = EditMessage(Resources.STE_TITLE_NEW_MESSAGE, new DMSLibraryMsg(Guid.NewGuid(), string.Empty) { Msg = new DMSMessage() });
            if (msg == null)
                return;

            var vm = new DMSLibraryMsgVM(msg);
            Messages.Add(vm);
            // Selecting the new message lets Edit, Delete and Tags act on it straight away.
            SelectedMessage = vm;
            IsDirty = true;
        }

        public ICommand EditMessageCommand => m_editMessageCommand ?? (m_editMessageCommand = new RelayCommand(ExecuteEditMessageCommand, CanEditSelectedMessage));

        /// <summary>
        /// A message copied from the shared library (one with a parent) is not edited here.
        /// </summary>
        private bool CanEditSelectedMessage()
        {
            return m_dms != null && SelectedMessage != null && SelectedMessage.IsEnabled;
        }

        public void ExecuteEditMessageCommand()
        {
            // Checked again because the method is public and can be called without the command's
            // CanExecute.
            if (!CanEditSelectedMessage())
                return;

            var vm = SelectedMessage;
            var msg = EditMessage(Resources.STE_TITLE_EDIT_MESSAGE, vm.LibraryMsg);
            if (msg == null)
                return;

            // The editor's result replaces the message held by the same view model, so the entry
            // stays in Messages.
            vm.LibraryMsg = msg;
            IsDirty = true;
        }

        public ICommand DeleteMessageCommand => m_deleteMessageCommand ?? (m_deleteMessageCommand = new RelayCommand(ExecuteDeleteMessageCommand, () => SelectedMessage != null));

        public void ExecuteDeleteMessageCommand()
        {
            // The command is enabled only while a message is selected. Remove leaves the list
            // unchanged when the item is not in it.
            Messages.Remove(SelectedMessage);
            SelectedMessage = null;
            IsDirty = true;
        }

        public ICommand EditTagsCommand => m_editTagsCommand ?? (m_editTagsCommand = new RelayCommand(ExecuteEditTagsCommand, () => SelectedMessage != null));

        public void ExecuteEditTagsCommand()
        {
            // The tag editor reports whether it changed anything, so cancelling it leaves the page
            // clean.
            if (MessageTagEditor.EditTags(SelectedMessage, m_availableTags))
                IsDirty = true;
        }

        /// <summary>
        /// Opens the message editor with the sign's fonts; null when the user cancels.
        /// </summary>
        private DMSLibraryMsg EditMessage(string title, DMSLibraryMsg msg)
        {
            // The font provider and the font list are both built from this sign through the
            // service.
            return MessageEditor.EditLibraryMessage(Workspace, title, m_dms, msg, true,
                FontHelper.CreateFontProvider(m_dms, m_service), FontHelper.GetAvailableFonts(m_dms, m_service));
        }
    }
}
