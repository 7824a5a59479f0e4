using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight.CommandWpf;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Graphic;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Client.Listener;
using Lantedor.ITS.DMS.Client.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.Plugins.CommonEx.Extensions;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Workspace;
using DMSComms;
using DMSComms.Contracts;
using DMSComms.Graphics;
using DMSComms.MULTI;

namespace Lantedor.ITS.DMS.Client.Components
{
    /// <summary>
    /// Interaction logic for MessageEditor.xaml
    /// </summary>
    public partial class MessageEditor : INotifyPropertyChanged
    {
        private static readonly Logger Logger = Logger.CreateClassLogger(typeof (MessageEditor));

        #region Fields

        private static Workspace m_workspace;
        private readonly DMSInfo m_dms;
        private long m_lastPageTurnTimeMillis;
        private int m_currPage;
        private PageImage m_emptyPage;
        private bool m_isPageOff;
        private long m_pageOffUntilTimeMillis;
        private DispatcherTimer m_timer;
        private DispatcherTimer m_keyTimer;
        private readonly DMSLibraryMsg m_msg;
        private readonly CustomTagsReplacementListener m_displayCustomTagReplacementListener;
        private readonly IDMSControlService m_dmsControlService;
        private string m_messageSizeError;
        private bool m_isDirty;
        private MultiPageJustification m_multiVerticalAlignment;
        private MultiJustification m_multiHorizontalAlignment;
        private int m_multiPageTimeOnTenths;
        private int m_multiPageTimeOffTenths;
        private bool m_previewAllEnabled;
        private System.Windows.Media.Color m_messageColor;
        private System.Windows.Media.Color m_backgroundColor;
        private ImageCreatingMultiParseListener m_listener;
        private TextBox m_lastFocusedTextBox;
        private readonly IFontProvider m_fontProvider;
        private readonly IEnumerable<FontEntry> m_availableFonts;
        private ICommand m_tagInsertCommand;
        private ICommand m_optionSelectionCommand;

        #endregion

        /// <summary>
        /// Shows the message editor and optionally place it on a message collection
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="title"></param>
        /// <param name="dms"></param>
        /// <param name="msg"></param>
        /// <param name="showLibraryControls"></param>
        /// <param name="fontProvider"></param>
        /// <param name="availableFonts"></param>
        /// <param name="checkBlacklist"></param>
        /// <returns></returns>
        public static DMSLibraryMsg EditLibraryMessage(Workspace workspace, string title, DMSInfo dms, DMSLibraryMsg msg, bool showLibraryControls, IFontProvider fontProvider, IEnumerable<FontEntry> availableFonts, bool checkBlacklist = true)
        {
            // The workspace is held in a static field, so it is shared by every editor and
            // replaced by each call. CheckForBlackListed and tag insertion read whatever was set
            // last.
            m_workspace = workspace ?? throw new ArgumentNullException("workspace");
            var editor = new MessageEditor(dms, msg, showLibraryControls, fontProvider, availableFonts)
            {
                Owner = workspace.ActiveMonitor.Window,
                Title = title,
                DoBlackListCheck = checkBlacklist
            };
            var dialogResult = editor.ShowDialog();
            // Only an explicit false result gives null. A true result, or a null one, returns the
            // message built from the controls.
            if (dialogResult?.Equals(false) == true) return null;
            return editor.GetOutputMsg();
        }

        #region Properties

        /// <summary>
        /// Message menu items.
        /// </summary>
        public ReadOnlyCollection<ITagConfigurator> MenuItems { get; }

        /// <summary>
        /// Message menu items collection.
        /// </summary>
        public CollectionViewSource MenuCollection { get; set; }

