/*
 * Modal WPF dialog that copies an existing DMS library message into either a sign library or the
 * shared library, under a name, category and rank the user chooses. The window is its own binding
 * source: setters and the busy flag raise a change notification with an empty name, so every bound
 * value is re-read, including CanSubmit and the error flags. Clicking OK runs AddMessage, which
 * builds the new message and calls the control service on a background task. It then returns to
 * the UI thread through the Dispatcher to clear the busy state, and either closes with
 * DialogResult true or shows the error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.TileWidgets
{
   public partial class AddLibraryMessageDialog : Window, INotifyPropertyChanged
   {
      private readonly Guid _dmsId;
      private readonly IDMSControlService _service;
      private readonly DMSLibraryMsg _sourceMessage;
      private readonly UserInfo _user;
      private readonly bool _isSharedLibrary;

      /// <summary>
      /// A new entry starts in the general category with rank 100 unless the user edits these.
      /// </summary>
      private string _category = Properties.Resources.STE_LABEL_GENERAL;
      private string _errorMessage = string.Empty;
      private string _name = string.Empty;
      private int _rank = 100;
      private string _userMessage = string.Empty;

      /// <summary>
      /// This has no setter, so each change to it is followed by a manual OnPropertyChanged call to
      /// refresh CanSubmit and IsInProgress.
      /// </summary>
      private bool _inProgress;

      /// <summary>
      /// False while the name is empty or whitespace, or while a request is running, so OK cannot
      /// start a second concurrent add.
      /// </summary>
      public bool CanSubmit => !string.IsNullOrWhiteSpace(MessageName) && !_inProgress;

      public string Category
      {
         get { return _category; }
         set
         {
            if (value == _category)
               return;
            _category = value;
            // An empty property name tells WPF that all properties changed, which also refreshes
            // the derived values CanSubmit, IsError and IsNotError.
            OnPropertyChanged(string.Empty);
         }
      }

      public string ErrorMessage
      {
         get { return _errorMessage; }
         set
         {
            if (value == _errorMessage)
               return;
            _errorMessage = value;
            OnPropertyChanged(string.Empty);
         }
      }

      public bool IsError => !string.IsNullOrWhiteSpace(ErrorMessage);
      public bool IsInProgress => _inProgress;
      public bool IsNotError => !IsError;

      public string MessageName
      {
         get { return _name; }
         set
         {
            if (value == _name)
               return;
            _name = value;
            OnPropertyChanged(string.Empty);
         }
      }

      public int Rank
      {
         get { return _rank; }
         set
         {
            if (value == _rank)
               return;
            _rank = value;
            OnPropertyChanged(string.Empty);
         }
      }

      #region " Constructors "

      public AddLibraryMessageDialog(IDMSControlService service, Guid dmsId, DMSLibraryMsg sourceMessage, UserInfo user, bool isSharedLibrary)
      {
         if (service == null)
            throw new ArgumentNullException(nameof(service));

         if (sourceMessage == null)
            throw new ArgumentNullException(nameof(sourceMessage));

         if (user == null)
            throw new ArgumentNullException(nameof(user));

         _service = service;
         _dmsId = dmsId;
         _sourceMessage = sourceMessage;
         _user = user;
         _isSharedLibrary = isSharedLibrary;
         // The XAML bindings resolve against the dialog itself, so DataContext is this instance.
         DataContext = this;
         InitializeComponent();

         // When isSharedLibrary is false, the title set by InitializeComponent is kept.
         if (isSharedLibrary)
            Title = Properties.Resources.STE_TITLE_ADD_TO_SHARED_LIBRARY;
      }

      #endregion

      #region " Events "

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion

      #region " Methods "

      protected virtual void OnPropertyChanged(string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// This blocks until the dialog closes, and the dialog result is not returned to the caller.
      /// </summary>
      public static void Show(IDMSControlService service, Guid dmsId, DMSLibraryMsg sourceMessage, UserInfo user, bool isSharedLibrary = false)
      {
         AddLibraryMessageDialog dialog = new AddLibraryMessageDialog(service, dmsId, sourceMessage, user, isSharedLibrary);
         dialog.ShowDialog();
      }

      private void AddMessage()
      {
         ErrorMessage = string.Empty;
         // Setting the busy flag before the task starts disables OK at once, so a double click
         // adds only one message.
         _inProgress = true;
         OnPropertyChanged(string.Empty);

         // The service calls run off the UI thread, so the window stays responsive, and every
         // later UI state change goes back through Dispatcher.Invoke.
         Task.Run(() =>
         {
            // Each submit gets a fresh Id and starts deactivated. Text and priority come from the
            // source message, while name, category and rank are read from the dialog when the task
            // runs.
            DMSLibraryMsg newMessage = new DMSLibraryMsg
            {
               Id = Guid.NewGuid(),
               Msg = _sourceMessage.Msg,
               Name = MessageName,
               Activated = false,
               Category = Category,
               Rank = Rank,
               Priority = _sourceMessage.Priority,
            };

            IDmsControlServiceResult result;

            try
            {
               if (_isSharedLibrary)
                  result = _service.AddMessageToSharedLibrary(_dmsId, newMessage, _user);
               else
               {
                  result = _service.AddMessageToSignLibrary(_dmsId, newMessage, _user);

                  // Remove category filters temporarily as no client method
                  // is in place to provide control over them at presence.
                  _service.UpdateCategoryFilters(_dmsId,  new List<CategoryFilter>());
               }
            }
            catch (Exception ex)
            {
               // On an exception the dialog stays open with the exception text shown and OK
               // enabled again, so the user can retry.
               Dispatcher.Invoke(() =>
               {
                  _inProgress = false;
                  OnPropertyChanged(string.Empty);
                  ErrorMessage = ex.Message;
               });
               return;
            }

            Dispatcher.Invoke(() =>
            {
               _inProgress = false;
               OnPropertyChanged(string.Empty);

               if (result.Success)
               {
                  // Setting DialogResult on a window opened with ShowDialog closes it.
                  DialogResult = true;
               }
               else
                  ErrorMessage = result.ErrorMessage;
            });
         });
      }

      #endregion

      private void OkButton_Click(object sender, RoutedEventArgs e)
      {
         AddMessage();
      }
   }
}
