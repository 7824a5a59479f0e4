 /*
  * A two-page modal wizard that copies a DMS configuration: the first page picks one source sign,
  * the second picks destinations among the other signs of the same model. The constructor groups
  * the given signs by model, so the destination list is a lookup rather than a search. The Next
  * and Back handlers switch pages through MoveToDestinationsPage and MoveToSourcesPage, and each
  * state change raises a full-refresh notification. CreateDialog shows the window and throws
  * WarningException unless it ends with OK. Callers then read the closed dialog through
  * GetSourceDms and GetDestinationList.
  */
 using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.Extensions;

namespace Lantedor.ITS.DMS.Client.Components.Dialogs
{
    public partial class CopyDmsConfigDialog : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Reused across visits to the destination page: it is cleared and refilled each time, then
        /// wrapped in a new sorted view.
        /// </summary>
        private readonly ObservableCollection<DMSInfo> _destinationsList = new ObservableCollection<DMSInfo>();
        private readonly ObservableCollection<DMSInfo> _dmsList = new ObservableCollection<DMSInfo>();
        /// <summary>
        /// Signs grouped by model. Each list includes every sign of that model, the future source
        /// among them, and the source is removed only when destinations are shown.
        /// </summary>
        private readonly Dictionary<DmsModel, List<DMSInfo>> _sortedDictionary = new Dictionary<DmsModel, List<DMSInfo>>();
        /// <summary>
        /// Starts on Sources, because that is the first and therefore default enum value.
        /// </summary>
        private CurrentPage _currentPage;
        private Visibility _backButtonVisibility = Visibility.Hidden;
        private string _copyInstructions = Properties.Resources.STE_LABEL_COPY_DMS_SOURCE_DIRECTIONS;
        private bool _nextButtonEnabled;
        private string _nextButtonText = Properties.Resources.STE_BUTTON_NEXT;
        private DMSInfo _selectedSource;
        private bool _showDestinationsList;
        private bool _showSourceList = true;
        #endregion

        #region Properties

        public Visibility BackButtonVisibility
        {
            get { return _backButtonVisibility; }
            set
            {
                if (Equals(_backButtonVisibility, value))
                {
                    return;
                }

                _backButtonVisibility = value;
                // An empty property name tells WPF that all properties changed, so every binding
                // on the window is re-read.
                OnPropertyChanged(string.Empty);
            }
        }

