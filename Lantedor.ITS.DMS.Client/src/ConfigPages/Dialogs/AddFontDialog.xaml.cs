/*
 * A modal WPF window lets a user pick one of the fonts the control service knows for a sign and
 * one of the supplied slot indexes, then asks the service to add that font to the sign. The window
 * is its own data context, and its setters raise PropertyChanged with an empty name so every
 * binding, including computed ones such as CanSubmit and IsError, refreshes together. The font
 * list loads on a thread-pool task started by the constructor, and the results are applied through
 * the Dispatcher. Submitting also calls the service off the UI thread, and the window closes with
 * a true result only when the service reports success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.Extensions;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
	/// <summary>
	/// Interaction logic for AddFontDialog.xaml
	/// </summary>
	public partial class AddFontDialog : Window, INotifyPropertyChanged
	{
		private readonly IDMSControlService _service;
		private bool _inProgress;
		private string _errorMessage = String.Empty;
		private Guid _selectedFont;
		private int _selectedFontIndex;
		private Guid _signId;
		private UserInfo _user;

		public ObservableCollection<int> FontIndexList { get; } = new ObservableCollection<int>();
		public ObservableCollection<FontListEntry> FontList { get; } = new ObservableCollection<FontListEntry>();

		public AddFontDialog(IDMSControlService service, Guid signId, UserInfo user, IEnumerable<int> availableIndexes)
		{
			_service = service;
			_signId = signId;
			_user = user;
			// The indexes are copied into the bound collection before one is preselected. If
			// availableIndexes is empty, FirstOrDefault yields 0, so SelectedFontIndex stays at 0
			// and raises no change.
			availableIndexes.ForEach(x => FontIndexList.Add(x));
			SelectedFontIndex = availableIndexes.FirstOrDefault();
			// DataContext is assigned before InitializeComponent, so the XAML bindings resolve
			// against this instance as soon as they are created.
			this.DataContext = this;
			this.InitializeComponent();
			// This continuation runs only when the load task faults. It shows the innermost
			// exception's message on the UI thread, while a successful load is handled entirely
			// inside InitializeFontListAsync.
			InitializeFontListAsync().ContinueWith(t => this.Dispatcher.Invoke(() => this.ErrorMessage = t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// CanSubmit stays false until a non-empty font list has loaded, and again while a submit
		/// is running. It raises no notification of its own and relies on the all-properties
		/// notifications from the setters.
		/// </summary>
		public bool CanSubmit => IsNotInProgress && IsDialogInitialized;

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				if (value == _errorMessage) return;
				_errorMessage = value;
				// An empty property name tells WPF that every property may have changed, which is
				// how derived values such as IsError get re-read.
				OnPropertyChanged(String.Empty);
			}
		}

		public bool IsDialogInitialized { get; private set; }

		public bool IsError => !String.IsNullOrWhiteSpace(ErrorMessage);

		public bool IsInProgress
		{
			get { return _inProgress; }
			set
			{
				if (value == _inProgress) return;
				_inProgress = value;
				OnPropertyChanged(String.Empty);
			}
		}

		public bool IsNotInProgress => !IsInProgress;

		public Guid SelectedFont
		{
			get { return _selectedFont; }
			set
			{
				if (value == _selectedFont) return;
				// Picking a different font clears any earlier error, so a stale failure message is
				// not left next to a new choice.
				ErrorMessage = String.Empty;
				_selectedFont = value;
				OnPropertyChanged(String.Empty);
			}
		}

		public int SelectedFontIndex
		{
			get { return _selectedFontIndex; }
			set
			{
				if (value == _selectedFontIndex) return;
				ErrorMessage = String.Empty;
				_selectedFontIndex = value;
				OnPropertyChanged(String.Empty);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public static bool Show(IDMSControlService service, Guid signId, UserInfo user, IEnumerable<int> availableIndexes)
		{
			var f = new AddFontDialog(service, signId, user, availableIndexes);
			return f.ShowDialog() == true;
		}

		public class FontListEntry
		{
			public Guid Id { get; }
			public string Name { get; }

			public FontListEntry(string name, Guid id)
			{
				Name = name;
				Id = id;
			}
		}

		/// <summary>
		/// GetKnownFonts runs on the thread pool, and its results are applied on the UI thread
		/// because FontList and the selection are bound. When no fonts come back, the error is
		/// shown and IsDialogInitialized stays false, which keeps CanSubmit false.
		/// </summary>
		private Task InitializeFontListAsync()
		{
			return Task.Run(() =>
			{
				var availableFonts = _service.GetKnownFonts(_signId);

				this.Dispatcher.Invoke(() =>
				{
					if (!availableFonts.Any())
					{
						this.ErrorMessage = Properties.Resources.STE_MESSAGE_NO_FONTS_AVAILABLE_PLUGIN;
						return;
					}

					IsDialogInitialized = true;
					availableFonts.ForEach(x => this.FontList.Add(new FontListEntry(x.Name, x.Guid)));
					// The list is known to be non-empty here, so the first font becomes the
					// default selection.
					SelectedFont = availableFonts.FirstOrDefault().Guid;
				});
			});
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.ErrorMessage = String.Empty;
			// The backing field is set directly and followed by a single notification with a null
			// name, which WPF also treats as "all properties", so IsNotInProgress and CanSubmit
			// update at once.
			this._inProgress = true;
			OnPropertyChanged(null);

			Task.Run(() =>
			{
				// SelectedFontIndex and SelectedFont are read on the worker thread at the moment
				// of the call.
				var result = _service.AddFontToSign(_signId, _user, SelectedFontIndex, SelectedFont);

				this.Dispatcher.Invoke(() =>
				{
					this._inProgress = false;
					if (!result.Success)
					{
						this.ErrorMessage = result.ErrorMessage;
					}

					OnPropertyChanged(String.Empty);

					// Setting DialogResult closes the window and makes ShowDialog return true, so
					// Show returns true only after a successful add.
					if (result.Success)
						this.DialogResult = true;
				});
			}).ContinueWith(t => this.Dispatcher.Invoke(() =>
			{
				// This handles exceptions thrown by AddFontToSign. It clears the busy state so the
				// user can retry, and it shows the innermost message.
				this.IsInProgress = false;
				this.ErrorMessage = t.Exception.GetBaseException().Message;
			}), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
