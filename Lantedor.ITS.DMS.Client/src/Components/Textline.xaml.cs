/*
 * A WPF user control for one text line, bound to itself, that holds the line's text and a font
 * chosen from a list. It passes its text box's key and focus events on to subscribers. Each
 * property change raises PropertyChanged with an empty name, which makes every binding refresh,
 * and a font change also raises FontSelectionChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Lantedor.ITS.DMS.Client.Annotations;
using DMSComms;
using Lantedor.Plugins.CommonEx.Extensions;

namespace Lantedor.ITS.DMS.Client.Components
{
    /// <summary>
    /// Interaction logic for TextLine.xaml
    /// </summary>
    public partial class TextLine : UserControl, INotifyPropertyChanged
    {

        public ObservableCollection<FontEntry> FontList { get; } = new ObservableCollection<FontEntry>();

        
        private string _text = string.Empty;
        private FontEntry _selectedFont;
        private readonly FontEntry _defaultFont;
        private bool _isFontSupported = true;

        /// <summary>
        /// DataContext is set before InitializeComponent so the XAML bindings resolve against this
        /// instance from the start.
        /// </summary>
        public TextLine(int index, FontEntry defaultFont)
        {
            _defaultFont = defaultFont;
            Index = index;
            this.DataContext = this;
            InitializeComponent();
        }

        public int Index { get; }

        public string Text
        {
            get { return _text; }
            set
            {
                if (value == _text) return;
                _text = value;
                // An empty property name tells WPF that all properties changed, so computed ones
                // like HasFonts and SelectedFontIndex refresh too.
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsFontSupported
        {
            get { return _isFontSupported; }
            set
            {
                if (value == _isFontSupported) return;
                _isFontSupported = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<KeyEventArgs> MessageTextKeyUp;
        public event EventHandler<KeyEventArgs> MessageTextKeyDown;
        

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void MessageText_KeyUp(object sender, KeyEventArgs e)
        {
            // The original sender (the text box) is passed on, not this control.
            MessageTextKeyUp?.Invoke(sender, e);
        }

        private void MessageText_KeyDown(object sender, KeyEventArgs e)
        {
            MessageTextKeyDown?.Invoke(sender, e);
        }

        public FontEntry SelectedFont
        {
            get { return _selectedFont; }
            set
            {
                // While the font is unsupported, the selection is frozen and any assignment is
                // ignored.
                if (!IsFontSupported) return;
                if (value == _selectedFont) return;
                // Assigning null falls back to the default font, unless nothing is selected yet,
                // in which case the check above has already returned.
                _selectedFont = value == null ? _defaultFont : value;
                OnPropertyChanged(string.Empty);
                // The event's sender is FontList, not the control.
                FontSelectionChanged?.Invoke(FontList, EventArgs.Empty);
            }
        }

        public int SelectedFontIndex
        {
            get
            {
                if (!IsFontSupported) return 0;
                // This needs a font to be selected first, for example through SetAvailableFonts.
                return _selectedFont.FontIndex;
            }
            set
            {
                if (!IsFontSupported) return;
                if (_selectedFont != null && value == _selectedFont.FontIndex) return;
                // An index not in the list leaves the selection as it is. For example, with
                // indices 0 and 2, setting 5 changes nothing.
                var font = FontList.FirstOrDefault(x => x.FontIndex == value);
                if (font != null)
                    SelectedFont = font;
            }
        }

        public event EventHandler<EventArgs> FontSelectionChanged;

        public bool HasFonts => FontList.Any();

        public void SetAvailableFonts(System.Collections.Generic.IEnumerable<FontEntry> fonts)
        {
            // An empty sequence leaves both the list and the selection unchanged.
            if (!fonts.Any())
                return;
            // Fonts are appended; existing entries are kept.
            fonts.ForEach(x => FontList.Add(x));
            // The default is matched by name and version ID, not by reference, with the first font
            // as the fallback.
            var selection = FontList.FirstOrDefault(x => x.FontName == _defaultFont.FontName && x.FontVersionID == _defaultFont.FontVersionID);
            SelectedFont = selection == null ? FontList.First() : selection;
            OnPropertyChanged(string.Empty);
        }

        private void MessageText_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageTextGotFocus?.Invoke(sender, e);
        }

        public event EventHandler<System.Windows.RoutedEventArgs> MessageTextGotFocus;
    }
}
