/*
 * Lets a user pick a schedule and a library message for a sign's scheduled-message entry, then
 * copies the choice back into a DMSScheduleListItem. AddScheduledMsg and EditScheduledMsg prepare
 * the item and the message list. Both then go through DoShowDialog, which builds the window, shows
 * it modally and writes the result only when OK was pressed and something changed. Inside the
 * window the message list comes from Msgs, and the schedule is chosen through the workspace entity
 * browser. CanSubmit requires both a schedule id and a message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace;
using Lantedor.Sdk.Workspace.Services;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for AddEditScheduledMsgDialog.xaml
    /// </summary>
    public partial class AddEditScheduledMsgDialog : INotifyPropertyChanged
    {
        private readonly Workspace m_workspace;
        /// <summary>
        /// Backing field for SelectedLibraryMsg; null until the user picks a message or an edit
        /// preselects one.
        /// </summary>
        private DMSLibraryMsg m_selectedMsg;

        public DMSLibraryMsg SelectedLibraryMsg
        {
            get => m_selectedMsg;
            set
            {
                if (Equals(value, m_selectedMsg)) return;
                m_selectedMsg = value;
                // An empty property name tells WPF bindings that every property changed, so
                // CanSubmit is re-read along with the selection.
                OnPropertyChanged(string.Empty);
            }
        }

        public Guid ScheduledId { get; set; }

        public string ScheduleName { get; set; }

        public List<DMSLibraryMsg> Msgs { get; }

        public bool CanSubmit
        {
            // Both halves are needed: a message without a schedule (Guid.Empty) or a schedule
            // without a message keeps this false.
            get { return ScheduledId != Guid.Empty && SelectedLibraryMsg != null; }
        }

        public static bool AddScheduledMsg(Workspace workspace, out DmsSchedulesConfigPage.DMSScheduleListItem scheduledMsgItem, List<DMSLibraryMsg> availableLibraryMsgsList)
        {
            // A fresh item is created before the dialog runs, so the out value is set even when
            // the dialog is cancelled and false is returned.
            scheduledMsgItem = new DmsSchedulesConfigPage.DMSScheduleListItem();
            return DoShowDialog(workspace, scheduledMsgItem, availableLibraryMsgsList);
        }

        public static bool EditScheduledMsg(Workspace workspace, DmsSchedulesConfigPage.DMSScheduleListItem scheduledMsgItem, IEnumerable<DMSLibraryMsg> availableLibraryMsgsList, Guid dmsGuid)
        {
            var allMsgs = new List<DMSLibraryMsg>();
            // Copied into a new list so appending the current message does not modify the caller's
            // collection.
            allMsgs.AddRange(availableLibraryMsgsList);

            var service = IoC.GetInstance<IDMSControlService>();
            // Returns false without showing anything when the control service cannot be resolved
            // or there is no item to edit.
            if (service == null || scheduledMsgItem == null)
                return false;

            var dms = service.GetDms(dmsGuid);
            // The assigned message is looked up in the sign's library; if the sign or message is
            // not found this is null and the dialog opens with no selection.
            var currentSelectedMsg = dms?.Library.GetMessage(scheduledMsgItem.Msg.LibraryMsgID);
            if (currentSelectedMsg != null)
            {
                // Appended so the assigned message is among the choices the dialog can show as
                // selected.
                allMsgs.Add(currentSelectedMsg);
            }
            return DoShowDialog(workspace, scheduledMsgItem, allMsgs, currentSelectedMsg);
        }

        private static bool DoShowDialog(Workspace workspace, DmsSchedulesConfigPage.DMSScheduleListItem scheduledMsgItem, List<DMSLibraryMsg> msgs, DMSLibraryMsg selectedMsg = null)
        {
            var f = new AddEditScheduledMsgDialog(workspace, msgs)
            {
                ScheduleName = scheduledMsgItem.ScheduleName,
                ScheduledId = scheduledMsgItem.Msg.ScheduleID,
                SelectedLibraryMsg = selectedMsg,
                Owner = workspace.ActiveMonitor.Window
            };

            if (f.ShowDialog() != true)
                return false;

            // Only the library message id and schedule id count as a change; if the user confirms
            // the same pair, false is returned and the item keeps its values.
            if (scheduledMsgItem.Msg.LibraryMsgID == f.SelectedLibraryMsg.Id &&
                scheduledMsgItem.Msg.ScheduleID == f.ScheduledId)
            {
                return false;
            }
            // Display names are copied together with the ids so the list item's text matches the
            // new selection.
            scheduledMsgItem.LibraryMsgName = f.SelectedLibraryMsg.Name;
            scheduledMsgItem.ScheduleName = f.ScheduleName;
            scheduledMsgItem.Msg.LibraryMsgID = f.SelectedLibraryMsg.Id;
            scheduledMsgItem.Msg.ScheduleID = f.ScheduledId;
            return true;
        }

        public AddEditScheduledMsgDialog(Workspace workspace, List<DMSLibraryMsg> msgs)
        {
            m_workspace = workspace;
            Msgs = msgs;
            // The dialog binds to its own properties.
            DataContext = this;
            InitializeComponent();
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void SetScheduleButtonOnClick(object sender, RoutedEventArgs e)
        {
            var dialogService = m_workspace.Services.Get<IDialogService>();
            if (dialogService == null)
                return;

            // Limits the browser to schedule entities; with single selection only the first
            // returned id is used.
            var entityTypes = new EntityTypeCollection { { EntityType.Schedule, new byte[] { } } };
            var selectedEntities = dialogService.ShowEntityBrowserDialog(entityTypes, null, true, System.Windows.Controls.SelectionMode.Single);

            if (selectedEntities.Count < 1)
                return;

            var entityId = selectedEntities[0];
            var entity = m_workspace.Sdk.GetEntity(entityId) as Schedule;

            // A selection that does not resolve to a Schedule leaves the current schedule
            // unchanged.
            if (entity == null)
                return;

            ScheduleName = entity.Name;
            ScheduledId = entity.Guid;
            // ScheduleName and ScheduledId are auto-properties that raise no notification, so a
            // full refresh is raised here to update the shown name and CanSubmit.
            OnPropertyChanged(string.Empty);
        }
    }
}
