using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.CommandWpf;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Entities;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of a sign that links its library messages to the platform's schedules; the
    /// server shows a linked message while its schedule covers the time. The links are kept in
    /// the sign's configuration XML.
    /// </summary>
    public sealed class DmsSchedulesConfigPage : DmsEntityConfigPage
    {
        /// <summary>
        /// One link as the list shows it: the schedule's and the message's names beside the ids.
        /// </summary>
        public class DMSScheduleListItem
        {
            public DMSScheduledMsg Msg { get; set; } = new DMSScheduledMsg();

            public string ScheduleName { get; set; }

            public string LibraryMsgName { get; set; }
        }

        private IDMSControlService m_service;
        private List<DMSLibraryMsg> m_libraryMsgs = new List<DMSLibraryMsg>();
        private DMSScheduleListItem m_selectedItem;
        private ICommand m_addCommand;
        private ICommand m_editCommand;
        private ICommand m_deleteCommand;

        protected override string Name => Resources.STE_LABEL_SCHEDULES;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/small_scheduled_task.png"));

        public ObservableCollection<DMSScheduleListItem> ScheduledMessages { get; } = new ObservableCollection<DMSScheduleListItem>();

        public DMSScheduleListItem SelectedScheduledMessage
        {
            get { return m_selectedItem; }
            set
            {
                if (Equals(value, m_selectedItem))
                    return;
                m_selectedItem = value;
                OnPropertyChanged(nameof(SelectedScheduledMessage));
            }
        }

        protected override void Initialize()
        {
            View = new DmsSchedulesConfigPageView { DataContext = this };
            m_service = IoC.GetInstance<IDMSControlService>();
        }

        protected override void Refresh()
        {
            ScheduledMessages.Clear();
            var config = ReadConfiguration();
            if (config == null)
                return;

            m_libraryMsgs = m_service.GetDms(m_dmsGuid)?.Library?.GetMessages() ?? new List<DMSLibraryMsg>();
            foreach (var scheduledMsg in config.ScheduledMessages)
            {
                ScheduledMessages.Add(new DMSScheduleListItem
                {
                    Msg = scheduledMsg,
                    ScheduleName = (Workspace.Sdk.GetEntity(scheduledMsg.ScheduleID) as Schedule)?.Name,
                    LibraryMsgName = m_libraryMsgs.FirstOrDefault(m => m.Id == scheduledMsg.LibraryMsgID)?.Name
                });
            }

            SelectedScheduledMessage = null;
            IsDirty = false;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The stored XML is read again and only the scheduled messages are replaced, so what the
        /// sign's other pages saved is kept.
        /// </summary>
        protected override void Save()
        {
            SaveConfiguration(config =>
            {
                config.ScheduledMessages.Clear();
                foreach (var item in ScheduledMessages)
                {
                    config.ScheduledMessages.Add(item.Msg);
                }
            });
        }

        /// <summary>
        /// The sign's library messages that no link uses yet.
        /// </summary>
        private List<DMSLibraryMsg> GetAvailableLibraryMsgs()
        {
            return m_libraryMsgs.Where(m => ScheduledMessages.All(s => s.Msg.LibraryMsgID != m.Id)).ToList();
        }

        public ICommand AddCommand => m_addCommand ?? (m_addCommand = new RelayCommand(ExecuteAddCommand));

        public void ExecuteAddCommand()
        {
            if (!AddEditScheduledMsgDialog.AddScheduledMsg(Workspace, out var item, GetAvailableLibraryMsgs()))
                return;

            ScheduledMessages.Add(item);
            IsDirty = true;
        }

        public ICommand EditCommand => m_editCommand ?? (m_editCommand = new RelayCommand(ExecuteEditCommand, () => SelectedScheduledMessage != null));

        public void ExecuteEditCommand()
        {
            var item = SelectedScheduledMessage;
            if (!AddEditScheduledMsgDialog.EditScheduledMsg(Workspace, item, GetAvailableLibraryMsgs(), m_dmsGuid))
                return;

            // The item was changed in place; putting it back makes the list show its new names.
            var index = ScheduledMessages.IndexOf(item);
            ScheduledMessages[index] = item;
            SelectedScheduledMessage = item;
            IsDirty = true;
        }

        public ICommand DeleteCommand => m_deleteCommand ?? (m_deleteCommand = new RelayCommand(ExecuteDeleteCommand, () => SelectedScheduledMessage != null));

        public void ExecuteDeleteCommand()
        {
            ScheduledMessages.Remove(SelectedScheduledMessage);
            SelectedScheduledMessage = null;
            IsDirty = true;
        }
    }
}
