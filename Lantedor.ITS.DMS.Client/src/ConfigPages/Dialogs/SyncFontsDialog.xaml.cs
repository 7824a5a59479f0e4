/*
 * Pulls fonts from a sign through the DMS control service while a modal dialog shows progress and
 * errors. Pressing OK starts a background task that asks for the sign's font list, initialises the
 * load, then loads each font one at a time. Each status change is marshalled back to the UI thread
 * through the Dispatcher. A shared _canceled flag, set when the window starts closing, is checked
 * between steps so a running sync stops at the next check. DialogResult is set to true only when
 * every font with a positive height loaded successfully.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Client.Properties;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
    /// <summary>
    /// Interaction logic for SyncFontsDialog.xaml
    /// </summary>
    public partial class SyncFontsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor always replaces this five-minute initializer with the timeout it is
        /// given in seconds.
        /// </summary>
        private readonly int _fontQueryTimeoutMillis = 5 * 60 * 1000;  // 5 minutes
        private bool _inProgress;
        private string _errorMessage = string.Empty;
        private string _userMessage = string.Empty;
        /// <summary>
        /// Written by the UI thread on close and on OK, and read by the background task between
        /// steps.
        /// </summary>
        private bool _canceled;
        private Guid _signId;
        private UserInfo _user;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (value == _errorMessage) return;
                _errorMessage = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsError
        {
            // IsError, IsNotInProgress and IsUserMessage are computed, so they refresh through the
            // all-property notifications raised by the setters.
            get { return !string.IsNullOrWhiteSpace(ErrorMessage); }
        }

        public bool IsInProgress
        {
            get { return _inProgress; }
            set
            {
                if (value == _inProgress) return;
                _inProgress = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsNotInProgress
        {
            get { return !IsInProgress; }
        }

        public bool IsUserMessage
        {
            get { return !string.IsNullOrWhiteSpace(UserMessage); }
        }

        public string UserMessage
        {
            get { return _userMessage; }
            set
            {
                if (value == _userMessage) return;
                _userMessage = value;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Show dialog to sync fonts
        /// </summary>
        public static bool Show(Guid signId, UserInfo user, int fontQueryTimeoutSeconds)
        {
            var f = new SyncFontsDialog(signId, user, fontQueryTimeoutSeconds);
            return f.ShowDialog() == true;
        }

        public SyncFontsDialog(Guid signId, UserInfo user, int fontQueryTimeoutSeconds)
        {
            // Converts seconds to milliseconds, e.g. 300 becomes 300000.
            _fontQueryTimeoutMillis = fontQueryTimeoutSeconds * 1000;
            _signId = signId;
            _user = user;
            DataContext = this;
            InitializeComponent();
            // Any close attempt sets the cancel flag so the background task stops at its next
            // check; the close itself is not held back.
            Closing += OnDialogClosing;
        }

        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            _canceled = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// There is no CallerMemberName here, so a call without an argument passes null, which WPF
        /// treats like an empty name: every property refreshes.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IEnumerable<DMSComms.FontEntry> GetFontsFromSign(IDMSControlService service)
        {
            UpdateUserMessage(Properties.Resources.STE_MESSAGE_GETTING_FONT_LIST);
            // Runs on the background task and passes the configured timeout to the service; an
            // empty result records an error, and OkButton_OnClick then stops the sync.
            var fonts = service.GetAllFontsForSign(_signId, true, out var _, _fontQueryTimeoutMillis);
            if (!fonts.Any())
            {
                UpdateErrorMessage(Properties.Resources.STE_MESSAGE_NO_FONTS);
            }
            return fonts;
        }

        private bool InitializeFontLoading(IDMSControlService service)
        {
            UpdateUserMessage(Properties.Resources.STE_MESSAGE_INITIALIZING_FONT_LOAD);
            var result = service.InitLoadFontsFromSign(_signId, _user);
            if (!result.Success)
            {
                UpdateErrorMessage(result.ErrorMessage);
                return false;
            }
            return true;
        }


        private bool LoadFonts(IDMSControlService service, IEnumerable<DMSComms.FontEntry> fontList)
        {
            foreach (var font in fontList)
            {
                if (_canceled)
                    return false;

                // Entries with a height of zero or less are skipped without a request.
                if (font.FontHeight > 0)
                {
                    UpdateUserMessage($"{Properties.Resources.STE_MESSAGE_LOADING_FONT} {font.FontName} ...");
                    var result = service.LoadFontFromSign(_signId, _user, font.FontIndex);
                    if (!result.Success)
                    {
                        UpdateErrorMessage(result.ErrorMessage);
                        // The first failing font stops the loop, so later fonts are not attempted
                        // and the error stays on screen.
                        return false;
                    }
                }

            }
            return true;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Each OK press starts a fresh attempt: the previous status and cancel state are
            // cleared first.
            UserMessage = string.Empty;
            _canceled = false;
            var service = IoC.GetInstance<IDMSControlService>();
            if (service == null)
            {
                ErrorMessage = Properties.Resources.STE_MESSAGE_SERVICE_NOT_AVAILABLE;
                OnPropertyChanged(string.Empty);
                return;
            }
            ErrorMessage = string.Empty;
            // Set through the field and then refreshed with a null name, so IsInProgress and
            // IsNotInProgress update together.
            _inProgress = true; 
            OnPropertyChanged();
            // The sync runs off the UI thread; every UI change inside it goes through
            // Dispatcher.Invoke.
            System.Threading.Tasks.Task.Run(() =>
            {
                var fonts = GetFontsFromSign(service);
                // Cancellation is checked after each slow step, before the next service call.
                if (_canceled || !fonts.Any())
                {
                    ResetInProgress();
                    return;
                }
                if(!InitializeFontLoading(service))
                {
                    ResetInProgress();
                    return;
                }
                if (_canceled)
                {
                    ResetInProgress();
                    return;
                }
                var fontsLoaded= LoadFonts(service, fonts);

                Dispatcher.Invoke(() =>
                {
                    _inProgress = false;
                    OnPropertyChanged(string.Empty);                    
                    if (fontsLoaded)
                    {
                        // Setting DialogResult closes the modal dialog and makes Show return true;
                        // after a failed load the dialog stays open showing the error.
                        DialogResult = true;
                    }
                });
            }).ContinueWith(t =>
            {
                // Runs only when the task threw; the message of the innermost exception is shown
                // and the busy state is cleared.
                UpdateErrorMessage(t.Exception.GetBaseException().Message);
                ResetInProgress();
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ResetInProgress()
        {
            // Marshalled to the UI thread because the callers run on the background task.
            Dispatcher.Invoke(() =>
            {
                _inProgress = false;
                OnPropertyChanged(string.Empty);
            });
        }

        private void UpdateErrorMessage(string message)
        {
            Dispatcher.Invoke(() =>
            {
                // The status line is cleared so that only the error is shown.
                UserMessage = string.Empty;
                ErrorMessage = message;
            });
        }

        private void UpdateUserMessage(string message)
        {
            Dispatcher.Invoke(() => UserMessage = message);
        }
    }
}
