/*
 * A modal confirmation window asks whether to remove the font in a given slot from a sign, then
 * calls the control service to delete it. The service is resolved from the IoC container when OK
 * is clicked, and exceptions from the delete call are caught inside the background task rather
 * than through a continuation. Results are applied on the UI thread, and DialogResult becomes true
 * only when the service reports success, which is what makes Show return true.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Client.ConfigPages.Dialogs
{
	/// <summary>
	/// Interaction logic for DeleteFontDialog.xaml
	/// </summary>
	public partial class DeleteFontDialog : Window, INotifyPropertyChanged
	{
		private int _fontIndex;
		private string _fontName;
		private bool _inProgress;
		private Guid _signId;
		private UserInfo _user;
		/// <summary>
		/// The font name is placed between two resource strings, separated by single spaces.
		/// </summary>
		public string Description => $"{Properties.Resources.STE_MESSAGE_DELETE_FONT_PART_1} {_fontName} {Properties.Resources.STE_MESSAGE_DELETE_FONT_PART_2}";

		private string _errorMessage = string.Empty;
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				if (value == _errorMessage) return;
				_errorMessage = value;
				OnPropertyChanged(String.Empty);
			}
		}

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

		public event PropertyChangedEventHandler PropertyChanged;

		public DeleteFontDialog(Guid signId, UserInfo user, int fontIndex, string fontName)
		{
			_signId = signId;
			_user = user;
			_fontIndex = fontIndex;
			_fontName = fontName;
			this.DataContext = this;
			InitializeComponent();
		}

		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public static bool Show(Guid signId, UserInfo user, int fontIndex, string fontName)
		{
			var f = new DeleteFontDialog(signId, user, fontIndex, fontName);
			return f.ShowDialog() == true;
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			// The service is looked up on each click. If none is registered, an error is shown, no
			// busy state is entered and the dialog stays open.
			var service = IoC.GetInstance<IDMSControlService>();

			if (service == null)
			{
				this.ErrorMessage = Properties.Resources.STE_MESSAGE_SERVICE_NOT_AVAILABLE;
				OnPropertyChanged(String.Empty);
				return;
			}

			this.ErrorMessage = String.Empty;
			// The busy flag is set on the field, and one notification with a null name then
			// refreshes every binding, including IsNotInProgress.
			this._inProgress = true;
			OnPropertyChanged(null);

			Task.Run(() =>
			{
				try
				{
					var result = service.DeleteFontFromSign(_signId, _user, _fontIndex);

					this.Dispatcher.Invoke(() =>
					{
						this._inProgress = false;
						if (!result.Success)
						{
							this.ErrorMessage = result.ErrorMessage;
						}

						OnPropertyChanged(String.Empty);

						if (result.Success)
							this.DialogResult = true;
					});
				}
				catch (Exception ex)
				{
					// An exception from DeleteFontFromSign is reported on the UI thread, and the
					// busy flag is cleared so the user can try again.
					this.Dispatcher.Invoke(() =>
					{
						this._inProgress = false;
						this.ErrorMessage = ex.Message;
						OnPropertyChanged(String.Empty);
					});
				}
			});
		}
	}
}
