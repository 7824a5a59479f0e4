/*
 * Modal WPF dialog that binds to its own properties so the user can set an integer Key, a DMSColor
 * Value and a custom message; CreateDialog shows it and hands back the filled dialog only when it
 * was confirmed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DMSComms.Graphics;
using Lantedor.ITS.DMS.Client.Multi.Properties;

namespace Lantedor.ITS.DMS.Client.Components.Dialogs
{
    /// <summary>
    /// Interaction logic for AddEditAvailabilityThresholdDialog.xaml
    /// </summary>
    public partial class AddEditAvailabilityThresholdDialog
    {        
        /// <summary>
        /// Rebuilt on every read, so each access returns a new list.
        /// </summary>
        public List<ListItem> Items => GetTagItems();

        public int Key { get; set; }

        public DMSColor Value { get; set; }

        public string CustomMessage { get; set; }

        public AddEditAvailabilityThresholdDialog()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this dialog's
            // own properties.
            DataContext = this;

            InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
        
        internal static AddEditAvailabilityThresholdDialog CreateDialog()
        {
            var dialog = new AddEditAvailabilityThresholdDialog();
            // ShowDialog returns bool?, so both false (cancelled) and null are treated as not
            // confirmed.
            if (dialog.ShowDialog() != true)
                throw new WarningException("Add/Edit Availability Threshold dialog was closed or cancelled.");
            return dialog;
        }

        /// <summary>
        /// Gets a list of ListItems of the DMSColor values.
        /// </summary>
        /// <returns>A list of ListItems.</returns>
        private static List<ListItem> GetTagItems()
        {
            // One item per enum member, in the order Enum.GetValues returns them; Name is the
            // member's name as text.
            var items = Enum.GetValues(typeof(DMSColor)).Cast<DMSColor>().Select(color => new ListItem
            {
                Value = color,
                Name = string.Format("{0}", color),
            }).ToList();
            return items;
        }
    }
}
