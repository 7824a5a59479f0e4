using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageTagEditor.xaml.
    /// </summary>
    public partial class MessageTagEditor
    {
        #region Properties

        /// <summary>
        /// Gets or sets the available tags.
        /// </summary>
        public ObservableCollection<TagViewModel> AvailableTags { get; set; } = new ObservableCollection<TagViewModel>();

        /// <summary>
        /// Gets or sets the set tags.
        /// </summary>
        public ObservableCollection<TagViewModel> SetTags { get; set; } = new ObservableCollection<TagViewModel>();

        /// <summary>
        /// Gets or sets the selected available tags
        /// </summary>
        public ObservableCollection<TagViewModel> SelectedAvailableTags { get; set; } = new ObservableCollection<TagViewModel>();

        /// <summary>
        /// Gets or sets the selected set tags
        /// </summary>
        public ObservableCollection<TagViewModel> SelectedSetTags { get; set; } = new ObservableCollection<TagViewModel>();

        #endregion Properties

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageTagEditor"/> class.
        /// </summary>
        public MessageTagEditor()
        {
            // Tags show in ascending DisplayName order. Live sorting re-sorts an entry when its
            // DisplayName changes, not only when items are added.
            AvailableTagCollection = new CollectionViewSource() { Source = AvailableTags };
            AvailableTagCollection.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            AvailableTagCollection.IsLiveSortingRequested = true;

            SetTagCollection = new CollectionViewSource() { Source = SetTags };
            SetTagCollection.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            SetTagCollection.IsLiveSortingRequested = true;

            // The DataContext is set before InitializeComponent so the XAML bindings resolve
            // against this window as soon as it loads. The property initializers have already
            // created the collections the view sources wrap.
            DataContext = this;
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Edits the tags.
        /// </summary>
        /// <param name="msgVm">The MSG vm.</param>
        /// <param name="availableTags">List of available tags.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise</returns>
        /// <exception cref="ArgumentNullException">
        /// msgVM
        /// or
        /// availableTags
        /// </exception>
        public static bool EditTags(DMSLibraryMsgVM msgVm, List<TagViewModel> availableTags)
        {
            if (msgVm == null)
            {
                throw new ArgumentNullException("msgVm");
            }

            if (availableTags == null)
            {
                throw new ArgumentNullException("availableTags");
            }

            var form = new MessageTagEditor();

            // Tags are matched by Name, not by reference. An available tag whose Name is already
            // on the message is left out, so it never shows in both lists.
            foreach (TagViewModel tagViewModel in availableTags)
            {
                bool found = false;

                foreach (TagViewModel assignedTagViewModel in msgVm.Tags)
                {
                    if (assignedTagViewModel.Name == tagViewModel.Name)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    form.AvailableTags.Add(tagViewModel);
                }
            }
            // The set list holds the message's own tag instances, so confirming without changes
            // puts the same objects back.
            foreach (TagViewModel tagViewModel in msgVm.Tags)
            {
                form.SetTags.Add(tagViewModel);
            }

            // Cancel or closing the window returns false and leaves msgVm.Tags untouched.
            if (form.ShowDialog() != true)
            {
                return false;
            }
            // The message's tags are replaced only after OK, by clearing and re-adding the set
            // list in its collection order rather than the sorted view order.
            msgVm.Tags.Clear();
            foreach (TagViewModel tagViewModel in form.SetTags)
            {
                msgVm.Tags.Add(tagViewModel);
            }

            return true;
        }

        #endregion Methods

        #region Collection View sources

        public CollectionViewSource AvailableTagCollection { get; }
        public CollectionViewSource SetTagCollection { get; }

        #endregion Collection view sources

        #region Commands

        private ICommand m_addCommand;

        public ICommand AddCommand => m_addCommand ??
                                      (m_addCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteAddCommand, CanExecuteAddCommand));

        /// <summary>
        /// Determines whether this instance can execute add command.
        /// </summary>
        /// <returns><c>true</c> if this instance can execute add command; otherwise, <c>false</c>.</returns>
        public bool CanExecuteAddCommand() => SelectedAvailableTags.Any();

        /// <summary>
        /// Executes the add command.
        /// </summary>
        public void ExecuteAddCommand()
        {
            // The tags are added to the set list first, while the selection still holds them.
            foreach (TagViewModel tag in SelectedAvailableTags)
            {
                SetTags.Add(tag);
            }
            // The loop runs over a copy, so it never enumerates a collection that changes while
            // tags are removed.
            foreach (TagViewModel tag in SelectedAvailableTags.ToList())
            {
                AvailableTags.Remove(tag);
            }
            // An empty selection makes CanExecuteAddCommand false until the user selects again.
            SelectedAvailableTags.Clear();
        }


        private ICommand m_removeCommand;

        public ICommand RemoveCommand => m_removeCommand ??
                                      (m_removeCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteRemoveCommand, CanExecuteRemoveCommand));

        /// <summary>
        /// Determines whether this instance can execute remove command.
        /// </summary>
        /// <returns><c>true</c> if this instance can execute remove command; otherwise, <c>false</c>.</returns>
        public bool CanExecuteRemoveCommand() => SelectedSetTags.Any();

        /// <summary>
        /// Executes the remove command.
        /// </summary>
        public void ExecuteRemoveCommand()
        {
            // This mirrors ExecuteAddCommand in the opposite direction. The tags are added to the
            // available list before they leave the set list.
            foreach (TagViewModel tag in SelectedSetTags)
            {
                AvailableTags.Add(tag);
            }
            // The loop runs over a copy for the same reason as in ExecuteAddCommand.
            foreach (TagViewModel tag in SelectedSetTags.ToList())
            {
                SetTags.Remove(tag);
            }
            // An empty selection disables the remove command until the user selects again.
            SelectedSetTags.Clear();
        }
        #endregion Commands

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true, which lets
            // EditTags apply the change.
            DialogResult = true;
        }
    }
}
