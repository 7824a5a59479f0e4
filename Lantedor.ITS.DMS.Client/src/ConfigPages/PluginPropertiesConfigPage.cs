/*
 * Shows a plugin role's stored configuration as bindable properties on a config page and writes it
 * back. Refresh reads the role's SpecificConfiguration string, or a default configuration when
 * that string is empty, into _pluginConfig. It then copies the simple-text placeholders into
 * Placeholders and starts a background fetch of the server version. Each property setter writes
 * straight into _pluginConfig, marks the page dirty and tells bindings that every property
 * changed. Save queues an SDK update that serializes _pluginConfig back onto the role.
 * _pluginConfig is only assigned in Refresh, so every property getter and setter depends on
 * Refresh having run first.
 */
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using System.Threading.Tasks;
using System.Windows.Threading;
using Lantedor.ITS.DMS.Common.DataSources;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.ITS.DMS.Client.Properties;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page associated with plugin role.
    /// </summary>
    public sealed class PluginPropertiesConfigPage : ConfigPage
    {
        /// <summary>
        /// Pairs a file type with its display label for a selection list. Name is worked out from
        /// Value on every read: Json gives "JSON", and any other value gives "XML".
        /// </summary>
        public class ExternalControlFileTypeListItem
        {
            public string Name
            {
                get
                {
                    return Value == ExternalControlFileType.Json ? "JSON" : "XML";
                }
            }

            public ExternalControlFileType Value { get; set; }
        }

        /// <summary>
        /// Pairs a message text format with its display label. Name is worked out from Value on
        /// each read, so the label follows any change to Value.
        /// </summary>
        public class ExternalControlMessageTextFormatListItem
        {
            public string Name
            {
                get
                {
                    // Only PlainText gets the localized plain-text label; every other format
                    // shows the fixed text "MULTI".
                    return Value == ExternalControlMessageTextFormat.PlainText ? Resources.STE_LABEL_PLAIN_TEXT : "MULTI";
                }
            }
            public ExternalControlMessageTextFormat Value { get; set; }
        }

        /// <summary>
        /// Pairs an encoding with its display label. Utf16 gives "UTF-16", and any other value,
        /// Utf8 included, gives "UTF-8".
        /// </summary>
        public class ExternalControlEncodingTypeListItem
        {
            public string Name
            {
                get
                {
                    return Value == ExternalControlEncodingType.Utf16 ? "UTF-16" : "UTF-8";
                }
            }
            public ExternalControlEncodingType Value { get; set; }
        }

        private readonly Logger _logger = Logger.CreateClassLogger(typeof(PluginPropertiesConfigPage));

        /// <summary>
        /// Assigned only by the Entity setter, and only when the role is this plugin. Save, Refresh
        /// and GetServerVersion use it to look up the role or query the service.
        /// </summary>
        private Guid _pluginGuid;
        /// <summary>
        /// The working configuration that all bound properties read and write. It stays null until
        /// Refresh runs, and each Refresh replaces it as a whole, so any unsaved edits are dropped.
        /// </summary>
        private PluginConfiguration _pluginConfig;
        /// <summary>
        /// The command fields are filled lazily by their properties, so bindings get the same
        /// command instance on every read.
        /// </summary>
        private ICommand _placeholdersCommand;
        private ICommand _addPlaceholderCommand;
        private ICommand _editPlaceholderCommand;
        private ICommand _removePlaceholderCommand;
        /// <summary>
        /// Fixed choices for the file type list. Their order here is the order in which they are
        /// listed.
        /// </summary>
        public ObservableCollection<ExternalControlFileTypeListItem> ExternalControlFileTypeList { get; } = new ObservableCollection<ExternalControlFileTypeListItem>() {
            new ExternalControlFileTypeListItem()
            {
                Value = ExternalControlFileType.Json
            },
            new ExternalControlFileTypeListItem()
            {
                Value = ExternalControlFileType.Xml
            },
        };
        public ObservableCollection<ExternalControlMessageTextFormatListItem> ExternalControlMessageTextFormatList { get; } = new ObservableCollection<ExternalControlMessageTextFormatListItem>()
        {
            new ExternalControlMessageTextFormatListItem()
            {
                Value = ExternalControlMessageTextFormat.PlainText
            },
            new ExternalControlMessageTextFormatListItem()
            {
                Value = ExternalControlMessageTextFormat.Multi
            },
        };

        public ObservableCollection<ExternalControlEncodingTypeListItem> ExternalControlEncodingTypeList { get; } = new ObservableCollection<ExternalControlEncodingTypeListItem>()
        {
            new ExternalControlEncodingTypeListItem()
            {
                Value = ExternalControlEncodingType.Utf8
            },
            new ExternalControlEncodingTypeListItem()
            {
                Value = ExternalControlEncodingType.Utf16
            },
        };

        /// <summary>
        /// Like the setters below, it returns early when the value is unchanged, so a binding that
        /// writes back the same value does not mark the page dirty.
        /// </summary>
        public bool RestEndpointEnabled
        {
            get
            {
                return _pluginConfig.RestApiEnabled;
            }
            set
            {
                if (_pluginConfig.RestApiEnabled == value)
                {
                    return;
                }

                _pluginConfig.RestApiEnabled = value;
                IsDirty = true;
                // An empty property name signals that all properties changed, so every binding on
                // the page reads its value again.
                OnPropertyChanged(string.Empty);
            }
        }

        public int RestEndpointPort
        {
            get
            {
                return _pluginConfig.RestApiPort;
            }
            set
            {
                if (_pluginConfig.RestApiPort == value)
                {
                    return;
                }

                _pluginConfig.RestApiPort = value;
                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public string AuthenticationHost
        {
            get
            {
                return _pluginConfig.AuthenticationHost;
            }
            set
            {

                if (_pluginConfig.AuthenticationHost == value)
                {
                    return;
                }

                _pluginConfig.AuthenticationHost = value;
                // Copies the new host into the REST endpoint's simple-text data source before the
                // page is marked dirty, so the next save carries both values together.
                UpdateSimpleTextDataSourceAuthentication();
                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public int AuthenticationPort
        {
            get
            {
                return _pluginConfig.AuthenticationPort;
            }
            set
            {
                if (_pluginConfig.AuthenticationPort == value)
                {
                    return;
                }

                _pluginConfig.AuthenticationPort = value;
                // Keeps the REST endpoint data source's port equal to this port, the same way the
                // host setter does for the host.
                UpdateSimpleTextDataSourceAuthentication();
                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Read afresh from this assembly's file version on every get. If the lookup throws, the
        /// error is logged and an empty string is returned.
        /// </summary>
        public string ClientVersion
        {
            get
            {
                var version = string.Empty;
                try
                {
                    var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(PluginPropertiesConfigPage).Assembly.Location);
                    version = versionInfo.FileVersion;
                }
                catch (Exception e)
                {
                    _logger.TraceError(e, "Error getting client version");
                }

                return version;
            }
        }

        /// <summary>
        /// Set only by GetServerVersion, and only after the background call finishes, so it stays
        /// null until the first Refresh completes that call.
        /// </summary>
        public string ServerVersion { get; private set; }

        public bool FreeFlowParkingEnabled
        {
            get
            {
                return _pluginConfig.FreeFlowParkingEnabled;
            }
            set
            {
                if (value == _pluginConfig.FreeFlowParkingEnabled)
                {
                    return;
                }

                _pluginConfig.FreeFlowParkingEnabled = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool ExternalControlEnabled
        {
            get
            {
                return _pluginConfig.ExternalControlEnabled;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlEnabled)
                {
                    return;
                }

                _pluginConfig.ExternalControlEnabled = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public int ExternalControlUpdateIntervalSec
        {
            get
            {
                return _pluginConfig.ExternalControlUpdateIntervalSec;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlUpdateIntervalSec)
                {
                    return;
                }

                _pluginConfig.ExternalControlUpdateIntervalSec = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public string ExternalControlFilePath
        {
            get
            {
                return _pluginConfig.ExternalControlFilePath;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlFilePath)
                {
                    return;
                }

                _pluginConfig.ExternalControlFilePath = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public string ExternalControlFileName
        {
            get
            {
                return _pluginConfig.ExternalControlFileName;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlFileName)
                {
                    return;
                }

                _pluginConfig.ExternalControlFileName = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public ExternalControlFileType ExternalControlFileType
        {
            get
            {
                return _pluginConfig.ExternalControlFileType;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlFileType)
                {
                    return;
                }

                _pluginConfig.ExternalControlFileType = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }


        public ExternalControlMessageTextFormat ExternalControlMessageTextFormat
        {
            get
            {
                return _pluginConfig.ExternalControlMessageTextFormat;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlMessageTextFormat)
                {
                    return;
                }

                _pluginConfig.ExternalControlMessageTextFormat = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }


        public ExternalControlEncodingType ExternalControlEncodingType
        {
            get
            {
                return _pluginConfig.ExternalControlEncodingType;
            }
            set
            {
                if (value == _pluginConfig.ExternalControlEncodingType)
                {
                    return;
                }

                _pluginConfig.ExternalControlEncodingType = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public int PollingMaxInProgress
        {
            get
            {
                return _pluginConfig.PollingMaxInProgress;
            }
            set
            {
                if (value == _pluginConfig.PollingMaxInProgress)
                {
                    return;
                }

                _pluginConfig.PollingMaxInProgress = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsPollingQueueLoggingEnabled
        {
            get
            {
                return _pluginConfig.IsPollingQueueLoggingEnabled;
            }
            set
            {
                if (value == _pluginConfig.IsPollingQueueLoggingEnabled)
                {
                    return;
                }

                _pluginConfig.IsPollingQueueLoggingEnabled = value;
                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public int PollingQueueLoggingIntervalSeconds
        {
            // The cast drops fractions: an interval of 90.7 seconds shows as 90.
            get{ return (int) _pluginConfig.PollingQueueLoggingInterval.TotalSeconds; }
            set
            {
                // The comparison uses truncated seconds. With 90.5 seconds stored, setting 90
                // counts as no change, so the fraction is kept and the page stays clean.
                if (value == (int)_pluginConfig.PollingQueueLoggingInterval.TotalSeconds)
                {
                    return;
                }

                // Stores whole seconds only, so any stored fraction is replaced by the new value.
                _pluginConfig.PollingQueueLoggingInterval = TimeSpan.FromSeconds(value);

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool LogMessageChangesToDb
        {
            get
            {
                return _pluginConfig.LogMessageChangesToDb;
            }
            set
            {
                if (value == _pluginConfig.LogMessageChangesToDb)
                {
                    return;
                }

                _pluginConfig.LogMessageChangesToDb = value;

                IsDirty = true;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The configuration's simple-text placeholders, which the simple-text tag and the push
        /// data sources fill; they are changed in _pluginConfig and saved with the page.
        /// </summary>
        public ObservableCollection<SimpleText> Placeholders { get; } = new ObservableCollection<SimpleText>();

        /// <summary>
        /// Raises no change notification. The Edit and Remove commands only check it for null to
        /// decide whether they can run.
        /// </summary>
        public SimpleText SelectedPlaceholder { get; set; }

        /// <summary>
        /// Opens a modal dialog owned by the active monitor window, with this page as its data
        /// context. The placeholder commands below are therefore reached from within that dialog.
        /// </summary>
        public ICommand PlaceholdersCommand => _placeholdersCommand ?? (_placeholdersCommand = new RelayCommand(() =>
            new SimpleTextPlaceholdersDialog { DataContext = this, Owner = Workspace.ActiveMonitor.Window }.ShowDialog()));

        public ICommand AddPlaceholderCommand => _addPlaceholderCommand ?? (_addPlaceholderCommand = new RelayCommand(ExecuteAddPlaceholderCommand));

        /// <summary>
        /// If the dialog is cancelled, nothing changes. Otherwise the new placeholder goes into
        /// both _pluginConfig and Placeholders, keeping them in step for Save.
        /// </summary>
        public void ExecuteAddPlaceholderCommand()
        {
            if (!AddEditSimpleTextDialog.EditorAddSimpleText(Workspace, out var placeholder))
                return;

            _pluginConfig.AddSimpleText(placeholder);
            Placeholders.Add(placeholder);
            IsDirty = true;
        }

        public ICommand EditPlaceholderCommand => _editPlaceholderCommand ?? (_editPlaceholderCommand = new RelayCommand(ExecuteEditPlaceholderCommand, () => SelectedPlaceholder != null));

        /// <summary>
        /// The dialog changes the placeholder in place, in _pluginConfig too; putting it back makes
        /// the list show the change.
        /// </summary>
        public void ExecuteEditPlaceholderCommand()
        {
            if (!AddEditSimpleTextDialog.EditorAddSimpleText(Workspace, out var placeholder, SelectedPlaceholder))
                return;

            // Assigning the item back to its own slot raises a replace notification so the list
            // redraws it. This relies on the dialog returning the same instance held in
            // Placeholders; an index of -1 would make the indexer throw.
            Placeholders[Placeholders.IndexOf(placeholder)] = placeholder;
            IsDirty = true;
        }

        public ICommand RemovePlaceholderCommand => _removePlaceholderCommand ?? (_removePlaceholderCommand = new RelayCommand(ExecuteRemovePlaceholderCommand, () => SelectedPlaceholder != null));

        /// <summary>
        /// Removes the placeholder from the configuration by Guid and from the list by reference.
        /// The command only allows this while SelectedPlaceholder is not null.
        /// </summary>
        public void ExecuteRemovePlaceholderCommand()
        {
            var placeholder = SelectedPlaceholder;
            _pluginConfig.RemoveSimpleText(placeholder.Guid);
            Placeholders.Remove(placeholder);
            IsDirty = true;
        }

        /// <summary>
        /// Only builds the view and binds it to this page. The data itself comes from Refresh.
        /// </summary>
        protected override void Initialize()
        {
            View = new PluginPropertiesConfigPageView { DataContext = this };
        }

        /// <summary>
        /// If the role cannot be found, the error is logged and nothing is saved.
        /// </summary>
        protected override void Save()
        {
            Role pluginrole = Workspace.Sdk.GetEntity(_pluginGuid) as Role;
            if (pluginrole == null)
            {
                _logger.TraceError("Plugin role is null");
                return;
            }

            if (_pluginConfig != null)
            {
                _logger.TraceDebug("Plugin configuration is Saved");
                // The lambda reads _pluginConfig when the queued update runs, not at this point,
                // so it serializes whatever the field holds at that time.
                Workspace.Sdk.QueueUpdate(() =>
                {
                    pluginrole.SpecificConfiguration = SerializationHelper.Serialize(_pluginConfig);
                });
            }
            else
            {
                _logger.TraceError("Error occured, saving default values");
                // Reached when Refresh never ran or returned early, so the role is given a default
                // configuration instead of a null one.
                Workspace.Sdk.QueueUpdate(() =>
                {
                    pluginrole.SpecificConfiguration = SerializationHelper.Serialize(PluginConfiguration.GetDefaultConfiguration(Workspace.Sdk));
                });
            }
        }

        protected override void Refresh()
        {
            // A missing role logs an error and leaves _pluginConfig and Placeholders exactly as
            // they were.
            Role role = Workspace.Sdk.GetEntity(_pluginGuid) as Role;
            if (role == null)
            {
                _logger.TraceError("Plugin role is null");
                return;
            }

            var config = role.SpecificConfiguration;
            // A null or empty string is treated as "no configuration yet", and the defaults are
            // used in its place.
            if (!string.IsNullOrEmpty(config))
            {
                _logger.TraceDebug("Plugin configuration is refreshed");
                _pluginConfig = SerializationHelper.Deserialize<PluginConfiguration>(config);
            }
            else
            {
                _logger.TraceDebug("Plugin configuration is null so creating default");
                _pluginConfig = PluginConfiguration.GetDefaultConfiguration(Workspace.Sdk);
            }

            // The list is cleared before refilling, so it mirrors the newly loaded configuration
            // rather than growing on each Refresh.
            Placeholders.Clear();
            foreach (var placeholder in _pluginConfig.GetSimpleTextPlaceholders())
            {
                Placeholders.Add(placeholder);
            }

            // This call is not awaited. Refresh returns at once, and ServerVersion arrives later
            // through the dispatcher.
            GetServerVersion();
            OnPropertyChanged(string.Empty);
        }

        protected override EntityType EntityType
        {
            get { return EntityType.Role; }
        }

        /// <summary>
        /// Decides whether this page is shown for the selected entity. When the entity is not this
        /// plugin's role, _pluginGuid keeps its previous value.
        /// </summary>
        protected override Guid Entity
        {
            set
            {
                Role role = Workspace.Sdk.GetEntity(value) as Role;
                if (role != null)
                {
                    // Both checks must hold: the role must be of plugin type and its subtype must
                    // equal this plugin's identifier.
                    if (role.Type == RoleType.Plugin && role.SubType == Common.Constants.PluginIdentifier)
                    {
                        IsVisible = true;
                        _pluginGuid = value;
                    }
                    else
                    {
                        IsVisible = false;
                    }
                }
                else
                {
                    IsVisible = false;
                }
            }
        }

        protected override string Name
        {
            get { return Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_PROPERTIES; }
        }

        /// <summary>
        /// Runs the service query on a worker thread, so the page does not wait for the server. Any
        /// exception from that call is caught here and turns into an empty version.
        /// </summary>
        private async void GetServerVersion()
        {
            string version = string.Empty;
            try
            {
                await Task.Run(() =>
                {
                    // The result is assigned to the captured local variable; the value the lambda
                    // returns is not used.
                    return version =  IoC.GetInstance<
                        IDMSControlService>().GetPluginVersion(_pluginGuid);
                });
            }
            catch (Exception e)
            {
                _logger.TraceError(e, "Error getting server version");
                version = string.Empty;
            }

            // ServerVersion and the change notification are applied through Dispatcher.Invoke, so
            // they run on that dispatcher's thread.
            Dispatcher.Invoke(() =>
            {
                ServerVersion = version;
                OnPropertyChanged(string.Empty);
            } );
        }

        /// <summary>
        /// Looks for the simple-text data source whose Guid equals the REST endpoint constant and
        /// copies the current authentication host and port into it. If no such source exists,
        /// nothing changes.
        /// </summary>
        private void UpdateSimpleTextDataSourceAuthentication()
        {
            try
            {
                SimpleTextDataSourceConfig restEndpointOutputSettings = _pluginConfig.SimpleTextDataSources.Find(restendpoint => restendpoint.Guid.Equals(Common.Constants.DmsRestEndpointSimpleTextGuid));
                if (restEndpointOutputSettings == null)
                {
                    return;
                }

                restEndpointOutputSettings.AuthenticationHostname = _pluginConfig.AuthenticationHost;
                restEndpointOutputSettings.AuthenticationPort = _pluginConfig.AuthenticationPort;
            }
            catch (Exception e)
            {
                // Any exception, such as a null data source list, is logged at debug level only,
                // and the property setter that called this still completes.
                _logger.TraceDebug(e, "Rest endpoint config not updated");
            }
        }
    }
}
