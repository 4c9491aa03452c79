/*
 * Drives a screenshot panel for one player device: a command asks the status retriever for only
 * the screenshot, the panel opens with a progress message, and the first screenshot that arrives
 * while the panel is open is shown and can be saved as PNG. Errors from the retriever replace the
 * panel text with a localized message naming the device. The held image is disposed whenever it is
 * replaced, the panel is closed, or Cleanup runs; Cleanup also unhooks from and disposes the
 * retriever.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using static Logging;

namespace ContentManager.UI.PlayerStatus
{
	public class PlayerStatusScreenshotViewModel : ViewModelBase
	{
		private IStatusRetriever _statusRetriever;
		private readonly IDataLookupHelper _dataHelper;
		private readonly IPlayerStatusViewDialogRequests _dialogRequests;

		private bool _isScreenshotPanelVisible;
		private string _screenshotPanelText;
		private Image _screenshot;

		private ICommand _closeScreenshotCommand;
		private ICommand _getScreenshotCommand;
		private RelayCommand _saveScreenshotCommand;

		public PlayerStatusScreenshotViewModel(IDataLookupHelper dataHelper, IPlayerStatusViewDialogRequests dialogRequests) : this(null, dataHelper, dialogRequests)
		{
		}

		public PlayerStatusScreenshotViewModel(IStatusRetriever statusRetriever,
			IDataLookupHelper dataHelper, IPlayerStatusViewDialogRequests dialogRequests)
		{
			_dataHelper = dataHelper;
			_dialogRequests = dialogRequests;
			// Without an injected retriever a PlayerStatusRetriever is created, so there is always
			// one to subscribe to here.
			_statusRetriever = statusRetriever ?? new PlayerStatusRetriever();

			_statusRetriever.StatusReceived += retriever_StatusReceived;
			_statusRetriever.StatusError += retriever_StatusError;
		}

		public ICommand CloseScreenshotCommand
		{
			get
			{
				if(_closeScreenshotCommand == null)
					_closeScreenshotCommand = new RelayCommand(CloseScreenshot);

				return _closeScreenshotCommand;
			}
		}

		public ICommand GetScreenshotCommand
		{
			get
			{
				if(_getScreenshotCommand == null)
					_getScreenshotCommand = new RelayCommand<PlayerStatusDeviceRequestData>(GetScreenshot, CanGetScreenshot);

				return _getScreenshotCommand;
			}
		}

		public ICommand SaveScreenshotCommand
		{
			get
			{
				if (_saveScreenshotCommand == null)
					_saveScreenshotCommand = new RelayCommand(SaveScreenshot);

				return _saveScreenshotCommand;
			}
		}

		public bool IsScreenshotPanelVisible
		{
			get
			{
				return _isScreenshotPanelVisible;
			}
			private set
			{
				if(value != _isScreenshotPanelVisible)
				{
					_isScreenshotPanelVisible = value;

					RaisePropertyChanged(() => IsScreenshotPanelVisible);
				}
			}
		}

		public string ScreenshotPanelText
		{
			get
			{
				return _screenshotPanelText;
			}
			private set
			{
				Set(() => ScreenshotPanelText, ref _screenshotPanelText, value);
			}
		}

		public Image Screenshot
		{
			get
			{
				return _screenshot;
			}
			private set
			{
				// The old image is disposed first; a null value leaves the property null, and a
				// non-null value is stored as a clone so the caller keeps its own original.
				DisposeScreenshot();

				if (value != null)
				{
					_screenshot = (Image) value.Clone();
					RaisePropertyChanged(() => Screenshot);
				}
			}
		}

		private void SetScreenshot(Stream screenshotStream)
		{
			DisposeScreenshot();

			if (screenshotStream != null)
			{
				// The decoded image replaces the disposed one; a notification is raised here only
				// when a stream was given, since DisposeScreenshot already raised one for the
				// clearing.
				_screenshot = Image.FromStream(screenshotStream);
				RaisePropertyChanged(() => Screenshot);
			}
		}

		public override void Cleanup()
		{
			base.Cleanup();

			if (_statusRetriever != null)
			{
				_statusRetriever.StatusReceived -= retriever_StatusReceived;
				_statusRetriever.StatusError -= retriever_StatusError;
				_statusRetriever.Dispose();
			}

			DisposeScreenshot();
		}

		/// <summary>
		/// Reading the field into a local and nulling it after Dispose means a repeated call finds
		/// nothing and raises no notification.
		/// </summary>
		private void DisposeScreenshot()
		{
			Image screenshot = _screenshot;
			if (screenshot != null)
			{
				screenshot.Dispose();
				_screenshot = null;
				RaisePropertyChanged(() => Screenshot);
			}
		}

		private void CloseScreenshot()
		{
			DisposeScreenshot();
			IsScreenshotPanelVisible = false;
		}

		/// <summary>
		/// Enables the command only for device data with a non-blank device name whose screenshot
		/// is marked available.
		/// </summary>
		private bool CanGetScreenshot(PlayerStatusDeviceRequestData deviceData)
		{
			return deviceData != null && !string.IsNullOrWhiteSpace(deviceData.DeviceName) && deviceData.IsScreenshotAvailable;
		}

		private void GetScreenshot(PlayerStatusDeviceRequestData deviceData)
		{
			// While the panel is open a further request is ignored; CloseScreenshot hides the
			// panel so a new request can start.
			if (IsScreenshotPanelVisible) return;

			Guid machineId = deviceData.MachineId;
			Machine machine = _dataHelper.FindMachine(machineId);
			if (machine != null)
			{
				var machineRequest = new MachineStatusDataRequest(machine);

				// Currently, this only retrieves the screenshot.
				_statusRetriever.FetchDeviceStatusDataAsync(StatusDataItems.Screenshot, machine, deviceData.DeviceName);

				// The panel opens only when the machine id resolved; an unknown id is only logged
				// and the panel stays closed.
				IsScreenshotPanelVisible = true;
				ScreenshotPanelText = "Retrieving screenshot...";
			}
			else
				Logger.ErrorFormat("MachineId {0} was not valid in GetScreenshot.", machineId);
		}

		private void SaveScreenshot()
		{
			Image screenshot = Screenshot;
			if (screenshot == null) return;

			// Clears any earlier message; a canceled dialog that returns a null or empty name
			// saves nothing, and a failure in the dialog or in Save is shown in the panel and
			// logged.
			ScreenshotPanelText = null;
			try
			{
				var fileName = _dialogRequests.ShowFileSaveDialog();
				if (!string.IsNullOrEmpty(fileName))
					screenshot.Save(fileName, ImageFormat.Png);
			}
			catch (Exception e)
			{
				ScreenshotPanelText = "Unable to save screenshot.";
				Logger.Error("Unexpected error saving screenshot.", e);
			}
		}

		private void retriever_StatusError(object sender, MachineStatusDataRequestErrorEventArgs e)
		{
			if (e.Error != null)
			{
				Logger.Warn("Error retrieving screenshot for " + e.MachineStatusRequest.DeploymentIdentifier.Name + ".", e.Error);

				// The format resource takes the device name as its argument; an error event whose
				// Error is null leaves the panel text unchanged.
				var format = (string) Application.Current.FindResource("status-ScreenshotError");
				ScreenshotPanelText = string.Format(format, e.MachineStatusRequest.DeviceName);
			}
		}

		private void retriever_StatusReceived(object sender, PlayerStatusEventArgs e)
		{
			// Only the first result while the panel is open is used: once a screenshot is set,
			// later ones are ignored until the panel is closed, and a result without a screenshot
			// keeps the progress text.
			if (Screenshot == null && IsScreenshotPanelVisible && e.StatusData != null)
			{
				MachineStatusData statusData = e.StatusData;

				if (statusData.Screenshot != null)
				{
					SetScreenshot(statusData.Screenshot);
					ScreenshotPanelText = null;
				}
			}
		}
	}
}
