/*
 * Lets the user pick one tag and any number of signs, then activates or deactivates that tag on
 * the chosen signs through the DMS control service. The constructor fetches signs and tags from
 * the service and wraps each in a view model held in an observable collection, which a
 * CollectionViewSource sorts by name before it is bound to its list. Selection state lives on each
 * sign view model's IsSelected flag, which the select-all button or a click on a sign's label
 * changes, and the confirm handler reads those flags back from the sign list. The window closes
 * only after a service call was made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Client.Components
{
    /// <summary>
    /// Interaction logic for BroadcastMessageWizard.xaml
    /// </summary>
    public partial class BroadcastMessageWizard : System.Windows.Window
    {
        /// <summary>
        /// Resolved once from the IoC container in the constructor and used both to load the signs
        /// and tags and to send the activation request.
        /// </summary>
        private readonly IDMSControlService m_service;

        public CollectionViewSource TagCollectionViewSource { get; private set; }
        public CollectionViewSource SignsCollectionViewSource { get; private set; }

        public ObservableCollection<TagViewModel> Tags { get; } = new ObservableCollection<TagViewModel>();
        public ObservableCollection<DMSViewModel> Signs { get; } = new ObservableCollection<DMSViewModel>();

        private readonly string m_selectString = Properties.Resources.STE_LABEL_SELECT_ALL;
        private readonly string m_deselectString = Properties.Resources.STE_LABEL_DESELECT_ALL;

        public BroadcastMessageWizard()
        {
            // Must run before the setup calls below, since they assign to the named controls
            // TagsList, SignsList and SelectButton that it creates.
            InitializeComponent();

            m_service = IoC.GetInstance<IDMSControlService>();
            
            SetupSigns(m_service.GetAllSigns());
            SetupTags(m_service.GetTags());
            // Runs last so the button starts with the select-all label, which MultipleSelect
            // compares against to decide its next action.
            SetupMultipleSelectButton();
        }

        private void SetupMultipleSelectButton()
        {
            SelectButton.Content = m_selectString;
        }
        
        private void SetupTags(List<DMSTag> tagSet)
        {
            Tags.Clear();
            TagCollectionViewSource = new CollectionViewSource { Source = Tags };
            TagCollectionViewSource.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            TagCollectionViewSource.IsLiveSortingRequested = true;
            foreach (var tag in tagSet)
            {
                Tags.Add(new TagViewModel(tag));
            }
            
            TagsList.ItemsSource = TagCollectionViewSource.View;
        }

        private void SetupSigns(IEnumerable<DMSInfo> signs)
        {
            Signs.Clear();
            SignsCollectionViewSource = new CollectionViewSource { Source = Signs };
            SignsCollectionViewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            SignsCollectionViewSource.IsLiveSortingRequested = true;
            foreach (var sign in signs)
            {
                var vm = new DMSViewModel(sign);
                Signs.Add(vm);
            }

            SignsList.ItemsSource = SignsCollectionViewSource.View;
        }

        private void MultipleSelect(object sender, RoutedEventArgs e)
        {
            // The button's label doubles as its state: while it shows the select-all text, a click
            // selects every sign, otherwise it clears them all; the label then flips, so two
            // clicks select and then deselect.
            var selectAll = SelectButton.Content.Equals(m_selectString);
            foreach (var item in SignsList.Items)
            {
                ((DMSViewModel)item).IsSelected = selectAll;
            }

            SelectButton.Content = selectAll ? m_deselectString : m_selectString;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedSignList = new ObservableCollection<DMSViewModel>();

            foreach (DMSViewModel signVm in SignsList.Items)
            {
                if (signVm.IsSelected)
                {
                    selectedSignList.Add(signVm);
                }
            }

            // Both a selected tag and at least one selected sign are required; if either is
            // missing the handler returns and the window stays open.
            var selectedTag = TagsList.SelectedItem as TagViewModel;

            if (selectedTag == null)
            {
                return;
            }

            var selectedGuids = new List<Guid>();
            foreach (var vm in selectedSignList)
            {
                if (vm != null)
                {
                    selectedGuids.Add(vm.DMSInfo.Id);
                }
            }

            if (selectedGuids.Count == 0)
            {
                return;
            }

            // Only an explicit checked state activates; unchecked and indeterminate both lead to
            // deactivation.
            if (IsActivation.IsChecked == true)
            {
                m_service.ActivateTag(selectedTag.DmsTag.Name, selectedGuids);
            }
            else
            {
                m_service.DeactivateTag(selectedTag.DmsTag.Name, selectedGuids);
            }
            
            Close();
        }

        private static void DmsNameClicked(object sender, MouseButtonEventArgs e)
        {
            // Clicking a sign's name label toggles its selection; clicks on anything not bound to
            // a DMSViewModel are ignored.
            if (!((sender as Label)?.DataContext is DMSViewModel dmsVm))
            {
                return;
            }

            dmsVm.IsSelected = !dmsVm.IsSelected;
        }

        /// <summary>
        /// Wraps one sign for the list, exposing its name for sorting and a selection flag that the
        /// window reads when sending.
        /// </summary>
        public class DMSViewModel : INotifyPropertyChanged
        {
            private bool m_isSelected;

            public DMSInfo DMSInfo { get; }

            public string Name { get; }

            public bool IsSelected
            {
                get => m_isSelected;
                set
                {
                    m_isSelected = value;
                    OnPropertyChanged("");
                }
            }

            public DMSViewModel(DMSInfo info)
            {
                if (info == null)
                {
                    throw new ArgumentNullException(nameof(info));
                }

                DMSInfo = info;
                Name = info.Name;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
