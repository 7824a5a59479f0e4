/*
 * This file holds the view for the library configuration page and the view models it binds to: a
 * pixel cell, a tag wrapper and a library message wrapper. The view forwards a double-click on a
 * message to the edit command of its data context. The tag and message view models write property
 * changes straight into the model objects they wrap. The message view model keeps its own
 * observable list of tag view models and copies that list back into the model only when LibraryMsg
 * is read.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Page = Lantedor.Sdk.Workspace.ConfigurationPage.Base.Page;
using Lantedor.ITS.DMS.Common.Helpers;
using DMSComms;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using System.Collections.ObjectModel;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Interaction logic for SharedLibraryConfigPageView.xaml
    /// </summary>
    public partial class LibraryConfigPageView : UserControl
    {
        public Lantedor.Sdk.Workspace.Workspace WorkSpace { get; set; }

        public LibraryConfigPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as-cast with a null-conditional call means the double-click does nothing when the
        /// DataContext is null or is not a SharedLibraryConfigPage.
        /// </summary>
        void SelectedMessageDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as SharedLibraryConfigPage)?.ExecuteEditMessageCommand();
        }
    }



    #region View Model

    namespace ViewModel
    {
        /// <summary>
        /// This describes one cell's size, fill and tooltip, starting as a black cell with an empty
        /// tooltip. Its auto-property setters do not call OnPropertyChanged.
        /// </summary>
        public class PixelCellViewModel : INotifyPropertyChanged
        {
            public int Width { get; set; }
            public int Height { get; set; }

            public System.Windows.Media.Brush Background { get; set; } = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            public string ToolTip { get; set; } = String.Empty;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// View model for a DMSTag. 
        /// </summary>
        public class TagViewModel : INotifyPropertyChanged
        {
            #region Constructor 

            /// <summary>
            /// The given tag is wrapped, and the DisplayName and Name setters write directly into
            /// it.
            /// </summary>
            public TagViewModel(DMSTag tag)
            {
                m_tag = tag;
            }

            /// <summary>
            /// Default Constructor
            /// </summary>
            public TagViewModel()
            {
                m_tag = new DMSTag();
            }

            #endregion //Constructor


            #region Properties

            public String DisplayName
            {
                get { return m_tag.DisplayName; }
                set
                {
                    // The static Equals compares the strings by value and handles null on either
                    // side, so assigning the current value raises no event.
                    if (Equals(m_tag.DisplayName, value)) return;
                    m_tag.DisplayName = value;
                    OnPropertyChanged();
                }
            }

            public String Name
            {
                get { return m_tag.Name; }
                set
                {
                    if (Equals(m_tag.Name, value)) return;
                    m_tag.Name = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The wrapped model is exposed so that DMSLibraryMsgVM.LibraryMsg can rebuild the
            /// message's tag list from its view models.
            /// </summary>
            public DMSTag DmsTag
            {
                get { return m_tag; }
            }
            #endregion // Properties

            #region Fields

            private readonly DMSTag m_tag;

            #endregion // Fields

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// View model for a DmsLibraryMessage datacontext. 
        /// It will include a list of related TagViewModel objects along with a DMSLibraryMsg data model.
        /// When the LibraryMsg property is read, the entire collection of TagViewModels will be linked to
        /// the model and the model returned with the changes. 
        /// 
        /// The IsEnabled property determines whether this message can be edited. If the ParentMsgGuid
        /// is non empty (not equal to Guid.Empty) then this message is considered a duplicate and should be linked
        /// to the 'Original' message. 
        /// </summary>
        public class DMSLibraryMsgVM : INotifyPropertyChanged
        {
            private DMSLibraryMsg m_model;

            public ObservableCollection<TagViewModel> Tags { get; } = new ObservableCollection<TagViewModel>();

            /// <summary>
            /// One TagViewModel is created for each model tag. TagCollection is a sorted view over
            /// that same Tags collection, so tags added to or removed from Tags appear in the view.
            /// </summary>
            public DMSLibraryMsgVM(DMSLibraryMsg model)
            {
                m_model = model;
                foreach (var tag in m_model.Tags)
                {
                    Tags.Add(new TagViewModel(tag));
                }
                this.TagCollection = new CollectionViewSource()
                {
                    Source = Tags
                };
                // The sort key is the property name as a string, so it must match
                // TagViewModel.DisplayName exactly. Live sorting is requested so the view can
                // re-sort when a tag announces a DisplayName change.
                this.TagCollection.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                this.TagCollection.IsLiveSortingRequested = true;
            }

            public string Name
            {
                get { return m_model.Name; }
                set
                {
                    // Strings are compared by value, so assigning an equal name neither notifies
                    // nor marks the model as touched.
                    if (value == m_model.Name) return;
                    m_model.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }

            public DMSMessage Message
            {
                get { return m_model.Msg; }
                set
                {
                    if (value == m_model.Msg) return;
                    m_model.Msg = value;
                    OnPropertyChanged(nameof(Message));
                }
            }

            public int Rank
            {
                get { return m_model.Rank; }
                set
                {
                    if (value == m_model.Rank) return;
                    m_model.Rank = value;
                    OnPropertyChanged(nameof(Rank));
                }
            }

            public string Category
            {
                get { return m_model.Category; }
                set
                {
                    if (value == m_model.Category) return;
                    m_model.Category = value;
                    OnPropertyChanged(nameof(Category));
                }
            }

            public bool Priority
            {
                get { return m_model.Priority; }
                set
                {
                    if (value == m_model.Priority) return;
                    m_model.Priority = value;
                    OnPropertyChanged(nameof(Priority));
                }
            }

            public DMSLibraryMsg LibraryMsg
            {
                get
                {
                    // Each read replaces the model's Tags with a new list built from the current
                    // view models. For example, after a TagViewModel is added to Tags, reading
                    // LibraryMsg returns a model that contains that tag.
                    m_model.Tags = Tags.Select(t => t.DmsTag).ToList();
                    return m_model;
                }
                set
                {
                    // The model is swapped and Tags is rebuilt in place. Because TagCollection
                    // keeps the same source collection, the sorted view follows the new tags.
                    m_model = value;
                    Tags.Clear();
                    foreach (var tag in m_model.Tags)
                    {
                        Tags.Add(new TagViewModel(tag));
                    }
                    // The all-properties notification also covers IsEnabled, which has no
                    // notification of its own.
                    OnPropertyChanged(String.Empty);
                }
            }

            public CollectionViewSource TagCollection { get; }

            /// <summary>
            /// IsEnabled is recomputed from the current model on each read. A ParentMsgGuid change
            /// reaches bindings only through the LibraryMsg setter's notification.
            /// </summary>
            public bool IsEnabled => m_model.ParentMsgGuid == Guid.Empty;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    #endregion //View Model
}
