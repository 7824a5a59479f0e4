/*
 * A WPF dialog for editing a phrase's regular expression: EditPhrase seeds it with the phrase's
 * current pattern and mode, shows it modally, and on OK replaces the phrase's Expression with a
 * new case-insensitive Regex. IsConfigurationValid is re-announced with every pattern change so
 * the view can track whether the pattern compiles.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for PhraseEditorDialog.xaml
    /// </summary>
    public partial class PhraseEditorDialog: INotifyPropertyChanged
    {
        private string m_regexString;

        private EditorMode m_editorMode;
        
        public PhraseEditorDialog()
        {
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// True only for a non-blank pattern that compiles with IgnoreCase, the same options
        /// EditPhrase uses; "[a-" gives false.
        /// </summary>
        public bool IsConfigurationValid => !string.IsNullOrWhiteSpace(RegexString) && GetRegexError(RegexString, RegexOptions.IgnoreCase);

        public string RegexString
        {
            get => m_regexString;
            set
            {
                if (m_regexString == value)
                    return;

                m_regexString = value;
                OnPropertyChanged(nameof(RegexString));
                OnPropertyChanged(nameof(IsConfigurationValid));
            }
        }

        public EditorMode EditorMode
        {
            get => m_editorMode;
            set
            {
                if (m_editorMode == value)
                    return;

                m_editorMode = value;
                OnPropertyChanged(nameof(EditorMode));
            }
        }

        /// <summary>
        /// Throws on a null phrase; on cancel it returns false and leaves the phrase unchanged.
        /// </summary>
        public static bool EditPhrase(Phrase phrase, EditorMode mode)
        {
            if (phrase == null) 
                throw new ArgumentNullException(nameof(phrase));

            var phraseEditorDialog = new PhraseEditorDialog
            {
                RegexString = phrase.Expression.ToString(),
                EditorMode = mode
            };

            if (phraseEditorDialog.ShowDialog() != true)
                return false;

            phrase.Expression = new Regex(phraseEditorDialog.RegexString, RegexOptions.IgnoreCase);

            return true;
        }

        /// <summary>
        /// Returns true when the pattern compiles and false when constructing the Regex throws for
        /// any reason.
        /// </summary>
        public static bool GetRegexError(string _regexPattern, RegexOptions _regexOptions)
        {
            try
            {
                new Regex(_regexPattern, _regexOptions);
            }
            catch (Exception)
            {
                // Syntax error in the regular expression
                return false;
            }
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; it does not
            // re-check the pattern itself.
            DialogResult = true;
        }
    }
}
