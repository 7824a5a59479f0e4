/*
 * Shows and edits the font settings of one DMS custom entity in a WPF configuration page. Setting
 * Entity makes the page visible only for DMS-type entities not owned by the AccessManager role
 * whose service record supports fonts. Refresh loads the default font, skip-upload flag and query
 * timeout from the entity's serialized configuration, rebuilds the default font choices, then
 * starts a background fetch of the sign's fonts whose results are bound on the UI thread. Save
 * writes those three settings back into the configuration XML. The add, remove and sync commands
 * open dialogs and then reload the font list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.Extensions;
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk;
using Lantedor.Sdk.Controls;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Events;
using Lantedor.Sdk.Workspace.Pages;
using GalaSoft.MvvmLight.CommandWpf;
using ITSCommon.Serialization;
using DateTime = System.DateTime;
using DMSComms;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    public sealed class DmsSignFontConfigPage : ConfigPage
    {
        /// <summary>
        /// Set only by the Entity setter when the entity qualifies; Save, Refresh, the font queries
        /// and every dialog use it.
        /// </summary>
        private Guid m_dmsEntityGuid;
        private FontEntry _selectedFontItem;
        private readonly IDMSControlService _service;
        private bool _refreshInProgress;
        private FontChar _selectedChar;
        private bool _isPreviewAndCharTableVisible;
        private ComboBoxItem m_selectedFontItem;
        private bool _signNotOnline;
        /// <summary>
        /// Together with _skipFontUpload and _fontQueryTimeoutSeconds, loaded from the
        /// configuration by Refresh and written back by Save.
        /// </summary>
        private Guid _defaultFontGuid;
        private bool _skipFontUpload;
        private ICommand m_removeFontCommand; //  ICommand implementation for when the user hits the remove font button
        private ICommand m_addFontCommand; //  ICommand implementation for when the user hits the add font button
        private ICommand m_syncFontListCommand; //  ICommand implementation for when the user hits the sync from sign button
        private ICommand m_downloadCommand; //  ICommand implementation for when the user hits the download font button
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DmsSignFontConfigPage));

        protected override EntityType EntityType => EntityType.CustomEntity;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/Font.png"));

        public Guid DmsEntityGuid => m_dmsEntityGuid;

        public CollectionViewSource FontListCollectionViewSource { get; set; }

        public ObservableCollection<FontEntry> FontListCollection { get; private set; }

        public CollectionViewSource CharListCollectionViewSource { get; set; }

        public ObservableCollection<FontChar> CharListCollection { get; private set; }

        public Dictionary<int, Font> LoadedFonts { get; } = new Dictionary<int, Font>();

        public List<FontChar> CharList { get; } = new List<FontChar>();

        public IList<FontEntry> FontList { get; } = new List<FontEntry>();

        public ObservableCollection<DefaultFontListEntry> DefaultFontList { get; } = new ObservableCollection<DefaultFontListEntry>();

        /// <summary>
        /// Guards _refreshInProgress and the rebuild of the font list in the Dispatcher callback;
        /// Monitor locks are reentrant, so the flag setter can lock again on the thread already
        /// holding it.
        /// </summary>
        private readonly object _lock = new object();
        private readonly byte[] m_lock = new byte[0];
        /// <summary>
        /// Seconds; 300 applies until Refresh reads the configured value, and it is multiplied by
        /// 1000 for the font query, so 300 becomes 300000.
        /// </summary>
        private int _fontQueryTimeoutSeconds = 300;

        public DmsSignFontConfigPage()
        {
            // Resolved once from the container and reused for SupportsFont, the known-font lookup
            // and the add dialog.
            _service = IoC.GetInstance<IDMSControlService>();
        }

        protected override void Initialize()
        {
            View = new DmsSignFontConfigPageView { DataContext = this };
            var sdk = Workspace.Sdk;
        }


        protected override string Name => Lantedor.ITS.DMS.Client.Properties.Resources.STE_TITLE_FONTS;

        protected override void Save()
        {
            // When the entity cannot be found, Save logs and returns without writing anything.
            var dmsEntity = Workspace.Sdk.GetEntity(m_dmsEntityGuid) as CustomEntity;

            if (dmsEntity == null)
            {
                m_logger.TraceError("Cannot get custom entity in Save");
                return;
            }

            // Deserializing the stored XML first keeps every other configuration field; only the
            // three font settings below are overwritten.
            var config = SerializationHelper.Deserialize<DMSConfiguration>(dmsEntity.Xml);

            // set the default character font
            config.FontGuid = _defaultFontGuid;

            // set our skip font upload field
            config.SkipFontUpload = _skipFontUpload;

            // set our custom timeout
            config.FontQueryTimeoutSeconds = _fontQueryTimeoutSeconds;

            Workspace.Sdk.QueueUpdateAndWait(delegate
                                            {
                                                dmsEntity.Xml = SerializationHelper.Serialize(config);
                                            });
        }

        protected override void Refresh()
        {
            var dmsEntity = Workspace.Sdk.GetEntity(m_dmsEntityGuid) as CustomEntity;

            if (dmsEntity != null)
            {
                // Null or empty XML yields a new DMSConfiguration, so its default values are
                // loaded instead of deserializing nothing.
                var config = string.IsNullOrEmpty(dmsEntity.Xml) ? new DMSConfiguration() : SerializationHelper.Deserialize<DMSConfiguration>(dmsEntity.Xml);
                // update our default font value
                _defaultFontGuid = config.FontGuid;

                // update our skip font upload field
                _skipFontUpload = config.SkipFontUpload;

                // update our timeout value
                _fontQueryTimeoutSeconds = config.FontQueryTimeoutSeconds;
            }
            else
            {
                // The fields keep their previous values here, but SetupFonts below still runs.
                m_logger.TraceError("Cannot get custom entity in Refresh");
            }

            SetupFonts();

            OnPropertyChanged();
        }

        protected override Guid Entity
        {
            set
            {
                // SupportsFont is last in the condition, so the service is only queried after the
                // type and owner checks pass; on failure m_dmsEntityGuid keeps whatever value it
                // had.
                var cEntity = Workspace.Sdk.GetEntity(value) as CustomEntity;
                // Check if this custom entity is DMS and if it supports fonts
                if (cEntity != null && cEntity.CustomEntityType == Common.Constants.DmsEntityTypeIdentifier && cEntity.OwnerRoleType != RoleType.AccessManager && SupportsFont(cEntity))
                {
                    IsVisible = true;
                    m_dmsEntityGuid = value;
                }
                else
                    IsVisible = false;
            }
        }

        public FontEntry SelectedFontItem
        {
            get { return _selectedFontItem; }
            set
            {
                if (Equals(value, _selectedFontItem))
                    return;

                // Set to true on every change of selection, including a change to null.
                _selectedFontItem = value;

                IsPreviewAndCharTableVisible = true;

                OnPropertyChanged();
            }
        }

        public bool SupportsFont(CustomEntity entity)
        {
            // returns true if the DMS custom entity has a config that supports fonts
            var info = _service.GetDms(entity.Guid);
            // Returns false when the service has no record for the entity's guid.
            return info != null && info.Config.SupportsFont;
        }

        public FontChar SelectedCharacterFont
        {
            get { return _selectedChar; }
            set
            {
                if (Equals(value, _selectedChar))
                    return;

                _selectedChar = value;

                OnPropertyChanged(nameof(SelectedCharacterFont));
            }
        }

        public bool RefreshFontListInProgress
        {
            get
            {
                // The flag is set on the UI thread by RefreshFontList and cleared in the
                // Dispatcher callback, so both accessors take the lock.
                lock (_lock)
                {
                    return _refreshInProgress;
                }
            }

            set
            {
                lock (_lock)
                {
                    if (value == _refreshInProgress)
                        return;
                    _refreshInProgress = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Computed from the locked flag on every read; it has no backing field of its own.
        /// </summary>
        public bool RefreshFontListNotInProgress => !RefreshFontListInProgress;

        public bool CanRefreshFontList => RefreshFontListNotInProgress;

        // Binding value to determine whether to show our font info table
        public bool IsPreviewAndCharTableVisible
        {
            get { return _isPreviewAndCharTableVisible; }
            set
            {
                if (value == _isPreviewAndCharTableVisible)
                    return;

                _isPreviewAndCharTableVisible = value;

                OnPropertyChanged();
            }
        }

        public int FontQueryTimeoutSeconds
        {
            get
            {
                return _fontQueryTimeoutSeconds;
            }

            // The value is stored as given and marks the page dirty so Save persists it; Refresh
            // overwrites the field directly without raising IsDirty.
            set
            {
                if (value == _fontQueryTimeoutSeconds)
                    return;
                _fontQueryTimeoutSeconds = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        public Guid SelectedDefaultFont
        {
            get
            {
                return _defaultFontGuid;
            }

            // Holds a guid taken from DefaultFontList entries and becomes the configuration's
            // FontGuid on Save.
            set
            {
                if (value == _defaultFontGuid)
                    return;

                _defaultFontGuid = value;

                IsDirty = true;

                OnPropertyChanged();
            }
        }

        public bool CanDeleteFont => SelectedFontItem != null;

        public bool SkipFontUploads
        {
            get
            {
                return _skipFontUpload;
            }
            set
            {
                if (value == _skipFontUpload)
                    return;

                _skipFontUpload = value;

                OnPropertyChanged(nameof(SkipFontUploads));

                IsDirty = true;
            }
        }


        public ICommand RemoveFontCommand
        {
            get
            {
                // The command is created on first access and cached; its can-execute is always
                // true, so ExecuteRemoveFontCommand checks for a selected font itself.
                return m_removeFontCommand ?? (m_removeFontCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteRemoveFontCommand, () => true));
            }
        }

        public void ExecuteRemoveFontCommand()
        {
            if (SelectedFontItem == null) return;

            // prompt our delete dialog to handle the rest of this method
            var result = DeleteFontDialog.Show(m_dmsEntityGuid, GetUserInfo(), SelectedFontItem.FontIndex, SelectedFontItem.FontName);

            // The list is reloaded only when the dialog reports success.
            if (result)
            {
                RefreshFontList();
            }
        }

        public ICommand AddFontCommand
        {
            get
            {
                return m_addFontCommand ?? (m_addFontCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteAddFontCommand, () => true));
            }
        }

        /// <summary>
        /// Starts from indexes 1 to 255 and removes the index of each font with a positive height
        /// that is not Deleted. Example: fonts at 1 and 3 plus a deleted font at 2 leave 2 and 4 to
        /// 255, 253 values. A font of height 0 does not reserve its index.
        /// </summary>
        private IEnumerable<int> GetAvailableIndexes()
        {
            // loop through our existing font indexes and remove them from the list of available indexes
            var availableIndex = new HashSet<int>();

            for (var i = 1; i <= 255; i++)
            {
                availableIndex.Add(i);
            }

            FontListCollection.Where(x => x.FontHeight > 0 && x.FontStatus != FontStatus.Deleted).ForEach(x => availableIndex.Remove(x.FontIndex));

            return availableIndex.ToList();
        }

        private void ShowError(string title, string message)
        {
            EmoMessageBox.Show(title, message, Lantedor.ITS.DMS.Client.Properties.Resources.STE_BUTTON_OK, string.Empty, string.Empty, string.Empty);
        }

        public void ExecuteAddFontCommand()
        {
            // Returns silently while a refresh is running, or before the first refresh has created
            // FontListCollection, which GetAvailableIndexes reads.
            if (RefreshFontListInProgress || FontListCollection == null) return;
            //find an available index
            var availableIndex = GetAvailableIndexes();
            // All 255 indexes taken: an error is shown and the dialog is not opened.
            if (!availableIndex.Any())
            {
                ShowError(Lantedor.ITS.DMS.Client.Properties.Resources.STE_TITLE_ADD_FONT, Lantedor.ITS.DMS.Client.Properties.Resources.STE_MESSAGE_FONT_INDEXES_IN_USE);
                return;
            }

            var result = AddFontDialog.Show(_service, m_dmsEntityGuid, GetUserInfo(), availableIndex);

            if (result)
            {
                RefreshFontList();
            }
        }

        public ICommand SyncFontList
        {
            get
            {
                return m_syncFontListCommand ?? (m_syncFontListCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteSyncFontList, () => true));
            }
        }

        private void ExecuteSyncFontList()
        {
            // The sync dialog's outcome is not inspected; the list is reloaded after Show returns
            // in every case.
            SyncFontsDialog.Show(m_dmsEntityGuid, GetUserInfo(), _fontQueryTimeoutSeconds);
            RefreshFontList();
        }

        /// <summary>
        /// Clears every font and character collection and the selection, raises the in-progress
        /// flag, then starts RefreshFontListSync on the thread pool and returns at once.
        /// FontListCollection and CharListCollection are null until first built, hence the
        /// null-conditional calls.
        /// </summary>
        private void RefreshFontList()
        {
            //clear the list
            LoadedFonts?.Clear();
            FontList.Clear();
            FontListCollection?.Clear();
            CharList?.Clear();
            CharListCollection?.Clear();
            IsPreviewAndCharTableVisible = false;
            SelectedFontItem = null;
            RefreshFontListInProgress = true;
            OnPropertyChanged();


            //start the request Sync async
            Task.Run(() => RefreshFontListSync());
            OnPropertyChanged();
        }

        /// <summary>
        /// Runs on a worker thread from RefreshFontList, so the fonts are only fetched here;
        /// FontList, the observable collections and view sources the view binds to are filled
        /// inside the Dispatcher call below, on the UI thread.
        /// </summary>
        private void RefreshFontListSync()
        {
            string errorMsg;
            // The service is resolved from the container again on the worker thread instead of
            // using _service.
            var worker = IoC.GetInstance<IDMSControlService>();

            var fonts = new List<FontEntry>();

            //request the font list synchronously
            worker.GetAllFontsForSign(DmsEntityGuid, false, out errorMsg, _fontQueryTimeoutSeconds * 1000).ForEach(y => fonts.Add(y));

            // Invoke blocks the worker until the UI thread has run this block, so the worker
            // finishes only after the list is rebuilt.
            Dispatcher.Invoke(() =>
            {
                //display the result
                lock (_lock)
                {
                    RefreshFontListInProgress = false;
                    FontList.Clear();
                    fonts.ForEach(y => FontList.Add(y));
                    // A new collection and view source replace the old ones on every refresh, so
                    // bindings pick them up only through the OnPropertyChanged raised below.
                    FontListCollection = new ObservableCollection<FontEntry>(FontList);
                    FontListCollectionViewSource = new CollectionViewSource
                    {
                        Source = FontListCollection,
                        IsLiveSortingRequested = true
                    };
                    // Live sorting by "@Index" keeps the view ascending even if entries change
                    // after binding.
                    FontListCollectionViewSource.SortDescriptions.Add(new SortDescription
                    {
                        Direction = ListSortDirection.Ascending,
                        PropertyName = "@Index"
                    });
                    OnPropertyChanged();

                    // Any errorMsg other than the empty string is shown, appended after a space to
                    // the refresh error text.
                    if (errorMsg != string.Empty)
                    {
                        EmoMessageBox.Show(Lantedor.ITS.DMS.Client.Properties.Resources.STE_TITLE_ERROR, Lantedor.ITS.DMS.Client.Properties.Resources.STE_ERROR_REFRESHING + " " + errorMsg, Lantedor.ITS.DMS.Client.Properties.Resources.STE_BUTTON_OK, null, null, "");
                    }
                }
            });
        }

        /// <summary>
        /// Gates DownloadFont, so ExecuteDownloadFont relies on a font being selected.
        /// </summary>
        private bool CanExecute()
        {
            return SelectedFontItem != null;
        }

        public ICommand DownloadFont
        {
            get
            {
                return m_downloadCommand ?? (m_downloadCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteDownloadFont, CanExecute));
            }
        }

        private void ExecuteDownloadFont()
        {
            DownloadFontDialog.DoShowDialog(Workspace, DmsEntityGuid, _service, SelectedFontItem.FontIndex, m_logger);
        }

        /// <summary>
        /// Immutable guid and display-name pair offered as a default font choice.
        /// </summary>
        public class DefaultFontListEntry
        {
            public string Name { get; }
            public Guid Guid { get; }

            public DefaultFontListEntry(Guid guid, string name)
            {
                Name = name;
                Guid = guid;
            }
        }

        /// <summary>
        /// Called by Refresh: rebuilds the default font choices from the service's known fonts for
        /// this entity, then starts the font list reload.
        /// </summary>
        private void SetupFonts()
        {
            // get all our known fonts
            var fonts = _service.GetKnownFontsDictionary(m_dmsEntityGuid);

            // Clearing first keeps repeated refreshes from duplicating entries in the bound list.
            DefaultFontList.Clear();

            // add all our known fonts to the list
            fonts.Values.ForEach(x => DefaultFontList.Add(new DefaultFontListEntry(x.Guid, x.Name)));

            RefreshFontList();
        }

        /// <summary>
        /// Returns without change when the font or its character set is null.
        /// </summary>
        public void UpdateCharListView(Font font)
        {
            if (font == null) return;
            if (font.Characters == null) return;

            try
            {
                var jj = font.Characters;
                CharList.Clear();
                // CharList is refilled in place, while CharListCollection is a new collection
                // built from it; the view source is bound to CharList itself.
                CharList.AddRange(jj.ToList());

                CharListCollection = new ObservableCollection<FontChar>(CharList);
                CharListCollectionViewSource = new CollectionViewSource { Source = CharList };
            }
            catch (Exception e)
            {
                // On failure the error is shown and logged at debug level, and the method returns
                // before notifying the view.
                EmoMessageBox.Show(Lantedor.ITS.DMS.Client.Properties.Resources.STE_TITLE_ERROR, Lantedor.ITS.DMS.Client.Properties.Resources.STE_MESSAGE_OPERATION_FAILED + " " + Lantedor.ITS.DMS.Client.Properties.Resources.STE_MESSAGE_OPERATION_FAILED + "                ", Lantedor.ITS.DMS.Client.Properties.Resources.STE_BUTTON_OK);
                m_logger.TraceDebug(e, "Unable to UpdateCharListView");
                return;
            }

            OnPropertyChanged();
        }

        private UserInfo GetUserInfo()
        {
            // Built fresh from the logged-in user on each call and passed to the add, remove and
            // sync dialogs.
            return new UserInfo { Guid = Workspace.Sdk.LoggedUser.Guid, Name = Workspace.Sdk.LoggedUser.Name };
        }
    }
}
