 /*
  * A modal window for choosing the name, DMS model and hosting plugin role of a new DMS, whose
  * choices the static ShowDialog returns through out parameters. The constructor fills the model
  * list and starts a background scan that may pick a default plugin. The window then binds to
  * itself. Each setter raises a change with an empty property name, which WPF treats as "all
  * properties changed", so derived values such as CanSave, IsPluginSelected and SelectedPluginName
  * are re-read after any edit. IDataErrorInfo reports only a missing entity name.
  */
 using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace;
using Lantedor.Sdk.Workspace.Services;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;

namespace Lantedor.ITS.DMS.Client.Components.Dialogs
{
    /// <summary>
    /// Interaction logic for AddDmsDialog.xaml
    /// </summary>
    public partial class AddDmsDialog : Window, INotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Workspace _workspace;
        /// <summary>
        /// Default name built from the resource label and the default enum model, upper-cased, in
        /// the form "label-MODEL"; it matches the name SelectedModel would produce for that model.
        /// </summary>
        private string _entityName = $"{Properties.Resources.STE_LABEL_DMS}-{DmsModelName.Get(default(DmsModel)).ToUpper(CultureInfo.InvariantCulture)}";
        private Guid _selectedPluginGuid = Guid.Empty;
        private DmsModel _selectedModel;

        /// <summary>
        /// Returns false with empty or default out values when the dialog is closed without OK. A
        /// null DialogResult counts as false through GetValueOrDefault.
        /// </summary>
        public static bool ShowDialog(Workspace workspace, out string entityName, out Guid pluginGuid, out DmsModel model)
        {
            entityName = string.Empty;
            pluginGuid = Guid.Empty;
            model = default(DmsModel);
            var dialog = new AddDmsDialog(workspace);
            var dialogResult = dialog.ShowDialog();
            if (!dialogResult.GetValueOrDefault())
            {
                return false;
            }

            entityName = dialog.EntityName;
            pluginGuid = dialog.SelectedPluginGuid;
            model = dialog.SelectedModel;
            return true;
        }

        /// <summary>
        /// Adds one list item per DmsModel enum value, in the order Enum.GetValues returns them,
        /// pairing each value with its display name.
        /// </summary>
        private void LoadDmsModels()
        {
            var dmsModels = Enum.GetValues(typeof(DmsModel));
            foreach(DmsModel dmsModel in dmsModels)
                DmsModels.Add(new ModelListItem { Name = DmsModelName.Get(dmsModel), Value = dmsModel });
        }

        public DmsModel SelectedModel
        {
            get { return _selectedModel; }
            // Changing the model overwrites EntityName, discarding any name the user typed. For
            // example, choosing a model named "abc" gives "label-ABC".
            set
            {
                if (value == _selectedModel)
                {
                    return;
                }

                _selectedModel = value;
                EntityName =  Properties.Resources.STE_LABEL_DMS +"-"+ DmsModelName.Get(_selectedModel).ToUpper(CultureInfo.CurrentCulture);
                OnPropertyChanged(string.Empty);
            }
        }
        
        public Guid SelectedPluginGuid
        {
            get { return _selectedPluginGuid; }
            set
            {
                if (value == _selectedPluginGuid)
                {
                    return;
                }

                _selectedPluginGuid = value;
                OnPropertyChanged(string.Empty);
            }
        }
        public ObservableCollection<ModelListItem> DmsModels { get; }= new ObservableCollection<ModelListItem>();
        public bool IsPluginSelected => (SelectedPluginGuid != Guid.Empty);
        public bool IsPluginSelectionMissing => (SelectedPluginGuid == Guid.Empty);
        /// <summary>
        /// Yields "Server : Role" when the selected entity is a Role whose current server resolves,
        /// or just the role name when it does not. It yields an empty string when nothing is
        /// selected or the GUID is not a Role.
        /// </summary>
        public string SelectedPluginName
        {
            get
            {
                var result = string.Empty;
                if (SelectedPluginGuid != Guid.Empty)
                {
                    var role = _workspace.Sdk.GetEntity(_selectedPluginGuid) as Role;
                    if (role != null)
                    {
                        string serverPrefix = string.Empty;
                        var serverGuid = role.CurrentServer;
                        var server = _workspace.Sdk.GetEntity(serverGuid);
                        if (server != null)
                        {
                            serverPrefix = server.Name + " : ";
                        }

                        result = serverPrefix + role.Name;
                    }
                }

                return result;
            }
        }