        public string CopyInstructions
        {
            get { return _copyInstructions; }
            private set
            {
                if (Equals(_copyInstructions, value))
                {
                    return;
                }

                _copyInstructions = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public CollectionViewSource DestinationsList { get; set; }

        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set
            {
                if (_nextButtonEnabled == value)
                {
                    return;
                }

                _nextButtonEnabled = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public string NextButtonText
        {
            get { return _nextButtonText; }
            set
            {
                if (Equals(_nextButtonText, value))
                {
                    return;
                }

                _nextButtonText = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public DMSInfo SelectedSource
        {
            get { return _selectedSource; }
            set
            {
                if (Equals(_selectedSource, value))
                {
                    return;
                }

                _selectedSource = value;
                // Re-evaluates Next for the current page before raising the refresh, so the new
                // enabled state goes out in the same notification.
                SetNextButtonEnabled();
                OnPropertyChanged(string.Empty);
            }
        }
        public bool ShowDestinationsList
        {
            get { return _showDestinationsList; }
            set
            {
                if (_showDestinationsList == value)
                {
                    return;
                }

                _showDestinationsList = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool ShowSourceList
        {
            get { return _showSourceList; }
            set
            {
                if (_showSourceList == value)
                {
                    return;
                }

                _showSourceList = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public CollectionViewSource SourceList { get; set; }
        #endregion

        /// <summary>
        /// Preselects the sign whose Id matches initialSourceDms and enables Next at once. It
        /// writes the fields directly, because nothing is bound yet. If no Id matches, Next stays
        /// disabled until the user picks a source.
        /// </summary>
        public CopyDmsConfigDialog(Guid initialSourceDms, List<DMSInfo> listOfSigns)
        {
            foreach (var dms in listOfSigns)
            {
                _dmsList.Add(dms);
                if (initialSourceDms == dms.Id)
                {
                    _selectedSource = dms;
                    _nextButtonEnabled = true;
                }

                if (_sortedDictionary.TryGetValue(dms.Config.Model, out var dmsList))
                {
                    dmsList.Add(dms);
                }
                else
                {
                    dmsList = new List<DMSInfo> { dms };
                    _sortedDictionary.Add(dms.Config.Model, dmsList);
                }
            }
            // The source view sorts by Name ascending. The XAML loads after DataContext is set, so
            // it binds to this view.
            SourceList = new CollectionViewSource { Source = _dmsList, SortDescriptions = { new SortDescription("Name", ListSortDirection.Ascending) } };

            DataContext = this;
            InitializeComponent();
        }

        #region Event handlers
        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            switch (_currentPage)
            {
                case CurrentPage.Sources:
                    // Back is hidden on the first page, so a press there is treated as an
                    // unsupported state.
                    throw new NotSupportedException("Back button pressed on first page of Copy DMS config dialog");

                case CurrentPage.Destinations:
                    MoveToSourcesPage();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Destination selection changes are the only trigger that updates Next on the second page.
        /// </summary>
        private void OnDestinationsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetNextButtonEnabled();
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            switch (_currentPage)
            {
                case CurrentPage.Sources:
                    MoveToDestinationsPage();
                    break;

                case CurrentPage.Destinations:
                    Submit();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    
        #endregion
        #region Public functions
        /// <summary>
        /// A cancelled or closed dialog surfaces as a WarningException rather than a null return,
        /// so callers only ever receive a dialog that ended with OK.
        /// </summary>
        internal static CopyDmsConfigDialog CreateDialog(Guid initialSourceDms, List<DMSInfo> listOfSigns)
        {
            var dialog = new CopyDmsConfigDialog(initialSourceDms, listOfSigns);
            
            if (dialog.ShowDialog() != true)
            {
                throw new WarningException("Copy DMS config dialog was closed or cancelled.");
            }

            return dialog;
        }

        internal static List<Guid> GetDestinationList(CopyDmsConfigDialog dialog)
        {
            // Reads the ListView's current selection, so it must run after the dialog closes with
            // OK and before the list is cleared.
            return dialog.DestinationsListView.SelectedItems.Cast<DMSInfo>().Select(item => item.Id).ToList();
        }

        internal static DMSInfo GetSourceDms(CopyDmsConfigDialog dialog)
        {
            return dialog.SelectedSource;
        }
        #endregion
        
        #region Private methods

        private void MoveToDestinationsPage()
        {
            if (_currentPage != CurrentPage.Sources)
            {
                return;
            }

            // With no other sign of the same model there is nothing to copy to, so the wizard
            // stays on the source page and puts a warning above the instructions. For example,
            // three signs of model A and one of model B: choosing the B sign hits this branch,
            // while choosing an A sign offers the other two A signs.
            if (!_sortedDictionary.TryGetValue(SelectedSource.Config.Model, out var dmsList) || dmsList.Count <= 1)
            {
                CopyInstructions = $"{Properties.Resources.STE_LABEL_COPY_DMS_SOURCE_DIRECTIONS_WARNING}\n{Properties.Resources.STE_LABEL_COPY_DMS_SOURCE_DIRECTIONS}";
                return;
            }

            // The page is switched first, so SetNextButtonEnabled applies the destination rule of
            // having at least one selected destination.
            _currentPage = CurrentPage.Destinations;
            SetNextButtonEnabled();

            _destinationsList.Clear();
            _destinationsList.AddRange(dmsList);
            _destinationsList.Remove(SelectedSource);
            // The new view is not announced by its own setter. The following setters change from
            // their source-page values, and their full refresh makes the bindings pick it up.
            DestinationsList = new CollectionViewSource { Source = _destinationsList, SortDescriptions = { new SortDescription("Name", ListSortDirection.Ascending) } };

            CopyInstructions = Properties.Resources.STE_LABEL_COPY_DMS_DESTINATION_DIRECTIONS;
            BackButtonVisibility = Visibility.Visible;
            ShowSourceList = false;
            ShowDestinationsList = true;
            NextButtonText = Properties.Resources.STE_BUTTON_SUBMIT;
        }

        private void MoveToSourcesPage()
        {
            if (_currentPage != CurrentPage.Destinations)
            {
                return;
            }

            _currentPage = CurrentPage.Sources;
            // Next reflects the source still selected, not the cleared targets.
            SetNextButtonEnabled();

            _destinationsList.Clear();
            // Refreshes the existing view so the hidden list no longer shows the cleared entries.
            DestinationsList.View.Refresh();

            CopyInstructions = Properties.Resources.STE_LABEL_COPY_DMS_SOURCE_DIRECTIONS;
            BackButtonVisibility = Visibility.Hidden;
            ShowSourceList = true;
            ShowDestinationsList = false;
            NextButtonText = Properties.Resources.STE_BUTTON_NEXT;
        }

        /// <summary>
        /// Throws for any page value other than the two enum members.
        /// </summary>
        private void SetNextButtonEnabled()
        {
            switch (_currentPage)
            {
                case CurrentPage.Sources:
                    NextButtonEnabled = (SelectedSource != null);
                    break;

                case CurrentPage.Destinations:
                    NextButtonEnabled = DestinationsListView.SelectedItems.Count > 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Submit()
        {
            DialogResult = true;
        }
        #endregion

        public enum CurrentPage
        {
            Sources,
            Destinations,
        }
    }
}
