using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Dialog that adds or edits a tag of the tag library: its unique name and its alias.
    /// </summary>
    public partial class TagEditorDialog : INotifyPropertyChanged
    {
        private readonly List<string> _otherNames;
        private string _tagName;
        private string _tagDisplayName;

        private TagEditorDialog(TagViewModel tag, List<string> otherNames)
        {
            _otherNames = otherNames;
            _tagName = tag.Name;
            _tagDisplayName = tag.DisplayName;
            // The DataContext is set before the XAML loads so bindings resolve against this
            // dialog.
            DataContext = this;
            InitializeComponent();
        }

        public string TagName
        {
            get => _tagName;
            set
            {
                if (value == _tagName) return;
                _tagName = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public string TagDisplayName
        {
            get => _tagDisplayName;
            set
            {
                if (value == _tagDisplayName) return;
                _tagDisplayName = value;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The name must hold text and be used by no other tag of the library.
        /// </summary>
        public bool CanSubmit => !string.IsNullOrWhiteSpace(TagName) && !_otherNames.Contains(TagName.Trim());

        /// <summary>
        /// Edits the tag in place.
        /// </summary>
        /// <param name="tag">The tag to fill in (a new one when adding).</param>
        /// <param name="mode">Adding or editing.</param>
        /// <param name="existingNames">The names of the library's tags, the edited one included.</param>
        /// <returns>true when the user confirmed and the tag was changed, false otherwise.</returns>
        public static bool EditTag(TagViewModel tag, EditorMode mode, List<string> existingNames)
        {
            var otherNames = existingNames.ToList();
            // An edited tag may keep its own name.
            if (mode == EditorMode.Edit)
            {
                otherNames.Remove(tag.Name);
            }

            var dialog = new TagEditorDialog(tag, otherNames) { Title = Lantedor.ITS.DMS.Client.Properties.Resources.STE_TITLE_ADD_EDIT_MESSAGE_TAG };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            if (tag.Name == dialog.TagName.Trim() && tag.DisplayName == dialog.TagDisplayName)
            {
                return false;
            }

            tag.Name = dialog.TagName.Trim();
            tag.DisplayName = dialog.TagDisplayName;
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
