/*
 * A WPF dialog for adding a bitmap graphic to a DMS: the user picks a .bmp file, a name, a free
 * graphic number and optional transparency, and the code converts the image and uploads it through
 * IDMSControlService. The constructor fills the classic colour list and then queues
 * LoadGraphicNumbers on the dispatcher, which reads the sign's limits, colour scheme and stored
 * graphics to offer unused numbers. OK runs StoreGraphic on a thread-pool task; it loads, converts
 * and size-checks the bitmap, then sends its results back to the UI thread through
 * Dispatcher.Invoke. Setters raise PropertyChanged with an empty name so every binding, including
 * the derived CanSubmit and colour flags, re-reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.WPF;
using Microsoft.Win32;
using DMSComms.Graphics;
using Lantedor.Sdk.Workspace;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for AddGraphicDialog.xaml
    /// </summary>
    public partial class AddGraphicDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// One entry in the free-number list; LoadGraphicNumbers sets Name to the decimal text of
        /// Value.
        /// </summary>
        public class GraphicNumberListItem
        {
            public string Name { get; set; }
            public int Value { get; set; }
        }

        public class ClassicColorListItem
        {
            public string Name { get; set; }
            /// <summary>
            /// Derived from Value on every read, so only Value needs setting.
            /// </summary>
            public Color Color => ColorHelper.GetMediaColorFromDmsInt(Value);
            public int Value { get; set; }
        }

        private readonly Workspace _workspace;
        private readonly Guid _dmsGuid;

        private string _filePath;
        private string _graphicName;

        /// <summary>
        /// -1 means nothing chosen yet; CanSubmit needs a value above 0, and LoadGraphicNumbers
        /// only picks the first free number while this is still -1.
        /// </summary>
        private int _selectedGraphicNumber = -1;
        /// <summary>
        /// These three defaults hold until LoadGraphicNumbers replaces them with the DMS's own
        /// values; 256 * 1024 is 262144 bytes.
        /// </summary>
        private int _maxGraphicNumber = 255;
        private int _maxGraphicSizeBytes = 256 * 1024;
        private DmsGraphicType _colorScheme = DmsGraphicType.color24bit;

        private readonly ObservableCollection<ClassicColorListItem> _classicColorList = new ObservableCollection<ClassicColorListItem>();

        public ObservableCollection<GraphicNumberListItem> GraphicNumberList { get; } = new ObservableCollection<GraphicNumberListItem>();

        private int _firstGraphicIndexAvailable;
        private Color _transparentColor;
        private bool _transparent;


        /// <summary>
        /// Shows the dialog modally and hands back the uploaded graphic only when DialogResult is
        /// true; a null result from ShowDialog counts as false.
        /// </summary>
        public static bool ShowDialog(Workspace workspace, Guid dmsGuid, out DMSGraphics addedGraphic)
        {
            addedGraphic = null;
            var newGraphicDlg = new AddGraphicDialog(workspace, dmsGuid);
            var dlgResult = newGraphicDlg.ShowDialog() ?? false;
            if (dlgResult == false)
                return false;

            addedGraphic = newGraphicDlg.AddedGraphic;
            return true;
        }

        public AddGraphicDialog(Workspace workspace, Guid dmsGuid)
        {
            _workspace = workspace;
            _dmsGuid = dmsGuid;

            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this instance as soon as they are created.
            DataContext = this;

            LoadClassicColorList();
            InitializeComponent();

            // InvokeAsync defers the load until after construction; it still runs on the UI
            // thread, so the service call blocks input while it runs.
            this.Dispatcher.InvokeAsync(LoadGraphicNumbers);
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                if (value == _filePath)
                    return;
                _filePath = value;
                // An empty property name tells WPF that all properties changed, which is needed
                // because CanSubmit and other computed properties depend on this value.
                OnPropertyChanged(string.Empty);
            }
        }

        public string GraphicName
        {
            get => _graphicName;
            set
            {
                if (value == _graphicName)
                    return;
                _graphicName = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public int GraphicNumber
        {
            get => _selectedGraphicNumber;
            set
            {
                if (value == _selectedGraphicNumber)
                    return;
                _selectedGraphicNumber = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsTransparent
        {
            // Reads false whenever the colour scheme is neither 24-bit nor classic, even if
            // _transparent was set, so StoreGraphic never enables transparency then.
            get => IsColor && _transparent;
            set
            {
                if (value == _transparent)
                    return;
                _transparent = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public int TransparentColorInt
        {
            // Stored as a media Color and converted to the DMS integer form on each read; the
            // setter converts back and compares colours, so setting the same value raises no
            // notification.
            get => (int)DMSColorUtils.FromRGBColor(_transparentColor.R, _transparentColor.G, _transparentColor.B);
            set
            {
                var color = ColorHelper.GetMediaColorFromDmsInt(value);
                if (color == _transparentColor)
                    return;
                _transparentColor = color;
                OnPropertyChanged(string.Empty);
            }
        }

        public Color TransparentColor
        {
            get => _transparentColor;
            set
            {
                if (value == _transparentColor)
                    return;
                _transparentColor = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool Is24BitColor => _colorScheme == DmsGraphicType.color24bit;

        public bool IsClassicColor => _colorScheme == DmsGraphicType.colorClassic;

        public bool IsColor => Is24BitColor || IsClassicColor;

        /// <summary>
        /// These two combine scheme and transparency; since the schemes are exclusive, at most one
        /// of them is true.
        /// </summary>
        public bool Is24BitTransparentColor => Is24BitColor && IsTransparent;

        public bool IsClassicTransparentColor => IsClassicColor && IsTransparent;

        public DMSGraphics AddedGraphic { get; private set; }

        public ObservableCollection<ClassicColorListItem> ClassicColorList => _classicColorList;

        /// <summary>
        /// Example: a file path and name "logo" with GraphicNumber -1 gives false; once a number
        /// such as 2 is chosen and no submit is running it gives true.
        /// </summary>
        public bool CanSubmit => 
            !string.IsNullOrWhiteSpace(FilePath) && 
            !string.IsNullOrWhiteSpace(GraphicName) && 
            GraphicNumber > 0 && SubmitInProgress == false;

        /// <summary>
        /// Plain auto-properties with no notification; their changes reach the view only through
        /// the OnPropertyChanged(string.Empty) calls that follow them.
        /// </summary>
        public bool GraphicNumberLoadInProgress { get; set; }
        public bool GraphicNumberLoadComplete { get; set; }
        public bool GraphicNumberLoadFailed { get; set; }
        public bool SubmitInProgress { get; set; }

        private void ChooseFileBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = Properties.Resources.STE_TITLE_SELECT_FILE,
                CheckFileExists = true,
                Multiselect = false,
                AddExtension = true,
                DefaultExt = "bmp",
                CheckPathExists = true,
                Filter = "Bitmaps (.bmp)|*.bmp"
            };

            // Reopens the picker on the previously chosen file.
            if (!string.IsNullOrWhiteSpace(FilePath))
                dialog.FileName = FilePath;

            if (dialog.ShowDialog() == true)
            {
                FilePath = dialog.FileName;
                // The file name is used as the graphic name only if none was typed, so a
                // user-entered name is kept.
                if (string.IsNullOrWhiteSpace(GraphicName))
                    GraphicName = dialog.SafeFileName;
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            // Setting the flag and notifying before starting the task makes CanSubmit false, which
            // keeps a second click from starting another upload.
            SubmitInProgress = true;
            OnPropertyChanged(string.Empty);

            System.Threading.Tasks.Task.Run(StoreGraphic);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            // This handler only acts while a submit is running: after confirmation it sets
            // DialogResult to false, which closes the window while the background task carries on.
            if (SubmitInProgress)
            {
                var res = EmoMessageBox.Show("Warning", Properties.Resources.STE_WARNING_CANCEL ?? string.Empty, Properties.Resources.STE_BUTTON_OK ?? string.Empty, null, 
                    Properties.Resources.STE_BUTTON_CANCEL ?? string.Empty, string.Empty,
                    Image.Warning, Input.Ok, TimeSpan.FromSeconds(30));

                if (res.SelectedInput != Input.Ok)
                    return;

                DialogResult = false;
            }
        }

        private void StoreGraphic()
        {
            DMSGraphics addedGraphic;

            string errorMsg;

            System.Drawing.Bitmap srcBitmap;
            try
            {
                // Loaded through System.Drawing; any failure reports the exception text and clears
                // SubmitInProgress so the user can try again.
                srcBitmap = new System.Drawing.Bitmap(FilePath);
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    // DialogResult is false once the user cancelled, so the error is skipped for a
                    // dialog that is already closing.
                    if (DialogResult != false)
                    {
                        EmoMessageBox.Show("Error", ($"{Properties.Resources.STE_ERROR_LOADING_BITMAP} {ex.Message}"), Properties.Resources.STE_BUTTON_OK ?? string.Empty, null,
                            Properties.Resources.STE_BUTTON_CANCEL ?? string.Empty, string.Empty,
                            Image.Error, Input.Ok, TimeSpan.FromSeconds(30));
                        SubmitInProgress = false;
                        OnPropertyChanged(string.Empty);
                    }
                });
                
                return;
            }
            
            try
            {
                // Example: if the converted graphic needs 300000 bytes and the DMS allows 262144,
                // it is rejected with the too-large message.
                addedGraphic = DMSGraphics.CreateFromBitmap(GraphicNumber, srcBitmap);

                if (addedGraphic.GetRequiredSizeBytes() > _maxGraphicSizeBytes)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (DialogResult != false)
                        {
                            EmoMessageBox.Show("Error", Properties.Resources.STE_ERROR_GRAPHIC_TOO_LARGE ?? string.Empty, Properties.Resources.STE_BUTTON_OK ?? string.Empty, null,
                                Properties.Resources.STE_BUTTON_CANCEL ?? string.Empty, string.Empty,
                                Image.Error, Input.Ok, TimeSpan.FromSeconds(30));
                            SubmitInProgress = false;
                            OnPropertyChanged(string.Empty);
                        }
                    });

                    return;
                }

            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    if (DialogResult != false)
                    {
                        EmoMessageBox.Show("Error", ($"{Properties.Resources.STE_ERROR_CONVERTING_BITMAP} {ex.Message}"), Properties.Resources.STE_BUTTON_OK ?? string.Empty, null,
                            Properties.Resources.STE_BUTTON_CANCEL ?? string.Empty, string.Empty,
                            Image.Error, Input.Ok, TimeSpan.FromSeconds(30));
                        SubmitInProgress = false;
                        OnPropertyChanged(string.Empty);
                    }
                });

                return;
            }

            // Index and Number are both set to the chosen graphic number.
            addedGraphic.Name = GraphicName;
            addedGraphic.Index = GraphicNumber;
            addedGraphic.Number = GraphicNumber;
            addedGraphic.TransparentEnabled = IsTransparent;
            // The transparent colour is sent only when IsTransparent is true, which also requires
            // a colour scheme.
            if (IsTransparent) 
                addedGraphic.TransparentColor = (DMSColor)TransparentColorInt;

            // The service is resolved through IoC; a null result is reported as an error instead
            // of failing later.
            var dmsSvc = IoC.GetInstance<IDMSControlService>();
            if (dmsSvc == null)
            {
                Dispatcher.Invoke(() =>
                {
                    if (DialogResult != false)
                    {
                        EmoMessageBox.Show("Error", Properties.Resources.STE_ERROR_NO_DMS_SERVICE ?? string.Empty, Properties.Resources.STE_BUTTON_OK ?? string.Empty, null,
                            Properties.Resources.STE_BUTTON_CANCEL ?? string.Empty, string.Empty,
                            Image.Error, Input.Ok, TimeSpan.FromSeconds(30));
                        SubmitInProgress = false;
                        OnPropertyChanged(string.Empty);
                    }
                });

                return;
            }

            // The logged-in user's name and guid go with the request.
            var userName = _workspace.Sdk.LoggedUser.Name;
            var userGuid = _workspace.Sdk.LoggedUser.Guid;
            var userInfo = new UserInfo { Name = userName, Guid = userGuid };

            // The call runs on the background thread; on failure errorMsg carries the service's
            // reason, appended to the localized error text.
            if (dmsSvc.AddGraphic(_dmsGuid, userInfo, addedGraphic, out errorMsg))
            {
                Dispatcher.Invoke(() =>
                {
                    // AddedGraphic is set before DialogResult = true closes the window, so the
                    // static ShowDialog can read it once the modal call returns.
                    AddedGraphic = addedGraphic;
                    DialogResult = true;
                    SubmitInProgress = false;
                    OnPropertyChanged(string.Empty);
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    if (DialogResult != false)
                    {
                        EmoMessageBox.Show("Error", (Properties.Resources.STE_ERROR_ADDING_GRAPHIC + " " + errorMsg), Properties.Resources.STE_BUTTON_OK ?? string.Empty, null,
                            Properties.Resources.STE_BUTTON_CANCEL ?? string.Empty, string.Empty,
                            Image.Error, Input.Ok, TimeSpan.FromSeconds(30));
                        SubmitInProgress = false;
                        OnPropertyChanged(string.Empty);
                    }
                });
            }
        }
        
        /// <summary>
        /// Runs on the UI thread through the dispatcher; it marks the load as running, rebuilds the
        /// free-number list from the DMS info, and sets the failure flag when the service or the
        /// DMS info is null or anything throws.
        /// </summary>
        private void LoadGraphicNumbers()
        {
            GraphicNumberLoadComplete = false;
            GraphicNumberLoadInProgress = true;
            OnPropertyChanged(string.Empty);

            GraphicNumberList.Clear();
            
            try
            {
                var dmsSvc = IoC.GetInstance<IDMSControlService>();
                if (dmsSvc != null)
                {
                    var dmsInfo = dmsSvc.GetDms(_dmsGuid);
                    if (dmsInfo != null)
                    {
                        //load graphic numbers from DMS info - no point for busy indicator with this
                        _maxGraphicNumber = dmsInfo.MaxStoredGraphics;
                        _maxGraphicSizeBytes = dmsInfo.MaxStoredGraphicSizeBytes;
                        _colorScheme = dmsInfo.Config.ColorScheme;

                        // Example: with MaxStoredGraphics 4 and stored numbers 1 and 3, the list
                        // becomes 2 and 4, and 2 is selected if nothing was chosen.
                        for (var i = 1; i <= _maxGraphicNumber; ++i)
                        {
                            var isUsed = false;
                            for (var j = 0; j < dmsInfo.StoredGraphics.Count; ++j)
                            {
                                if (dmsInfo.StoredGraphics[j].Number == i)
                                {
                                    isUsed = true;
                                    break;
                                }
                            }

                            if (isUsed == false)
                            {
                                GraphicNumberList.Add(new GraphicNumberListItem { Name = i.ToString(), Value = i });
                                if (_selectedGraphicNumber == -1)
                                {
                                    _selectedGraphicNumber = i;
                                }
                            }
                        }

                        // Finds the highest Index among stored graphics and adds one; stored
                        // indexes 5 and 2 give 6.
                        for (var j = 0; j < dmsInfo.StoredGraphics.Count; ++j)
                        {
                            if (dmsInfo.StoredGraphics[j].Index > _firstGraphicIndexAvailable)
                            {
                                _firstGraphicIndexAvailable = dmsInfo.StoredGraphics[j].Index;
                            }
                        }
                        _firstGraphicIndexAvailable++;

                        GraphicNumberLoadInProgress = false;
                        GraphicNumberLoadComplete = true;
                    }
                    else
                    {
                        // On failure the list stays empty and the number stays at its current
                        // value, so a first load that fails leaves CanSubmit false.
                        GraphicNumberLoadFailed = true;
                    }
                }
                else
                {
                    GraphicNumberLoadFailed = true;
                }
            }
            catch (Exception)
            {
                GraphicNumberLoadFailed = true;
            }
            // One notification after all flags and fields are updated refreshes every binding at
            // once.
            OnPropertyChanged(string.Empty);
        }

        private void LoadClassicColorList()
        {
            _classicColorList.Clear();
            // One list entry per DMSColor value, named by the enum member and carrying its integer
            // value.
            var values = Enum.GetValues(typeof(DMSColor));
            foreach (DMSColor entry in values)
            {
                _classicColorList.Add(new ClassicColorListItem
                {
                    Name = entry.ToString(),
                    Value = (int)entry
                });
            }
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
