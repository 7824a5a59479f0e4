/*
 * A configuration page for a plugin role that lets a user view, add, edit and delete black-listed
 * phrases, then stores them through IDMSControlService. Setting Entity records the plugin guid and
 * shows the page only for plugin roles whose subtype matches the plugin identifier. Initialize,
 * Refresh and Save all call the service with that stored guid. SetupPhrases refills the bound
 * Phrases collection and keeps the fetched list as the master copy. The commands change Phrases in
 * memory, queue removals in PhrasesToDelete and mark the page dirty. Save sends both lists, then
 * reloads from the service on success or falls back to the master copy on failure.
 */
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lantedor.Sdk;
using Lantedor.ITS.DMS.Client.Composition;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
	public sealed class BlackListConfigPage : ConfigPage
	{
		#region Overrides

		protected override string Name
		{
			get
			{
				return Resources.STE_TITLE_BLACK_LISTED_PHRASES;
			}
		}

		#endregion

		#region Constructors

		public BlackListConfigPage()
		{
		}

		#endregion

		#region Properties

		protected override EntityType EntityType
		{
			get
			{
				return EntityType.Role;
			}
		}

		public ObservableCollection<Phrase> Phrases { get; } = new ObservableCollection<Phrase>();

        public CollectionViewSource BlackListCollectionViewSource { get; set; }

        public Phrase SelectedPhrase { 
		    get
		    {
			    return m_selectedPhrase;
		    } 
		    set
		    {
			    // Reselecting the same phrase raises no PropertyChanged.
			    if (Equals(value, m_selectedPhrase))
			    {
				    return;
			    }
			    
			    m_selectedPhrase = value;
			    OnPropertyChanged("SelectedPhrase");
		    }
		}

        protected override ImageSource Image
		{
			get
			{
				return new BitmapImage(
					new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/BlackListedPhrases.png"));
			}
		}

		protected override Guid Entity
		{
			set
			{
				// The cast yields null when the entity is not a Role, which keeps the page hidden.
				Role role = Workspace.Sdk.GetEntity(value) as Role;
				IsVisible = (role != null)
				            && (role.Type == RoleType.Plugin)
				            && (role.SubType == Constants.PluginIdentifier);
				// The guid is stored even when the page is hidden.
				m_pluginGuid = value;  
			}

		}

        #endregion

		#region Methods 

		protected override void Initialize()
		{
            View = new BlackListConfigPageView { DataContext = this};
            
            m_service = IoC.GetInstance<IDMSControlService>();
		    SetupPhrases(m_service.GetBlackListedPhrases(m_pluginGuid));
		}

        private void SetupPhrases(IEnumerable<Phrase> phrases)
        {
            // This keeps a reference to the fetched sequence, not a copy, and RefreshWithMaster
            // enumerates it again.
            m_masterPhraseList = phrases;

            Phrases.Clear();
            // Queued deletions are dropped on every reload, so they only reach the service through
            // the next Save after they were queued.
            PhrasesToDelete.Clear();
            foreach (var phrase in phrases)
            {
                Phrases.Add(phrase);
            }

            // A new view source is built on each reload. Refresh and RefreshWithMaster then raise
            // a change for all properties so that bindings pick up the new source.
            BlackListCollectionViewSource = new CollectionViewSource()
            {
                Source = Phrases, IsLiveSortingRequested = true
            };
        }


        protected override void Refresh()
        {
            m_logger.TraceDebug("Regular refresh.");
            SetupPhrases(m_service.GetBlackListedPhrases(m_pluginGuid));
            // An empty property name tells listeners that every property changed.
            OnPropertyChanged(string.Empty);
        }

        private void RefreshWithMaster()
        {
            m_logger.TraceDebug("Refreshing with master.");
            SetupPhrases(m_masterPhraseList);
            OnPropertyChanged(string.Empty);
        }

		protected override void Save()
		{
            // On a false result, the page goes back to the last list loaded from the service,
            // discarding the unsaved adds, edits and deletions.
            var result = m_service.UpdateBlackListedPhrases(m_pluginGuid, Phrases, PhrasesToDelete);
            if (result)
            {
                Refresh();
            } else
            {
                RefreshWithMaster();
            }
		}

        #endregion

        #region Commands

        public ICommand AddPhraseCommand
        {
            get
            {
                // The command is created on first access, and the same instance is returned
                // afterwards.
                return m_addPhraseCommand ??
                       (m_addPhraseCommand = new RelayCommand(ExecuteAddPhraseCommand));
            }
        }

        public void ExecuteAddPhraseCommand()
        {
            var newPhrase = new Phrase();
            // If the dialog is cancelled, the new phrase is simply discarded and the page stays
            // clean.
            var isEdited = PhraseEditorDialog.EditPhrase(newPhrase, EditorMode.Add);

            if (isEdited)
            {
                m_logger.TraceDebug("Phrase was confirmed and will be added to the Phrase list.");
                Phrases.Add(newPhrase);
                OnPropertyChanged(string.Empty);
                IsDirty = true;
            }
        }

        public ICommand EditPhraseCommand
        {
            get
            {
                return m_editPhraseCommand ??
                       (m_editPhraseCommand = new RelayCommand(ExecuteEditPhraseCommand, CanExecuteEditCommand));
            }
        }

        public bool CanExecuteEditCommand()
        {
            return SelectedPhrase != null;
        }

        public void ExecuteEditPhraseCommand()
        {
            var isEdited =PhraseEditorDialog.EditPhrase(SelectedPhrase, EditorMode.Edit);
            m_logger.TraceWarning($"{SelectedPhrase.DisplayName} / {isEdited}");
            if (isEdited)
            {
                m_logger.TraceDebug("Phrase editing was confiremed and changes were applied.");

                // The index is read before SelectedPhrase is cleared, because the lookup uses the
                // current selection.
                var newPhrase = SelectedPhrase;
                var index = Phrases.IndexOf(SelectedPhrase);
                SelectedPhrase = null;
                Phrases.RemoveAt(index);
                // Re-adding the same object moves it to the end and raises remove and add
                // notifications for the view.
                Phrases.Add(newPhrase);
                OnPropertyChanged(string.Empty);
                IsDirty = true;
            }
        }

        public ICommand DeletePhraseCommand
        {
            get
            {
                return m_deletePhraseCommand ??
                       (m_deletePhraseCommand = new RelayCommand(ExecuteDeletePhraseCommand, CanExecuteDeleteCommand));
            }
        }

        public bool CanExecuteDeleteCommand()
        {
            return SelectedPhrase != null;
        }


        public void ExecuteDeletePhraseCommand()
        {
            var index = Phrases.IndexOf(SelectedPhrase);
            // The phrase is queued before it leaves Phrases, so that Save can pass it to the
            // service for deletion.
            PhrasesToDelete.Add(SelectedPhrase);
            Phrases.RemoveAt(index);
            SelectedPhrase = null;
            OnPropertyChanged(string.Empty);
            IsDirty = true;
        }
        #endregion

        #region Members

        private readonly Logger m_logger = Logger.CreateInstanceLogger(typeof(BlackListConfigPage));

        /// <summary>
        /// This holds phrases removed since the last reload until Save sends them.
        /// </summary>
        private readonly ObservableCollection<Phrase> PhrasesToDelete = new ObservableCollection<Phrase>();

        private IEnumerable<Phrase> m_masterPhraseList = new List<Phrase>();

        /// <summary>
        /// This starts as null, so edit and delete stay disabled until the user selects a phrase.
        /// </summary>
        private Phrase m_selectedPhrase;

        /// <summary>
        /// This is set by the Entity setter and passed to every service call.
        /// </summary>
        private Guid m_pluginGuid;

        private IDMSControlService m_service;

	    private ICommand m_addPhraseCommand;

	    private ICommand m_editPhraseCommand;

	    private ICommand m_deletePhraseCommand;

        #endregion
    }
}
