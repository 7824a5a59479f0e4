/*
 * Edits a SimpleText record in a modal dialog. The static entry point copies the record's fields
 * into bindable properties, shows the window, and on OK copies them back only when at least one
 * differs. Every setter raises a change notification for all properties, which keeps the computed
 * CanSubmit current as the name, content, maximum length or truncate flag change. When truncation
 * is enabled and the default content is longer than the maximum length, the saved content is cut
 * to that length.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Lantedor.ITS.DMS.Common;
using Lantedor.Sdk.Workspace;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for AddEditSimpleTextDialog.xaml
    /// </summary>
    public partial class AddEditSimpleTextDialog : INotifyPropertyChanged
    {
        private string _simpleTextName;
        private string _simpleTextDefaultContent;
        private string _simpleTextGuid;
        private bool _revertToDefaultEnabled;
        private bool _truncateLongerContent;
        private bool _blockLongerContent;
        private TimeSpan _blankingTime;
        /// <summary>
        /// Maximum content length, compared against the default content's length in CanSubmit and
        /// used as the cut point when truncating.
        /// </summary>
        private int _simpleTextContentMaxLength;


        public string SimpleTextGuid
        {
            get => _simpleTextGuid;
            set
            {
                if (value == _simpleTextGuid) return;
                _simpleTextGuid = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public string SimpleTextName
        {
            get => _simpleTextName;
            set
            {
                if (value == _simpleTextName) return;
                _simpleTextName = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public string SimpleTextDefaultContent
        {
            get => _simpleTextDefaultContent;
            set
            {
                if (value == _simpleTextDefaultContent) return;
                _simpleTextDefaultContent = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public int MaxContentLength
        {
            get => _simpleTextContentMaxLength;
            set
            {
                if (value == _simpleTextContentMaxLength) return;
                _simpleTextContentMaxLength = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool TruncateLongerContent
        {
            get => _truncateLongerContent;
            set
            {
                if (value == _truncateLongerContent) return;
                _truncateLongerContent = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool BlockLongerContent
        {
            get => _blockLongerContent;
            set
            {
                if (value == _blockLongerContent) return;
                _blockLongerContent = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool RevertToDefaultEnabled
        {
            get => _revertToDefaultEnabled;
            set
            {
                if (value == _revertToDefaultEnabled) return;
                _revertToDefaultEnabled = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public TimeSpan BlankingTime
        {
            get => _blankingTime;
            set
            {
                // Unlike the other setters there is no equality check, so every assignment raises
                // a notification.
                _blankingTime = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public int BlankingTimeHelper
        {
            // Exposes the blanking time as whole seconds for binding; the cast drops fractions, so
            // 90.7 seconds reads as 90.
            get => (int)BlankingTime.TotalSeconds;
            set
            {
                // Setting 45 stores a TimeSpan of 45 seconds; the BlankingTime setter already
                // notifies, and this raises a second refresh.
                BlankingTime = TimeSpan.FromSeconds(value);
                OnPropertyChanged(string.Empty);
            }
        }

        public bool CanSubmit
        {
            get
            {
                // Content longer than the maximum is accepted only when truncation is on; for
                // example 12 characters with a maximum of 10 blocks submitting unless
                // TruncateLongerContent is true. BlockLongerContent plays no part here.
                return !string.IsNullOrWhiteSpace(SimpleTextName) &&
                       (_simpleTextDefaultContent.Length <= _simpleTextContentMaxLength || TruncateLongerContent);
            }
        }

        public static bool EditorAddSimpleText(Workspace workspace, out SimpleText newMsgItem, SimpleText selectedMsgItem = null)
        {
            // With no record given a new SimpleText is created; otherwise the given one is edited
            // in place and also returned through the out parameter.
            newMsgItem = selectedMsgItem ?? new SimpleText();
            return DoShowDialog(workspace, newMsgItem);
        }

        private static bool DoShowDialog(Workspace workspace, SimpleText newMsgItem)
        {
            var f = new AddEditSimpleTextDialog
            {
                SimpleTextGuid = newMsgItem.Guid.ToString(),
                SimpleTextName = newMsgItem.Name,
                SimpleTextDefaultContent = newMsgItem.DefaultContent,
                RevertToDefaultEnabled = newMsgItem.RevertToDefault,
                BlankingTime = newMsgItem.BlankingTime,
                TruncateLongerContent = newMsgItem.TruncateLongerContent,
                MaxContentLength = newMsgItem.MaxContentLength,
                BlockLongerContent = newMsgItem.BlockLongerContent,
                Owner = workspace.ActiveMonitor.Window
            };

            if (f.ShowDialog() != true)
                return false;

            // The comparison uses the untruncated content from the dialog; if every field matches,
            // the record is left as it is and false tells the caller nothing changed.
            if (newMsgItem.Name == f.SimpleTextName &&
                newMsgItem.DefaultContent == f.SimpleTextDefaultContent &&
                newMsgItem.BlockLongerContent == f.BlockLongerContent &&
                newMsgItem.RevertToDefault == f.RevertToDefaultEnabled &&
                newMsgItem.TruncateLongerContent == f.TruncateLongerContent &&
                newMsgItem.BlankingTime == f.BlankingTime &&
                newMsgItem.MaxContentLength == f.MaxContentLength)
            {
                return false;
            }
            newMsgItem.Name = f.SimpleTextName;
            newMsgItem.RevertToDefault = f.RevertToDefaultEnabled;
            newMsgItem.BlankingTime = f.BlankingTime;
            newMsgItem.TruncateLongerContent = f.TruncateLongerContent;
            newMsgItem.MaxContentLength = f.MaxContentLength;
            newMsgItem.BlockLongerContent = f.BlockLongerContent;
            // Uses the flag just copied from the dialog, so truncation follows the user's final
            // choice: content "HELLO WORLD" (11 characters) with a maximum of 5 is saved as
            // "HELLO".
            if (newMsgItem.TruncateLongerContent && f.SimpleTextDefaultContent.Length > f.MaxContentLength)
            {
                newMsgItem.DefaultContent = f.SimpleTextDefaultContent.Substring(0, f.MaxContentLength);
            }
            else
            {
                // Without truncation, or when the content is already within the limit, the content
                // is saved as typed.
                newMsgItem.DefaultContent = f.SimpleTextDefaultContent;
            }
            return true;
        }

        public AddEditSimpleTextDialog()
        {
            // The dialog binds to its own properties.
            DataContext = this;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // DoShowDialog copies values back only after ShowDialog returns true, which this
            // handler sets.
            DialogResult = true;
            Close();
        }
    }
}
