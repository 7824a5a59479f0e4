using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lantedor.ITS.DMS.Client.Components.Dialogs;
using Lantedor.ITS.DMS.Common.Multi.Util;
using Lantedor.Sdk.Workspace;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// Dialog in which the user fills the properties of a <see cref="TagConfiguration"/>; OK is
    /// enabled once every required property has a value.
    /// </summary>
    public partial class TagConfigurationEditor
    {
        private readonly TagConfiguration m_configuration;

        private TagConfigurationEditor(TagConfiguration configuration)
        {
            m_configuration = configuration;
            DataContext = configuration;
            InitializeComponent();
            UpdateOkButton();
        }

        /// <summary>
        /// Shows the dialog over the owner window (or the workspace's window).
        /// </summary>
        /// <returns>The configuration filled in, or null when the user cancelled.</returns>
        public static TagConfiguration EditConfiguration(Workspace workspace, string title, TagConfiguration configuration, Window owner)
        {
            var editor = new TagConfigurationEditor(configuration)
            {
                Title = title,
                Owner = owner ?? workspace?.ActiveMonitor.Window
            };

            return editor.ShowDialog() == true ? configuration : null;
        }

        private void UpdateOkButton()
        {
            OkButton.IsEnabled = m_configuration.Properties.Values.All(property => !property.IsRequired || property.HasValue);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateOkButton();
        }

        private void OnAddThresholdClick(object sender, RoutedEventArgs e)
        {
            var property = (ThresholdTagProperty)((FrameworkElement)sender).DataContext;
            try
            {
                var dialog = AddEditAvailabilityThresholdDialog.CreateDialog();
                property.Thresholds.Add(new ThresholdTagHolder(dialog.Key, dialog.Value, dialog.CustomMessage ?? string.Empty));
            }
            catch (WarningException)
            {
                // The threshold dialog was cancelled: nothing is added.
            }
        }

        private void OnRemoveThresholdClick(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            ((ThresholdTagProperty)button.Tag).Thresholds.Remove((ThresholdTagHolder)button.DataContext);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
