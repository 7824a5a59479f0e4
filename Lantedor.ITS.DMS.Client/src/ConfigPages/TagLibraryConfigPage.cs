using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using Lantedor.ITS.DMS.Client.Properties;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page associated with tag libraries that holds <see cref="DMSTag"/> implementations that can be used in messages.
    /// </summary>
    public sealed class TagLibraryConfigPage : ConfigPage
    {
        private readonly Logger m_logger = Logger.CreateInstanceLogger(typeof (TagLibraryConfigPage));

        /// <summary>
        /// Assigned for any entity, even when the page is hidden because the role does not match.
        /// </summary>
        private Guid m_pluginGuid;
        private IDMSControlService m_service;
        private ICommand m_addTagCommand;
        private ICommand m_removeTagCommand;
        private ICommand m_editTagCommand;
        private TagViewModel m_selectedTag;

        /// <summary>Gets property relevant to the <see cref="ConfigPage" />. For example on a page associated with a entity, <see cref="ConfigPage.Name" /> will return "Properties".</summary>
        protected override string Name
        {
            get { return Resources.STE_TITLE_TAGS; }
        }

        /// <summary>
        /// Type of entity associated to the page. For example, you should return <see cref="EntityType.User" /> for an entity config page related to user.
        /// </summary>
        protected override EntityType EntityType
        {
            get { return EntityType.Role; }
        }

        /// <summary>Image relevant to the <see cref="ConfigPage" />.</summary>
        /// <remarks>This handles different type of entity. </remarks>
        protected override ImageSource Image
        {
            get { return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/Tag.png")); }
        }

        /// <summary>
        /// Gets or sets the entity associated to this embedded SDK page.
        /// </summary>
        /// <value>The entity.</value>
        /// <remarks>Note that when you set this property, your plugin should activate or disable itself if required.
        /// To use the embedded control, set the <see cref="Page.View"/> property (preferably in your <see cref="Initialize"/> override)</remarks>
        protected override Guid Entity
        {
            set
            {
                var role = Workspace.Sdk.GetEntity(value) as Role;
                // Visible only for a plugin role whose subtype matches this plugin.
                IsVisible = role != null && role.Type == RoleType.Plugin && role.SubType == Common.Constants.PluginIdentifier;
                m_pluginGuid = value;
            }
        }

        /// <summary>
        /// Gets or sets the collection view source for the tags.
        /// </summary>
        public CollectionViewSource TagCollectionViewSource { get; set; }

        /// <summary>
        /// The last selected item in the list.
        /// </summary>
        public TagViewModel SelectedTag
        {
            get { return m_selectedTag; }
            set
            {
                if (Equals(value, m_selectedTag))
                {
                    return;
                }

                m_selectedTag = value;
                OnPropertyChanged("SelectedTag");
            }
        }

        /// <summary>
        /// Initializes the specific control.
        /// </summary>
        /// <remarks>This method is only called once by the framework, and should be used to initialized specific
        /// control that do not change with entity</remarks>
        protected override void Initialize()
        {
            View = new TagLibraryConfigPageView { DataContext = this };

            // Resolved once here; Refresh and Save rely on Initialize having run first.
            m_service = IoC.GetInstance<IDMSControlService>();

            TagCollectionViewSource = new CollectionViewSource()
            {
                Source = Tags,
            };

            // Sorts the view by DisplayName. Tags itself keeps insertion order, which is the order
            // Save sends.
            TagCollectionViewSource.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            // Live sorting re-sorts the view when DisplayName changes after an edit, without
            // rebuilding it.
            TagCollectionViewSource.IsLiveSortingRequested = true;
        }

        public ObservableCollection<TagViewModel> Tags { get; } = new ObservableCollection<TagViewModel>();

        /// <summary>
        /// Adds a tag to the list.
        /// </summary>
        public ICommand AddTagCommand
        {
            get { return m_addTagCommand ?? (m_addTagCommand = new RelayCommand(ExecuteAddTagCommand)); }
        }

        /// <summary>
        /// Pops up the add tag dialog.
        /// </summary>
        public void ExecuteAddTagCommand()
        {
            TagViewModel newTag = new TagViewModel();

            // The current names are passed so the dialog can check the new name against existing
            // ones; the tag is added only when the dialog returns true.
            var tag = TagEditorDialog.EditTag(newTag, EditorMode.Add, Tags.Select(t => t.Name).ToList());
            if (tag)
            {
                m_logger.TraceDebug("Tag was confirmed and will be added to the tag list.");
                Tags.Add(newTag);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Removes the selected tag from the list.
        /// </summary>
        public ICommand RemoveTagCommand
        {
            get { return m_removeTagCommand ?? (m_removeTagCommand = new RelayCommand(ExecuteRemoveTagCommand, CanExecuteRemoveTagCommand)); }
        }

        /// <summary>
        /// Used to enable/disable the remove tag command.
        /// </summary>
        /// <returns>true if enabled, false otherwise.</returns>
        public bool CanExecuteRemoveTagCommand()
        {
            return SelectedTag != null;
        }

        /// <summary>
        /// Removes the selected tag from the list.
        /// </summary>
        public void ExecuteRemoveTagCommand()
        {
            // Removes by index of the selected instance; the command is enabled only while
            // SelectedTag is not null.
            var removeTagIndex = Tags.IndexOf(SelectedTag);

            Tags.RemoveAt(removeTagIndex);
            // Clearing the selection disables remove and edit until another tag is chosen.
            SelectedTag = null;
            IsDirty = true;
        }

        /// <summary>
        /// Edit a tag from the list.
        /// </summary>
        public ICommand EditTagCommand
        {
            get { return m_editTagCommand ?? (m_editTagCommand = new RelayCommand(ExecuteEditTagCommand, CanExecuteEditTagCommand)); }
        }

        /// <summary>
        /// Used to enable/disable the edit tag command.
        /// </summary>
        /// <returns>true if enabled, false otherwise.</returns>
        public bool CanExecuteEditTagCommand()
        {
            return SelectedTag != null;
        }

        /// <summary>
        /// Pops up the edit tag dialog.
        /// </summary>
        public void ExecuteEditTagCommand()
        {
            // The dialog edits SelectedTag in place, so the page is only marked dirty when the
            // dialog confirms.
            var editTag = TagEditorDialog.EditTag(SelectedTag, EditorMode.Edit, Tags.Select(t => t.Name).ToList());
            if (editTag)
            {
                m_logger.TraceDebug("Tag edition was confirmed and changes were applied.");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Refreshes the tag library.
        /// </summary>
        protected override void Refresh()
        {
            // Replaces the list wholesale and discards unsaved additions, edits and removals.
            var tags = m_service.GetTagsForPlugin(m_pluginGuid);

            Tags.Clear();
            foreach (var tag in tags)
            {
                Tags.Add(new TagViewModel(tag));
            }

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Saves the tag library.
        /// </summary>
        protected override void Save()
        {
            // Sends the full tag list in its current collection order, not the sorted display
            // order.
            m_service.UpdateTags(m_pluginGuid, Tags.Select(t => t.DmsTag).ToList());
        }
    }
}