        public string EntityName
        {
            get { return _entityName; }
            set
            {
                if (Equals(_entityName, value))
                {
                    return;
                }

                _entityName = value;
                OnPropertyChanged(string.Empty);
            }
        }
        /// <summary>
        /// Saving needs a non-blank name and a selected plugin. Both conditions are re-evaluated
        /// through the empty-name change notifications.
        /// </summary>
        public bool CanSave =>
            !string.IsNullOrWhiteSpace(EntityName) &&
            SelectedPluginGuid != Guid.Empty;

        public AddDmsDialog(Workspace workspace)
        {
            _workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
            // The model list is filled before InitializeComponent, and DataContext is set before
            // the XAML loads, so the initial bindings see populated data.
            LoadDmsModels();

            InitSelectedPlugin();

            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Scans all roles on a worker thread for plugins of this subtype. The first one whose
        /// current server name matches the local host name, ignoring case, is chosen. Otherwise a
        /// plugin is chosen only when exactly one exists, so two plugins off this host leave
        /// nothing selected. Nothing runs if the host name is blank.
        /// </summary>
        private void InitSelectedPlugin()
        {
            var localHostname = Dns.GetHostName();
            if (string.IsNullOrWhiteSpace(localHostname))
                return;

            Task.Run(() =>
            {
                var roles = _workspace.Sdk.GetEntities(EntityType.Role);
                var selectedGuid = Guid.Empty;
                var pluginGuids = new List<Guid>();
                foreach (var roleEntity in roles)
                {
                    if (roleEntity is Role role &&
                        role.Type == RoleType.Plugin &&
                        role.SubType == Constants.PluginIdentifier)
                    {
                        pluginGuids.Add(role.Guid);
                        if (_workspace.Sdk.GetEntity(role.CurrentServer) is Server server &&
                            string.Compare(server.Name, localHostname, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            selectedGuid = role.Guid;
                            break;
                        }
                    }
                }

                if (selectedGuid != Guid.Empty || pluginGuids.Count == 1)
                {
                    // The field is written on the UI thread only, and only if the user has not
                    // already picked a plugin while the scan ran. The backing field is set
                    // directly, then a full refresh is raised.
                    Dispatcher.Invoke(() =>  //on UI thread.
                    {
                        if (_selectedPluginGuid == Guid.Empty)
                        {
                            if (selectedGuid != Guid.Empty)
                                _selectedPluginGuid = selectedGuid;
                            else if (pluginGuids.Count == 1)
                                _selectedPluginGuid = pluginGuids[0];

                            OnPropertyChanged(string.Empty);
                        }
                    });
                }
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnEditSelectedPluginButtonClick(object sender, RoutedEventArgs e)
        {
            var dialogService = _workspace.Services.Get<IDialogService>();
            if (dialogService == null)
            {
                return;
            }

            // The list starts with the current selection and then gets every role that is not a
            // plugin of this subtype. It goes to the entity browser together with the Role type
            // filter, in single-selection mode.
            var pluginGuids = new List<Guid> { _selectedPluginGuid };
            foreach (var role in _workspace.Sdk.GetEntities(EntityType.Role))
            {
                if (!(role is Role r) ||
                    r.Type != RoleType.Plugin ||
                    r.SubType != Constants.PluginIdentifier)
                {
                    pluginGuids.Add(role.Guid);
                }
            }

            var selectedGuids = dialogService.ShowEntityBrowserDialog(new EntityTypeCollection { EntityType.Role }, pluginGuids, true, SelectionMode.Single);
            // An empty result leaves the current plugin unchanged. Assigning through the property
            // raises the refresh only when the GUID differs.
            if (selectedGuids.Count > 0)
            {
                SelectedPluginGuid = selectedGuids[0];
            }

            e.Handled = true;
            // Activates this window again after the browser dialog has closed.
            Dispatcher.Invoke(Activate);
        }

        /// <summary>
        /// Only the "EntityName" column is validated; an empty string means no error for any
        /// column.
        /// </summary>
        public string this[string columnName] 
        {
            get
            {
                if (columnName == "EntityName" && string.IsNullOrWhiteSpace(EntityName))
                    return Properties.Resources.STE_ERROR_DMS_NAME_REQUIRED;

                return "";
            }
        }

        public string Error { get; } = string.Empty;
        
        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