        /// <summary>
        /// Current page vertical alignment
        /// </summary>
        public MultiPageJustification MultiVerticalAlignment
        {
            get
            {
                return m_multiVerticalAlignment;
            }
            set
            {
                if (value != m_multiVerticalAlignment)
                {
                    m_multiVerticalAlignment = value;
                    UpdatePreview();
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Current page horizontal alignment
        /// </summary>
        public MultiJustification MultiHorizontalAlignment
        {
            get
            {
                return m_multiHorizontalAlignment;
            }
            set
            {
                if (value != m_multiHorizontalAlignment)
                {
                    m_multiHorizontalAlignment = value;
                    UpdatePreview();
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Time in tenths of a second that the message will be turned on
        /// </summary>
        public int MultiPageTimeOnTenths
        {
            get
            {
                return m_multiPageTimeOnTenths;
            }
            set
            {
                if (value != m_multiPageTimeOnTenths)
                {
                    m_multiPageTimeOnTenths = value;
                    UpdatePreview();
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Time in tenths of a second that the message will be off
        /// </summary>
        public int MultiPageTimeOffTenths
        {
            get
            {
                return m_multiPageTimeOffTenths;
            }
            set
            {
                if (value != m_multiPageTimeOffTenths)
                {
                    m_multiPageTimeOffTenths = value;
                    UpdatePreview();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Message color, the default font color if there is no tag in the message
        /// </summary>
        public int MessageColorInt
        {
            get
            {
                return (int)DMSColorUtils.FromRGBColor(m_messageColor.R, m_messageColor.G, m_messageColor.B);
            }
            set
            {
                var newColor = ColorHelper.GetMediaColorFromDmsInt(value);

                // Comparing after conversion from the DMS int form keeps a round trip through the
                // colour combo box from rebuilding the preview.
                if (newColor == m_messageColor)
                {
                    return;
                }

                m_messageColor = newColor;
                UpdatePreview();
                // An empty name refreshes MessageColor and every other binding too.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Message color, the default font color if there is no tag in the message
        /// </summary>
        public System.Windows.Media.Color MessageColor
        {
            get
            {
                return m_messageColor;
            }
            set
            {
                if (value != m_messageColor)
                {
                    m_messageColor = value;
                    UpdatePreview();
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Message background color, the current screen color if there is no tag in the message
        /// </summary>
        public int BackgroundColorInt
        {
            get
            {
                return (int)DMSColorUtils.FromRGBColor(m_backgroundColor.R, m_backgroundColor.G, m_backgroundColor.B);
            }
            set
            {
                var newColor = ColorHelper.GetMediaColorFromDmsInt(value);

                if (newColor == m_backgroundColor)
                {
                    return;
                }

                m_backgroundColor = newColor;
                UpdatePreview();
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Message background color, the current screen color if there is no tag in the message
        /// </summary>
        public System.Windows.Media.Color BackgroundColor
        {
            get
            {
                return m_backgroundColor;
            }
            set
            {
                if (value != m_backgroundColor)
                {
                    m_backgroundColor = value;
                    UpdatePreview();
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Is this a 24 bit color display ?
        /// </summary>
        public bool Is24BitColor => m_dms.Config.ColorScheme == DmsGraphicType.color24bit;

        /// <summary>
        /// Is this a Classic color display ?
        /// </summary>
        public bool IsClassicColor => m_dms.Config.ColorScheme == DmsGraphicType.colorClassic;

        /// <summary>
        /// Is this a color display ?
        /// </summary>
        public bool IsColor => Is24BitColor || IsClassicColor;

        /// <summary>
        /// Is this a full matrix display ?
        /// </summary>
        public bool IsFullMatrix => m_dms.Config.SignType == SignType.FullMatrix;

        /// <summary>
        /// Are fonts present in this display ?
        /// </summary>
        /// <returns></returns>
        public bool HasFonts { get; private set; }

        /// <summary>
        /// Can we submit this message
        /// </summary>
        public bool CanSubmit
        {
            // HasErrors and HasFonts raise no change notice. The OK button binding re-reads this
            // only when PropertyChanged is raised with an empty name.
            get
            {
                return HasFonts && !HasErrors;
            }
        }

        /// <summary>
        /// Controls whether or not the graphics UI should be shown.
        /// </summary>
        public bool ShowGraphicsEditing
        {
            get
            {
                // A null StoredGraphics compares as false and hides the graphics controls.
                return IsFullMatrix && m_dms.StoredGraphics?.Count > 0;
            }
        }

        /// <summary>
        /// Flag to indicate if blacklisted phrases are not allowed in messages.
        /// </summary>
        public bool DoBlackListCheck { get; set; }

        /// <summary>
        /// Stores a message size error message so that ShowError can be called consistently, after page updates.
        /// </summary>
        public string MessageSizeError
        {
            get
            {
                return m_messageSizeError;
            }
            set
            {
                if (value != m_messageSizeError)
                {
                    m_messageSizeError = value;
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// A list of all the graphics on page #1.
        /// </summary>
        public ObservableCollection<PageGraphic> Page1GraphicsList
        {
            get
            {
                return GetGraphicsList(0);
            }
        }

        /// <summary>
        /// A list of all the graphics on page #2.
        /// </summary>
        public ObservableCollection<PageGraphic> Page2GraphicsList
        {
            get
            {
                return GetGraphicsList(1);
            }
        }

        /// <summary>
        /// A list of all the graphics on page #3.
        /// </summary>
        public ObservableCollection<PageGraphic> Page3GraphicsList
        {
            get
            {
                return GetGraphicsList(2);
            }
        }

        /// <summary>
        /// Checks if the time between keypress is lesser than 400ms to see if user is still typing
        /// </summary>
        private DateTime m_lastKeyPress = DateTime.MinValue;

        /// <summary>
        /// Determine if page preview should be updated or not
        /// </summary>
        public bool PreviewAllEnabled
        {
            get
            {
                return m_previewAllEnabled;
            }
            set
            {
                // This raises no PropertyChanged. Turning it off stops the cycle and shows the
                // selected tab's page again; before the timer exists, only the flag is stored.
                if (value == m_previewAllEnabled)
                {
                    return;
                }
                m_previewAllEnabled = value;
                if (m_timer != null)
                {
                    m_timer.IsEnabled = value;
                    if (!m_previewAllEnabled)
                    {
                        UpdatePreview();
                    }
                }
            }
        }

        /// <summary>
        /// Get a list of all the PageGraphics that are on a certain page.
        /// Useful to display the items in the listview specific to each page.
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        private ObservableCollection<PageGraphic> GetGraphicsList(int pageNumber)
        {
            // A new collection is built on every read. Changes to m_graphics show only after a
            // property change is raised, and edits to the returned collection never reach
            // m_graphics.
            var retval = new ObservableCollection<PageGraphic>();

            foreach (PageGraphic pageGraphic in m_graphics)
            {
                if (pageGraphic.PageNumber == pageNumber)
                {
                    retval.Add(pageGraphic);
                }
            }

            return retval;
        }

        /// <summary>
        /// Pages for the preview timer
        /// </summary>
        private List<PageImage> m_pages = new List<PageImage>();

        /// <summary>
        /// If there is an error preventing the message from being edited.
        /// </summary>
        public bool HasMessageSizeError
        {
            get
            {
                return !string.IsNullOrWhiteSpace(MessageSizeError);
            }
        }

        /// <summary>
        /// Final result of the multi string
        /// </summary>
        /// <returns></returns>
        public DMSLibraryMsg GetOutputMsg()
        {
            // The caller's DMSLibraryMsg is filled in place and returned, not copied.
            // CheckForBlackListed calls this as well, so name, message, priority, rank and
            // category are written to that object on every OK press, even when the dialog then
            // stays open or is later cancelled.
            var result = m_msg;

            var multiOut = GetMultiFromControls();

            //RAW-512: generate a name for the message based on its content if possible
            var name = "Empty";
            // With the name box empty and some content, the name is the plain text cut to 18
            // characters and trimmed. For example, plain text "ROAD CLOSED AHEAD DETOUR" gives
            // "ROAD CLOSED AHEAD". An empty box with no content gives "Empty".
            if (string.IsNullOrEmpty(MessageName.Text) && multiOut?.Trim().Length > 0)
            {
                name = MultiUtils.MultiToPlainText(multiOut).Trim();
                if (name.Length > 18)
                {
                    name = name.Substring(0,18).Trim(); //SignsMsgEx::PreviewItem maximum name length is 20 characters - even with truncate ON, a 20 char name breaks preview
                }
            }
            else
            {
                name = string.IsNullOrEmpty(MessageName.Text) ? name : MessageName.Text.Trim();
            }

            result.Name = name;
            // The sent message always gets priority 100; the Priority check box sets only the
            // library entry's flag.
            result.Msg = new DMSMessage(multiOut, false, "LANTEDOR ITS")
            {
                BeaconsActive = BeaconsEnabled.IsChecked.GetValueOrDefault(),
                Priority = 100
            };

            result.Priority = IsPriority.IsChecked.GetValueOrDefault();
            result.Rank = (int)Rank.Value;
            result.Category = Category.Text;

            return result;
        }

        /// <summary>
        /// Does the message editor has errors
        /// </summary>
        public bool HasErrors { get; set; }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// HasErrors is also set by size and page errors, so this blacklist text is returned for
        /// those as well. An empty property name gives no errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !HasErrors)
            {
                return new List<string>();
            }

            return new List<string> { "Black listed phrases." };
        }

        #region Classic Color Listing
        /// <summary>
        /// Holds the list of MUTLI classic colors.
        /// </summary>
        public ObservableCollection<ClassicColorListItem> ClassicColorList { get; } = new ObservableCollection<ClassicColorListItem>();

        /// <summary>
        /// The individual entities of the classic color list.
        /// </summary>
        public class ClassicColorListItem
        {
            /// <summary>
            /// Name of the color.
            /// </summary>
            public string Name { get; set; }

            public System.Windows.Media.Color Color => ColorHelper.GetMediaColorFromDmsInt(Value);

            public int Value { get; set; }
        }
        #endregion

        #endregion

        private MessageEditor(DMSInfo dms, DMSLibraryMsg msg, bool showLibraryControls, IFontProvider fontProvider, IEnumerable<FontEntry> availableFonts)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window from the start.
            DataContext = this;

            m_dms = dms;
            m_msg = msg;
            m_emptyPage = PageImageHelper.CreateEmptyPage(dms.Config);
            // This is null when the registered MultiParseListener is not a
            // CustomTagsReplacementListener, and InitializeConfiguration then stops early.
            m_displayCustomTagReplacementListener = IoC.GetInstance<MultiParseListener>() as CustomTagsReplacementListener;

            var configurators = IoC.GetInstance<ITagConfiguratorManager>().TagConfigurators;
            MenuItems = new ReadOnlyCollection<ITagConfigurator>(configurators);
            MenuCollection = new CollectionViewSource
            {
                Source = MenuItems
            };

            // Sorting applies to the view only; MenuItems keeps the configurators' order.
            MenuCollection.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            // Backing fields, not the properties, are set up to InitializeComponent. The setters
            // call UpdatePreview, which needs the controls and the listeners that are created
            // later.
            var horizontalAlignment = GetHorizontalAlignment(msg.Msg.Multi);
            m_multiHorizontalAlignment = horizontalAlignment == MultiJustification.Invalid ? dms.Config.DefaultJustification : horizontalAlignment;

            var verticalAlignment = GetVerticalAlignment(msg.Msg.Multi);
            m_multiVerticalAlignment = verticalAlignment == MultiPageJustification.Invalid ? dms.Config.DefaultAlignment : verticalAlignment;

            LoadClassicColorList();
            System.Windows.Media.Color messageColor;
            m_messageColor = GetMessageColor(msg.Msg.Multi, out messageColor) ? messageColor : ColorHelper.GetMediaColorFromDmsColor(m_dms.Config.DefaultFontColor);

            System.Windows.Media.Color backgroundColor;
            m_backgroundColor = GetBackgroundColor(msg.Msg.Multi, out backgroundColor) ? backgroundColor : ColorHelper.GetMediaColorFromDmsColor(m_dms.Config.DefaultBackgroundColor);

            m_multiPageTimeOnTenths = dms.Config.PageOnTime;
            m_multiPageTimeOffTenths = dms.Config.PageOffTime;

            InitializeComponent();

            m_dmsControlService = IoC.GetInstance<IDMSControlService>();
            m_fontProvider = fontProvider;
            m_availableFonts = availableFonts;

            InitializeConfiguration(dms, msg, showLibraryControls);

            // This runs after the text fields are filled, so a tab beyond MaxPages that holds
            // loaded text stays visible and the too-many-pages error shows at once.
            CheckTabVisibility();
        }

        /// <summary>
        /// Returns true when a page the sign cannot show (beyond Config.MaxPages) holds text, and
        /// false otherwise. Empty surplus tabs are hidden and are never shown again here. Page 3 is
        /// checked first; if it holds text, page 2 is not checked. A MaxPages below 2 is handled
        /// like 1. Example: with MaxPages 1, an empty page 3 and text on page 2, page 3 is hidden,
        /// page 2 stays visible and true is returned.
        /// </summary>
        private bool CheckTabVisibility()
        {
            // Hiding extra pages when is not needed
            int maxPages = m_dms.Config.MaxPages;

            if (maxPages >= 3)
            {
                return false;
            }

            if (!CheckTab(Page3Tab))
            {
                return true;
            }

            if (maxPages >= 2)
            {
                return false;
            }

            return !CheckTab(Page2Tab);
        }

        /// <summary>
        /// Walks the tab content as nested in the XAML: ScrollViewer, GroupBox, Grid, then the
        /// first child Grid, which is the page text grid. Changing that nesting makes the casts
        /// throw. A throw is logged and returns false, which CheckTabVisibility counts as a page
        /// error without setting MessageSizeError, so UpdatePreview stops with no message. This
        /// method never clears an error; UpdatePreview does that after a full rebuild.
        /// </summary>
        private bool CheckTab(ContentControl tab)
        {
            bool retValue = false;

            try
            {
                var pageGrid = (Grid)((GroupBox)((ScrollViewer)tab.Content).Content).Content;
                var grid = pageGrid.Children.OfType<Grid>().FirstOrDefault();

                var controlList = grid?.Children.OfType<TextLine>()
                                    ?? new List<TextLine>();

                if (!controlList.Any(x => !string.IsNullOrEmpty(x.Text)))
                {
                    tab.Visibility = Visibility.Hidden;
                    retValue = true;
                }
                else
                {
                    MessageSizeError = Properties.Resources.STE_MESSAGE_TOO_MANY_PAGES;
                    ShowError(true);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex, "CheckTab failed to properly work.");
            }

            return retValue;
        }

        /// <summary>
        /// Get the current message color. Or the default if no tag found
        /// </summary>
        /// <param name="msgMulti"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private static bool GetMessageColor(string msgMulti, out System.Windows.Media.Color color)
        {
            var retval = false;
            color = ColorHelper.GetMediaColorFromDmsColor(DMSColor.Color24White);
            try
            {
                if (MultiHasTag(MultiConstants.TAG_COLOR_FOREGROUND, msgMulti, out var fullTag))
                {
                    if (fullTag.Contains(","))
                    {
                        // Substring(3, Length - 4) drops the '[', two tag characters and the
                        // closing ']', so a two-character tag name is assumed. For example,
                        // "[xy255,128,0]" yields "255,128,0". A part above 255 or with non-digits
                        // makes Convert.ToByte throw; the empty catch turns that into false, and
                        // the caller uses the sign default.
                        var split = fullTag.Substring(3, fullTag.Length - 4).Split(',');

                        // Fewer than three parts still return true, with the white set above.
                        if (split.Length >= 3)
                        {
                            var r = Convert.ToByte(split[0], 10);
                            var g = Convert.ToByte(split[1], 10);
                            var b = Convert.ToByte(split[2], 10);
                            color = System.Windows.Media.Color.FromRgb(r, g, b);
                        }
                    }
                    else
                    {
                        var dmsColor = DMSColorUtils.FromSimpleColor(Convert.ToInt32(fullTag.Substring(3, fullTag.Length - 4)), DMSColor.Color24White);
                        color = ColorHelper.GetMediaColorFromDmsColor(dmsColor);
                    }

                    retval = true;
                }
            }
            //ReSharper disable once EmptyGeneralCatchClause
            catch (Exception) { }
            return retval;
        }

        public bool CheckForBlackListed()
        {
            bool retVal = false;
            if (DoBlackListCheck)
            {
                HasErrors = m_dmsControlService.CheckBlackListed(m_dms.Config.PluginGuid, GetOutputMsg());
                if (HasErrors)
                {
                    var handler = ErrorsChanged;
                    handler?.Invoke(this, new DataErrorsChangedEventArgs("page1Text"));

                    // Alert the user
                    m_workspace.Sdk.ActionManager.SendMessage(m_workspace.Sdk.LoggedUser.Guid, "The message contains one or more blacklisted phrase(s). Please change the message.");
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Get the current message background color. Or the default if no tag found
        /// </summary>
        /// <param name="msgMulti"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private static bool GetBackgroundColor(string msgMulti, out System.Windows.Media.Color color)
        {
            var retval = false;
            color = ColorHelper.GetMediaColorFromDmsColor(DMSColor.Color24Black);
            try
            {
                // The page background tag takes precedence, and the other background tag is read
                // only when it is absent. Only the first occurrence of either is used.
                var containsPageBg = MultiHasTag(MultiConstants.TAG_PAGE_COLOR_BACKGROUND, msgMulti, out string fullTag);
                if (!containsPageBg)
                {
                    containsPageBg = MultiHasTag(MultiConstants.TAG_COLOR_BACKGROUND, msgMulti, out fullTag);
                }

                if (containsPageBg)
                {
                    if (fullTag.Contains(","))
                    {
                        var split = fullTag.Substring(3, fullTag.Length - 4).Split(',');

                        // Fewer than three parts still return true, with the black set above.
                        if (split.Length >= 3)
                        {
                            var r = Convert.ToByte(split[0], 10);
                            var g = Convert.ToByte(split[1], 10);
                            var b = Convert.ToByte(split[2], 10);
                            color = System.Windows.Media.Color.FromRgb(r, g, b);
                        }
                    }
                    else
                    {
                        var dmsColor = DMSColorUtils.FromSimpleColor(Convert.ToInt32(fullTag.Substring(3, fullTag.Length - 4)), DMSColor.Color24White);
                        color = ColorHelper.GetMediaColorFromDmsColor(dmsColor);
                    }

                    retval = true;
                }
            }
            //ReSharper disable once EmptyGeneralCatchClause
            catch (Exception) { }
            return retval;
        }

        /// <summary>
        /// Determines horizontal alignment from a multi string.
        /// </summary>
        private static MultiJustification GetHorizontalAlignment(string msgMulti)
        {
            var val = GetEnumInt(MultiConstants.TAG_LINE_JUSTIFY, msgMulti);
            // -1 means no tag or a non-numeric value. Any other integer is cast as it is, and
            // GetJustificationRadioButton returns null for a value it does not list.
            if (val != -1)
            {
                return (MultiJustification)val;
            }
            return MultiJustification.Invalid;
        }

        /// <summary>
        /// Finds the given multi tag from the entire "multi" field and then extracts the int value associated with it
        /// </summary>
        /// <param name="multiTag"></param>
        /// <param name="msgMulti"></param>
        /// <returns></returns>
        private static int GetEnumInt(string multiTag, string msgMulti)
        {
            int ret = -1;
            if (MultiHasTag(multiTag, msgMulti, out var fullTag))
            {
                ret = GetTagInt(multiTag, fullTag);
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the int from a multi tag string (Example: Tag is [np], returns 100)
        /// </summary>
        private static int GetTagInt(string multiTag, string fullTag)
        {
            int ret = -1;
            // The value is whatever lies between the tag name and the last character. Example: tag
            // "xy" in "[xy3]" gives tagStart 1 + 2 = 3 and length 5 - 3 - 1 = 1, so "3". A
            // non-numeric value gives -1, the same result as a missing tag.
            var tagStart = fullTag.IndexOf(multiTag, StringComparison.Ordinal) + multiTag.Length;
            if (int.TryParse(fullTag.Substring(tagStart, fullTag.Length - tagStart - 1), out int parsedInt))
            {
                ret = parsedInt;
            }

            return ret;
        }

        /// <summary>
        /// Determines if a tag exists, and returns that full tag as a string
        /// </summary>
        private static bool MultiHasTag(string multiTag, string msgMulti, out string fullTag)
        {
            bool ret = false;
            fullTag = null;
            // This is a plain substring match. The first occurrence anywhere counts, including one
            // inside message text or inside a longer tag. The tag is taken to sit right after a
            // '['. When it starts the string, or no ']' follows it, IndexOf or Substring throws.
            // GetMessageColor and GetBackgroundColor catch that; GetEnumInt does not. A null MULTI
            // also throws.
            if (msgMulti.Contains(multiTag))
            {
                ret = true;
                var start = msgMulti.IndexOf(multiTag, StringComparison.Ordinal) - 1;
                var end = msgMulti.IndexOf(']', start);
                fullTag = msgMulti.Substring(start, end - start + 1);
            }
            return ret;
        }

        /// <summary>
        /// Determines vertical alignment from a multi string1
        /// </summary>
        private static MultiPageJustification GetVerticalAlignment(string msgMulti)
        {
            var val = GetEnumInt(MultiConstants.TAG_PAGE_JUSTIFY, msgMulti);
            // As for justification, only -1 counts as absent; GetAlignmentRadioButton throws for
            // an unlisted value.
            if (val != -1)
            {
                return (MultiPageJustification)val;
            }
            return MultiPageJustification.Invalid;
        }

        private void InitializeConfiguration(DMSInfo dms, DMSLibraryMsg msg, bool showLibraryControls)
        {
            var configuration = dms.Config;

            // Without a sign font, the dialog opens with no text lines, no preview timers and
            // HasFonts still false, so CanSubmit keeps OK disabled. The same holds when the
            // listener below is missing. Later UpdatePreview calls then cannot rebuild the
            // preview.
            if (dms.Font == null) { return; }

            var multi = msg.Msg.Multi;
            if (m_displayCustomTagReplacementListener == null)
            {
                Logger.TraceError("Error getting CustomTagReplacementListener");
                return;
            }

            var defaultColor = DMSColorUtils.FromRGBColor(m_messageColor.R, m_messageColor.G, m_messageColor.B);
            // Custom tags are replaced only in the copy fed to the image listener. The formatting
            // parse below reads the raw MULTI, so the text fields show custom tags as stored.
            var tagReplacedMultiString = m_displayCustomTagReplacementListener.ReplaceCustomTags(msg.Msg.Multi, defaultColor);

            var multiParams = MultiParamsHelper.Create(dms.Config);

            var formattingParseListener = new EditorFormattingParseListener(dms.Font.Info.FontIndex, dms.Config.PageOnTime, dms.Config.PageOffTime);

            var multiParser = new MultiParser
            {
                Listeners = { formattingParseListener }
            };
            // This pass supplies the text per page, the graphics and the page times used further
            // down.
            multiParser.Parse(multi);

            m_listener = new ImageCreatingMultiParseListener(configuration.HeightPixels, configuration.WidthPixels, m_fontProvider, multiParams, dms.Config.HasBeacons, msg.Msg.BeaconsActive, configuration.AspectRatio, configuration.BeaconColor, configuration.FrameColor)
            {
                StoredGraphics = dms.StoredGraphics,
                GridSizePixels = configuration.GridSizePixels,
                PixelType = configuration.PixelShape
            };

            // The parser is reused. Clearing it first keeps the formatting listener from receiving
            // the second pass, whose custom tags are already replaced.
            multiParser.Listeners.Clear();
            multiParser.Listeners.Add(m_listener);

            multiParser.Parse(MultiUtils.ReplaceHiddenChars(tagReplacedMultiString));

            // Page times found in the message replace the sign defaults set in the constructor.
            // Backing fields are written so the setters do not rebuild the preview in the middle
            // of setup.
            m_multiPageTimeOnTenths = formattingParseListener.PageOnTime;
            m_multiPageTimeOffTenths = formattingParseListener.PageOffTime;

            // Populate list of graphics elements
            m_graphics.Clear();
            m_graphics.AddRange(formattingParseListener.Graphics);
            // Sorting uses PageGraphic's own comparison and fixes the order of the graphic tags
            // that GetGraphicsMulti writes.
            m_graphics.Sort();

            // setting the graphic name for the preview (Backwards compatible with Firmware that doesn't support native graphics with name).
            foreach (PageGraphic pageGraphic in m_graphics)
            {
                // The first stored graphic with the same number names the entry; an unmatched
                // graphic keeps its parsed name.
                foreach (DMSGraphics storedGraphic in dms.StoredGraphics)
                {
                    if (storedGraphic.Number == pageGraphic.GraphicNumber)
                    {
                        pageGraphic.GraphicName = storedGraphic.Name;
                        break;
                    }
                }
            }

            // The preview of page 0 below needs CreatePageImages to return at least one page.
            m_pages = m_listener.GetGraphicMessage().CreatePageImages();
            var pages = formattingParseListener.Pages;

            // Show default page in preview
            PreviewPage(m_pages[0]);

            // Timer to update the preview from time to time
            m_timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };

            m_keyTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100),                
            };                     

            // The timer is started and then disabled at once unless "Preview all pages" is on;
            // PreviewAllEnabled toggles it later. With 500 ms ticks, a page turn lands up to 500
            // ms late: an on-time of 25 tenths shows a page for 2.5 to 3 s.
            m_timer.Tick += UpdatePreview;
            m_timer.Start();
            m_timer.IsEnabled = m_previewAllEnabled;

            m_keyTimer.Tick += CheckKeyUpdate;
            m_keyTimer.Start();
            
            if (dms.Config.HasBeacons)
            {
                BeaconsEnabled.Visibility = Visibility.Visible;
                BeaconsEnabled.IsChecked = msg.Msg.BeaconsActive;
            }

            MessageName.Text = msg.Name;
            Rank.Value = msg.Rank;
            Category.Text = msg.Category;

            // Hidden library controls are still read by GetOutputMsg, which then keeps the values
            // loaded here.
            GrpLibControls.Visibility = showLibraryControls ? Visibility.Visible : Visibility.Collapsed;

            IsPriority.IsChecked = msg.Priority;

            UpdateLayout();
            // The properties already hold these values, so the Checked handlers usually see no
            // change and skip UpdatePreview. A value that maps to another button's value (Invalid
            // to Left, or Invalid or Default to Top) does change the property, and the preview is
            // then rebuilt before the text fields below exist.
            SetupRadioButtons();
            InitializeTextEntryFields(m_dmsControlService, dms, configuration ,pages);
            OnPropertyChanged(string.Empty); // Trigger binding updates
        }

        private void InitializeTextEntryFields(IDMSControlService service, DMSInfo dms, DMSConfiguration config, IList<IList<AttributedText>> messagePages)
        {
            var numRows = ComputeNumTextRows(dms, m_availableFonts);

            // Set up message tab grids with text box's
            AddTextLinesToGrid(Page1TextGrid, numRows, m_availableFonts);
            AddTextLinesToGrid(Page2TextGrid, numRows, m_availableFonts);
            AddTextLinesToGrid(Page3TextGrid, numRows, m_availableFonts);

            // Focus the first text box of page 1
            var textBox = GetFirstTextBox(Page1TextGrid);
            textBox?.Focus();

            PopulateTextLines(messagePages);
        }

        /// <summary>
        /// The smallest font height at or below 7 sets the row height. Its line spacing is used
        /// when Config.UseFontCharSpacing is on; with no such font, 7 and 1 stay. Example:
        /// HeightPixels 32, font height 7 and spacing 2 give 32 / 9 = 3 rows, remainder 5. A sign
        /// default font of height 5 or less adds a fourth row. LimitRowsPerPage then caps the count
        /// at MaxRowsPerPage.
        /// </summary>
        private int ComputeNumTextRows(DMSInfo dms, IEnumerable<FontEntry> fontEntries)
        {
            int maxRows = 7;
            var lineSpacing = 1;
         
            foreach (var fontEntry in fontEntries)
            {
                if (fontEntry.FontHeight <= maxRows)
                {
                    maxRows = fontEntry.FontHeight;
                    lineSpacing = fontEntry.FontLineSpacing;
                }
            }

            var interlineSpacing = dms.Config.InterLineSpacing;
            if (dms.Config.UseFontCharSpacing)
            {
                interlineSpacing = lineSpacing;
            }

            var height = dms.Config.HeightPixels;
          
            var numRows = height / (maxRows + interlineSpacing);
            // The remainder is compared with the sign default font height, not with the row height
            // used for the division.
            if (dms.Config.HeightPixels % (maxRows + interlineSpacing) >= dms.Font.Info.FontHeight) // Spans over a full row
            {
                numRows++;
            }
            if (dms.Config.LimitRowsPerPage && numRows > dms.Config.MaxRowsPerPage)
            {
                numRows = dms.Config.MaxRowsPerPage;
            }

            return numRows;
        }

        private void PopulateTextLines(IList<IList<AttributedText>> messagePages)
        {
            int selTab = 0;
            foreach (var page in messagePages)
            {
                Grid textGrid = GetTextGrid(selTab++);

                int row = 0;
                foreach (var line in page)
                {
                    if (textGrid.Children.Count > row)
                    {
                        // The child index equals the row because AddTextLinesToGrid adds exactly
                        // one TextLine per row, in order. Parsed lines beyond the rows built for a
                        // page are dropped.
                        var textLine = textGrid.Children[row] as TextLine;
                        if (textLine != null)
                        {
                            textLine.Text = line.Text;
                            textLine.SelectedFontIndex = line.FontIndex;
                        }                        
                    }
                    row++;
                }                
            }
        }

        /// <summary>
        /// Any index other than 1 or 2, including negative values and 3 or more, gives page 1's
        /// grid.
        /// </summary>
        private Grid GetTextGrid(int selTab)
        {
            switch (selTab)
            {
                case 1:
                    return Page2TextGrid;
                case 2:
                    return Page3TextGrid;

                default:
                    return Page1TextGrid;
            }
        }

        /// <summary>
        /// Get the first text box from the grid
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        private TextBox GetFirstTextBox(Grid grid)
        {
            foreach (var child in grid.Children)
            {
                var textLine = child as TextLine;
                if (textLine != null)
                {
                    return textLine.MessageText;
                }
            }

            return null;
        }

        /// <summary>
        /// Add a line of text to the grid
        /// </summary>
        private void AddTextLinesToGrid(Grid grid, int numRows, IEnumerable<FontEntry> fontEntries)
        {
            // ToDictionary throws on a repeated FontIndex, so font entries must have distinct
            // indexes.
            var fontDictionary = fontEntries.Any()
                ? fontEntries.ToDictionary(x => x.FontIndex, y => y)
                : new Dictionary<int, FontEntry>();

            var configuration = m_dms.Config;
            // This is recomputed on each of the three calls with the same inputs. A sign without
            // font support counts as having fonts.
            HasFonts = !configuration.SupportsFont || fontEntries.Any();

            for (int i = 0; i < numRows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var line = new TextLine(i, m_dms.Font.Info)
                {
                    IsFontSupported = configuration.SupportsFont,
                    SelectedFont = configuration.SupportsFont ? fontDictionary.GetValueOrDefault(m_dms.Font.Info.FontIndex) : null,                                       
                };

                line.FontSelectionChanged += OnTextLineFontChange;
                line.MessageTextGotFocus += OnTextEntryGotFocus;
                line.MessageTextKeyUp += OnKeyUp;
                line.MessageTextKeyDown += OnKeyDown;

                if (configuration.SupportsFont)
                {
                    line.SetAvailableFonts(fontEntries);
                }
                else
                {
                    // Without font support, each line offers only the provider's default font.
                    line.SetAvailableFonts(new List<FontEntry>{m_fontProvider.GetDefaultFont().Info});
                }

                grid.Children.Add(line);
                Grid.SetRow(line, i);
                Grid.SetColumn(line, 0);
            }
        }

        /// <summary>
        /// To check if the key is still been pressed after keypress is updated
        /// </summary>
        private void CheckKeyUpdate(object sender, EventArgs e)
        {
            // With the 100 ms key timer and a 400 ms quiet period, the preview rebuilds 400 to 500
            // ms after the last key up, once per burst of typing.
            if (DateTime.Now - m_lastKeyPress >= TimeSpan.FromMilliseconds(400))
            {
                if (m_isDirty) // True if text is different from displayed text
                {
                    m_isDirty = false;
                    UpdatePreview();
                }
            }
        }

        /// <summary>
        /// Returns the correct alignment radio button for the MultiJustification enum value passed in.
        /// </summary>
        private RadioButton GetJustificationRadioButton(MultiJustification justification)
        {
            switch (justification)
            {
                case MultiJustification.Left:
                case MultiJustification.Invalid:
                    return LeftJustificationRadio;
                case MultiJustification.Center:
                    return CenterJustificationRadio;
                case MultiJustification.Right:
                    return RightJustificationRadio;
            }
            // A valid value with no radio button, such as full justification, checks none.
            return null;
        }

        /// <summary>
        /// Returns the correct alignment radio button for the MultiPageJustification enum value passed in.
        /// </summary>
        private RadioButton GetAlignmentRadioButton(MultiPageJustification alignment)
        {
            switch (alignment)
            {
                case MultiPageJustification.Top:
                case MultiPageJustification.Invalid:
                case MultiPageJustification.Default:
                    return TopAlignmentRadio;
                case MultiPageJustification.Middle:
                    return MiddleAlignmentRadio;
                case MultiPageJustification.Bottom:
                    return BottomAlignmentRadio;
            }
            throw new ArgumentOutOfRangeException(nameof(alignment));
        }

        /// <summary>
        /// Sets the alignment and justification radio button based on multi string
        /// </summary>
        private void SetupRadioButtons()
        {
            var justificationRadio = GetJustificationRadioButton(MultiHorizontalAlignment);
            if (justificationRadio != null)
            {
                justificationRadio.IsChecked = true;
            }
            GetAlignmentRadioButton(MultiVerticalAlignment).IsChecked = true;
        }

        /// <summary>
        /// Update preview images
        /// </summary>
        /// <param name="pageImage"></param>
        private void PreviewPage(PageImage pageImage)
        {
            try
            {
                var bi = new BitmapImage();
                using (MemoryStream ms = new MemoryStream())
                {
                    pageImage.Image.Save(ms, ImageFormat.Bmp);
                    // Save leaves the stream at its end, so it is rewound before decoding.
                    ms.Position = 0;
                    bi.BeginInit();

                    // OnLoad reads the whole stream inside EndInit, so the image outlives the
                    // disposed MemoryStream; Freeze makes it immutable.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = ms;
                    bi.EndInit();
                    bi.Freeze();
                }
                Preview.Source = bi;
            }
            catch (Exception ex)
            {
                Logger.TraceError("Error during preview page: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// When pressing a key down
        /// To show latest keypress time as well as navigating between final lines
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            m_lastKeyPress = DateTime.Now;
            // Pushing back the page-turn time keeps the preview-all cycle on the same page while
            // typing.
            m_lastPageTurnTimeMillis = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            if (e.Key == Key.Return)
            {
                var txtbox = sender as TextBox;
                var grid = txtbox?.Parent as Grid;
                var textLine = grid?.Parent as TextLine;
                var lineIndex = textLine?.Index;

                if (lineIndex != null)
                {
                    int index = (int)lineIndex;
                    // m_currPage is the page in the preview, which the preview-all timer advances.
                    // It equals the selected tab only until the timer next turns the page after an
                    // UpdatePreview.
                    Grid selGrid = GetTextGrid(m_currPage);
                    // Set focus on next text box
                    if (index + 1 < selGrid.Children.Count)
                    {
                        var nextTextLine = selGrid.Children[index + 1] as TextLine;

                        // ReSharper disable once PossibleNullReferenceException
                        if (nextTextLine != null && textLine.Visibility == Visibility.Visible)
                        {
                            // Focus moves after the current key event finishes, not inside this
                            // handler.
                            Dispatcher.InvokeAsync(() => nextTextLine.MessageText.Focus());
                        }
                    }
                }

                // Return is marked handled whether or not a next line exists.
                e.Handled = true;
            }
        }

        /// <summary>
        /// When pressing a key up
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            m_lastKeyPress = DateTime.Now;
            m_isDirty = true; //Text has changed
            m_lastPageTurnTimeMillis = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        private void OnTextEntryGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                m_lastFocusedTextBox = sender as TextBox;
            }
        }

        /// <summary>
        /// When changing font selection
        /// </summary>
        private void OnTextLineFontChange(object sender, EventArgs e)
        {
            UpdatePreview();
        }

        private TextBox GetFocusedTextbox(int selTab)
        {
            // The last focused box wins even if it sits on another tab; selTab matters only before
            // any box has had focus.
            if (m_lastFocusedTextBox != null)
            {
                return m_lastFocusedTextBox;
            }
            var grid = GetTextGrid(selTab);
            return GetFirstTextBox(grid);
        }

        /// <summary>
        /// Get Multi string form data input
        /// </summary>
        /// <returns></returns>
        private string GetMultiFromControls()
        {
            // Foreground color tag based on the color scheme of the DMS
            var multiColorTag = string.Empty;
            // Colour tags are emitted only for colour signs; monochrome signs get none. 24-bit
            // signs get R,G,B, and classic signs get a simple colour number from ToSimpleColor.
            if (m_dms.Config.ColorScheme == DmsGraphicType.color24bit) { multiColorTag = $"[{MultiConstants.TAG_COLOR_FOREGROUND}{m_messageColor.R},{m_messageColor.G},{m_messageColor.B}]"; }
            else if (m_dms.Config.ColorScheme == DmsGraphicType.colorClassic)
            {
                var dmsColor = DMSColorUtils.FromRGBColor(m_messageColor.R, m_messageColor.G, m_messageColor.B);
                multiColorTag = $"[{MultiConstants.TAG_COLOR_FOREGROUND}{DMSColorUtils.ToSimpleColor(dmsColor, 2)}]";
            }

            // Background color tag based on the color scheme of the DMS
            var multiBackgroundTag = string.Empty;
            if (m_dms.Config.ColorScheme == DmsGraphicType.color24bit) { multiBackgroundTag = $"[{MultiConstants.TAG_COLOR_BACKGROUND}{m_backgroundColor.R},{m_backgroundColor.G},{m_backgroundColor.B}]"; }
            else if (m_dms.Config.ColorScheme == DmsGraphicType.colorClassic)
            {
                var dmsColor = DMSColorUtils.FromRGBColor(m_backgroundColor.R, m_backgroundColor.G, m_backgroundColor.B);
                multiBackgroundTag = $"[{MultiConstants.TAG_COLOR_BACKGROUND}{DMSColorUtils.ToSimpleColor(dmsColor, 0)}]";
            }


            var multiPageAlignment = $"[{MultiConstants.TAG_PAGE_JUSTIFY}{(int)MultiVerticalAlignment}]";
            var multiJustification = $"[{MultiConstants.TAG_LINE_JUSTIFY}{(int)MultiHorizontalAlignment}]";

            // For on 30 and off 5 tenths, this gives "[pt30o5]".
            var multiPageTime = $"[pt{MultiPageTimeOnTenths}o{MultiPageTimeOffTenths}]";

            var lineBreak = "[" + MultiConstants.TAG_NEW_LINE + "]";
            // An explicit spacing value goes into the new-line tag only when the sign's own
            // InterLineSpacing is used. With font spacing, the plain tag is kept.
            if (m_dms?.Config?.InterLineSpacing >= 0 && !m_dms.Config.UseFontCharSpacing)
            {
                lineBreak = $"[{MultiConstants.TAG_NEW_LINE}{m_dms.Config.InterLineSpacing}]";
            }

            var page1Text = GetMultiFromPageText(Page1TextGrid, multiJustification, lineBreak);
            var page2Text = GetMultiFromPageText(Page2TextGrid, multiJustification, lineBreak);
            var page3Text = GetMultiFromPageText(Page3TextGrid, multiJustification, lineBreak);

            // Page 1 graphics come before its format tags and are kept even when page 1 has no
            // text. On pages 2 and 3, graphics follow the format tags.
            var retval = GetGraphicsMulti(0);
            // Page 1 gets colour, alignment and time tags only when it has text.
            if (!string.IsNullOrWhiteSpace(page1Text))
            {
                retval += multiColorTag;
                retval += multiBackgroundTag;
                retval += multiPageAlignment;
                retval += multiPageTime;
                retval += page1Text;
            }

            var page2Result = GetGraphicsMulti(1);
            var page3Result = GetGraphicsMulti(2);
            // Page 2 is emitted when page 2 or 3 holds text or graphics, so an empty page 2 stays
            // as a separator before page 3. Example: text on page 3 only gives "[np]" with format
            // tags, then "[np]", format tags and page 3's text.
            if (!(string.IsNullOrWhiteSpace(page2Text) && string.IsNullOrWhiteSpace(page3Text) && string.IsNullOrWhiteSpace(page2Result) && string.IsNullOrWhiteSpace(page3Result)))
            {
                retval = retval + "[np]" + multiColorTag + multiBackgroundTag + multiPageAlignment + multiPageTime;
                retval += page2Result;
                retval += page2Text;
            }

            if (!(string.IsNullOrWhiteSpace(page3Text) && string.IsNullOrWhiteSpace(page3Result)))
            {
                retval = retval + "[np]" + multiColorTag + multiBackgroundTag + multiPageAlignment + multiPageTime;
                retval += page3Result;
                retval += page3Text;
            }

            return retval;
        }

        /// <summary>
        /// Get Multi string form text grid
        /// </summary>
        /// <param name="textGrid"></param>
        /// <param name="justifyTag"></param>
        /// <param name="newLineTag"></param>
        /// <returns></returns>
        private string GetMultiFromPageText(Grid textGrid, string justifyTag, string newLineTag)
        {
            var builder = new StringBuilder();
            var notFirstLine = false;

            var textLines = GetRelevantTextLinesForPage(textGrid);
            if (!textLines.Any()) { return string.Empty; }

            // IPS only has one font, so use "sc" tags instead
            var hasSingleFont = m_dms.Config.SignType != SignType.FullMatrix && !m_dms.Config.UseFontCharSpacing;

            // The sc wrapping applies when SignType is not Full and font char spacing is off,
            // using Config.InterCharSpacing.
            foreach (var textLine in textLines)
            {
                if (notFirstLine)
                {
                    builder.Append(newLineTag);
                }

                notFirstLine = true;

                // A font tag is written for every kept line, including empty ones. The
                // justification and spacing tags wrap only lines with text.
                if (m_dms.Config.SupportsFont)
                {
                    FontEntry fontEntry = textLine.SelectedFont;
                    builder.Append($"[fo{fontEntry.FontIndex}]");
                }

                if (!string.IsNullOrEmpty(textLine.Text))
                {
                    builder.Append(justifyTag);

                    if (hasSingleFont)
                    {
                        builder.Append("[sc" + m_dms.Config.InterCharSpacing + "]"); // Token for setting interchar space.
                    }
                    builder.Append(GetMultiForText(textLine.Text));
                    if (hasSingleFont)
                    {
                        builder.Append("[/sc]");
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns an IEnumerable of all text lines that should be used to make the sign text for the caller. Assuming the page is in vertical alignment "Top", 
        /// the first N TextLine's of the Grid would be returned, where N is the first non-empty TextLine from the bottom. When all TextLine's have empty text, 
        /// an empty collection is returned.
        /// </summary>
        /// <param name="textGrid"></param>
        /// <returns></returns>
        private IEnumerable<TextLine> GetRelevantTextLinesForPage(Grid textGrid)
        {
            var textLines = GetTextLinesForPage(textGrid);
            var numNotEmpty = textLines.Count(x => !string.IsNullOrEmpty(x.Text));

            if (numNotEmpty == 0) // No text, so return an empty collection.
            {
                return new List<TextLine>();
            }
            // With a single text line, leading empty lines are dropped too: "", "", "C" gives just
            // "C".
            if (numNotEmpty == 1) // One line of text, so no point to trim text lines, just return the one.
            {
                return new List<TextLine> { textLines.First(x => !string.IsNullOrEmpty(x.Text)) };
            }

            // Get the relevant list from the bottom up.
            var retVal = new List<TextLine>();
            // Only trailing empty lines are dropped; empty lines above or between text keep their
            // place. Example: "", "A", "", "B", "" gives "", "A", "", "B".
            bool furtherLinesRequiredForAlignment = false;
            foreach (var iter in textLines.Reverse())
            {
                if (furtherLinesRequiredForAlignment || !string.IsNullOrEmpty(iter.Text))
                {
                    furtherLinesRequiredForAlignment = true;
                    retVal.Add(iter);
                }
            }

            // List should be in the correct order.
            retVal.Reverse();
            return retVal;
        }

        private IEnumerable<TextLine> GetTextLinesForPage(Grid textGrid)
        {
            var retVal = new List<TextLine>();
            foreach (var child in textGrid.Children)
            {
                var textLine = child as TextLine;
                // Only TextLines whose own Visibility is Visible count.
                if (textLine != null && (textLine.Visibility == Visibility.Visible))
                {
                    retVal.Add(textLine);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Multi for unicode text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string GetMultiForText(string text)
        {
            StringBuilder builder = new StringBuilder();

            foreach (char c in text.ToCharArray())
            {
                // Characters 32 to 127 are copied as they are. Anything else becomes a
                // hidden-character tag with its UTF-16 code in hex; for example, 'é' (233) gives
                // E9. A character outside the basic plane becomes two tags, one per surrogate.
                if (!(c < 32 || (c > 127)))
                {
                    builder.Append(c);
                }
                else
                {
                    int val = Convert.ToInt32(c);
                    builder.Append("[" + MultiConstants.TAG_HIDDEN_CHAR + $"{val:X}" + "]");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Get the multi contained within the graphics for a specific page.
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        private string GetGraphicsMulti(int pageNumber)
        {
            string retval = string.Empty;
            foreach (PageGraphic pageGraphic in m_graphics)
            {
                if (pageGraphic.PageNumber == pageNumber)
                {
                    // Graphic 3 at x 1, y 1 gives "[g3,1,1]". Tags follow m_graphics order, which
                    // Sort sets.
                    retval += $"[g{pageGraphic.GraphicNumber},{pageGraphic.XCoord},{pageGraphic.YCoord}]";
                }
            }

            return retval;
        }

        /// <summary>
        /// HasErrors is shared with the blacklist check, so ShowError(false) after a clean rebuild
        /// also clears a blacklist result. OK_OnClick runs the blacklist check again on each press.
        /// Hiding the error reuses each control's Background as its border brush.
        /// </summary>
        private void ShowError(bool show)
        {
            if (show)
            {
                PreviewBorder.BorderBrush = System.Windows.Media.Brushes.Red;
                PreviewBorder.BorderThickness = new Thickness(1);
                PageTabs.BorderBrush = System.Windows.Media.Brushes.Red;
                PageTabs.BorderThickness = new Thickness(1);
                ErrorMessageLabel.Visibility = Visibility.Visible;
                HasErrors = true;
            }
            else
            {
                PreviewBorder.BorderBrush = PreviewBorder.Background;
                PreviewBorder.BorderThickness = new Thickness(0);
                PageTabs.BorderBrush = PageTabs.Background;
                PageTabs.BorderThickness = new Thickness(0);
                ErrorMessageLabel.Visibility = Visibility.Hidden;
                HasErrors = false;
            }

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// On-time comes from each page image, and off-time from the editor's current
        /// MultiPageTimeOffTenths. Example: on 30 and off 5 tenths show a page for 3000 ms, then
        /// the empty page for 500 ms, then the next page. With an off-time of 0, the blank is
        /// skipped.
        /// </summary>
        private void UpdatePreview(object sender, EventArgs eventArgs)
        {
            if (m_pages.Count <= 1) return; // Nothing to do unless there are 2 or more pages.

            var nowMillis = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if (m_isPageOff)
            {
                if (nowMillis < m_pageOffUntilTimeMillis) return; // Still blanked out?

                m_isPageOff = false; // Done off-time, move to page on-time...
            }
            else
            {
                // On the last preview image? See if it is time to show the empty page image...
                if (nowMillis - m_lastPageTurnTimeMillis < m_pages[m_currPage].PageOnTime * 100) return; // Not done displaying last page...

                // Empty page off-time supported? if not, just skip this - and any - empty page image...
                if (MultiPageTimeOffTenths > 0)
                {
                    PreviewPage(m_emptyPage);
                    m_isPageOff = true;
                    m_pageOffUntilTimeMillis = nowMillis + MultiPageTimeOffTenths * 100;
                    return;
                }
            }

            // Wraps to page 0 after the last page.
            m_currPage = (m_currPage + 1) % m_pages.Count;
            PreviewPage(m_pages[m_currPage]);
            m_lastPageTurnTimeMillis = nowMillis;
        }

        /// <summary>
        /// Rebuild the preview from the current content of the editor and validate the message size
        /// </summary>
        private void UpdatePreview()
        {
            try
            {
                var dms = m_dms;
                var multi = GetMultiFromControls();
                var defaultColor = DMSColorUtils.FromRGBColor(m_messageColor.R, m_messageColor.G, m_messageColor.B);
                multi = m_displayCustomTagReplacementListener.ReplaceCustomTags(multi, defaultColor);
                // A rebuild restarts the preview-all cycle in the on phase.
                m_isPageOff = false;

                var multiParams = MultiParamsHelper.Create(dms.Config);

                // Page count is checked before size. With a page error, the previous preview and
                // error state stay, and nothing below runs.
                var hasPageError = CheckTabVisibility();
                // If the selected tab was just hidden, selection moves to the tab before it, and
                // that SelectionChanged calls UpdatePreview again.
                if (Page3Tab.Visibility == Visibility.Hidden && Page3Tab.IsSelected)
                {
                    Page2Tab.IsSelected = true;
                }
                else if (Page2Tab.Visibility == Visibility.Hidden && Page2Tab.IsSelected)
                {
                    Page1Tab.IsSelected = true;
                }

                if (hasPageError)
                {
                    return;
                }

                var stats = MultiUtils.CalculateMultiStats(multi, m_fontProvider, multiParams.InterLineSpacing, multiParams.InterCharSpacing);

                // Height is checked before width, and the first failure returns, so the preview
                // keeps the last good image.
                if (stats.VerticalPixelsPerPage.Max() > dms.Config.HeightPixels)
                {
                    var error = Properties.Resources.STE_MESSAGE_MESSAGE_TOO_MANY_ROWS;
                    Logger.TraceWarning(error);
                    MessageSizeError = error;
                    ShowError(true);
                    return;
                }

                if (stats.MaxHorizontalPixelsPerPage.Max() > m_dms.Config.WidthPixels)
                {
                    var error = Properties.Resources.STE_MESSAGE_MESSAGE_TOO_WIDE;
                    Logger.TraceWarning(error);
                    MessageSizeError = error;
                    ShowError(true);
                    return;
                }

                var beaconsEnabled = false;
                if (m_dms.Config.HasBeacons)
                {
                    beaconsEnabled = BeaconsEnabled.IsChecked.GetValueOrDefault();
                }

                // The listener built in InitializeConfiguration is reused, and its options are
                // refreshed before each parse.
                var listener = m_listener;
                listener.BeaconsEnabled = beaconsEnabled;
                listener.StoredGraphics = dms.StoredGraphics;
                listener.PixelType = dms.Config.PixelShape;
                listener.GridSizePixels = dms.Config.GridSizePixels;

                new MultiParser
                {
                    Listeners = { listener }
                }.Parse(MultiUtils.ReplaceHiddenChars(multi));

                var pages = listener.GetGraphicMessage().CreatePageImages();
                m_pages = pages;
                m_lastPageTurnTimeMillis = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                // Show the page of the selected tab
                var selectedPage = PageTabs.SelectedIndex;
                // The selected tab may have no page image, for example tab 3 selected with two
                // pages; the last page is shown then.
                if (selectedPage >= pages.Count)
                {
                    selectedPage = pages.Count - 1;
                }
                if (selectedPage < 0)
                {
                    selectedPage = 0;
                }

                m_currPage = selectedPage;
                PreviewPage(pages[selectedPage]);

                MessageSizeError = string.Empty;
                ShowError(false);
            }
            catch (Exception ex)
            {
                Logger.TraceError("Error during update preview: " + ex.Message, ex);
            }
        }

        private void PageTabs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePreview();
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            // The blacklist check runs first and writes the output message. OK closes only when no
            // size or page error is stored.
            if (CheckForBlackListed())
            {
                return;
            }

            if (HasMessageSizeError)
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        private void MessageEditor_OnClosing(object sender, CancelEventArgs e)
        {
            if (m_timer != null)
            {
                m_timer.Tick -= UpdatePreview;
                m_timer.Stop();
            }

            if (m_keyTimer != null)
            {
                m_keyTimer.Tick -= CheckKeyUpdate;
                m_keyTimer.Stop();
            }
        }

        #region Commands

        /// <summary>
        /// Inserts the tag of a configurator into the focused text box.
        /// </summary>
        public ICommand TagInsertCommand
        {
            get
            {
                return m_tagInsertCommand ?? (m_tagInsertCommand = new RelayCommand<ITagConfigurator>(ExecuteTagInsertCommand));
            }
        }

        /// <summary>
        /// Refreshes the preview after an option was changed.
        /// </summary>
        public ICommand OptionSelectionCommand
        {
            get
            {
                return m_optionSelectionCommand ?? (m_optionSelectionCommand = new RelayCommand(ExecuteOptionSelectionCommand));
            }
        }

        public void ExecuteOptionSelectionCommand()
        {
            UpdatePreview();
        }

        public void ExecuteTagInsertCommand(ITagConfigurator configurator)
        {
            if (configurator != null)
            {
                // The tag is configured against the sign Id, or against the plugin Guid when the
                // sign Id is empty.
                configurator.EntityGuid = m_dms.Id == Guid.Empty ? m_dms.Config.PluginGuid : m_dms.Id;
                Logger.TraceDebug("Configurator for tag " + configurator.Name);

                var configuration = configurator.GetConfiguration();
                if (configuration.Properties.Any())
                {
                    configuration = TagConfigurationEditor.EditConfiguration(m_workspace, configurator.Name, configuration, this);
                    if (configuration == null)
                    {
                        Logger.TraceDebug("Received null configuration - Skipped tag insertion");
                        return;
                    }
                }

                var tag = configurator.GenerateTag(configuration);
                if (string.IsNullOrWhiteSpace(tag))
                {
                    Logger.TraceDebug("Received empty tag from configurator - Skipped tag insertion");
                    return;
                }

                var selectedTab = PageTabs.SelectedIndex;
                var textBox = GetFocusedTextbox(selectedTab);
                if (textBox != null)
                {
                    // Setting Text raises no key events, so m_isDirty stays unset and the
                    // UpdatePreview below rebuilds the preview instead. That call also runs when
                    // the configurator is null.
                    textBox.Text = textBox.Text.Insert(textBox.CaretIndex, tag);
                }
            }

            UpdatePreview();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Alignment_OnChecked(object sender, RoutedEventArgs e)
        {
            // Tag holds the enum value set by x:Static in the XAML; a Tag of another type makes
            // this cast throw.
            MultiVerticalAlignment = (MultiPageJustification)((RadioButton)sender).Tag;
        }

        private void Justification_OnChecked(object sender, RoutedEventArgs e)
        {
            MultiHorizontalAlignment = (MultiJustification)((RadioButton)sender).Tag;
        }

        #region Graphics
        /// <summary>
        /// A list of all the graphics defined on this message.
        /// </summary>
        private readonly List<PageGraphic> m_graphics = new List<PageGraphic>();

        /// <summary>
        /// Add graphic to message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddGraphicButton_OnClick(object sender, RoutedEventArgs e)
        {
            int graphicNumber;
            string graphicName;
            int xCoord, yCoord;
            if (MessageEditorAddGraphicDialog.ShowDialog(m_dms, out graphicNumber, out graphicName, out xCoord, out yCoord))
            {
                // PageNumber is zero-based and comes from the selected tab.
                m_graphics.Add(new PageGraphic
                {
                    PageNumber = GetPageNumber(),
                    GraphicNumber = graphicNumber,
                    GraphicName = graphicName,
                    XCoord = xCoord,
                    YCoord = yCoord
                });
                m_graphics.Sort();
            }

            // The preview and the lists are refreshed even when the add dialog is cancelled.
            UpdatePreview();
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Remove graphic from list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveGraphicButton_OnClick(object sender, RoutedEventArgs e)
        {
            int page = -1;
            ListView lView = null;
            // The button Tag strings must be exactly Page1, Page2 or Page3. Only the first
            // selected item found in m_graphics is removed, matched by page and Guid.
            if ((string)((Button)sender).Tag == "Page1")
            {
                page = 0;
                lView = Page1GraphicsListView;
            }
            else if ((string)((Button)sender).Tag == "Page2")
            {
                page = 1;
                lView = Page2GraphicsListView;
            }
            else if ((string)((Button)sender).Tag == "Page3")
            {
                page = 2;
                lView = Page3GraphicsListView;
            }

            PageGraphic graphicToRemove = null;
            if (page > -1 && lView != null)
            {
                foreach (PageGraphic selectedItem in lView.SelectedItems)
                {
                    foreach (PageGraphic graphic in m_graphics)
                    {
                        if (graphic.PageNumber == page && graphic.Guid == selectedItem.Guid)
                        {
                            graphicToRemove = graphic;
                            break;
                        }
                    }

                    if (graphicToRemove != null)
                    {
                        break;
                    }
                }

                if (graphicToRemove != null)
                {
                    m_graphics.Remove(graphicToRemove);
                    // The page lists are rebuilt on each read, so this notification is what
                    // refreshes them.
                    OnPropertyChanged(string.Empty);
                    UpdatePreview();
                }
            }
        }

        /// <summary>
        /// Get the current page number
        /// </summary>
        private int GetPageNumber()
        {
            // Zero-based. When neither page 1 nor page 2 is selected, page 3 is assumed.
            if (Page1Tab.IsSelected) return 0;
            if (Page2Tab.IsSelected) return 1;
            return 2;
        }

        private void GraphicsListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// Load the list of classic colors from the DMSColor enum
        /// </summary>
        private void LoadClassicColorList()
        {
            ClassicColorList.Clear();
            // Every DMSColor value is listed under its enum name. Value is its integer, which the
            // colour combo boxes bind through MessageColorInt and BackgroundColorInt.
            foreach (DMSColor val in Enum.GetValues(typeof(DMSColor)))
            {
                ClassicColorList.Add(new ClassicColorListItem { Name = val.ToString(), Value = (int)val });
            }
        }
        #endregion
    }
}
