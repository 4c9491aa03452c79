/*
 * Checks whether a web player URL typed by the user answers. Each change to WebPlayerUrl clears
 * ConnectionStatus, cancels any running check and restarts a 2.5-second dispatcher timer, so a
 * check starts only once edits pause. When the timer ticks, it stops itself and downloads the
 * URL's about endpoint through a DynamicUrlDownloader using Context. Success sets ConnectionStatus
 * to true and any exception sets it to false; null means pending or unknown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Controls
{
	public class WebPlayerUrlViewModel : MvvmViewModelBase
	{
		#region Fields

		private readonly DispatcherTimer _connectionTimer = new DispatcherTimer();
		private CancellationTokenSource _cancelTokenSource;

		private bool? _connectionStatus;
		private string _webPlayerUrl;

		#endregion

		public WebPlayerUrlViewModel()
		{
			_connectionTimer.Interval = TimeSpan.FromSeconds(2.5);
			_connectionTimer.Tick += CheckConnectionTimer_Tick;
		}

		public IPlayerContext Context { get; set; }

		private async void CheckConnectionTimer_Tick(object sender, EventArgs e)
		{
			// Stopping here makes each tick one-shot until the next URL change restarts the timer.
			_connectionTimer.Stop();
			_connectionTimer.IsEnabled = false;
			// check for valid status
			ConnectionStatus = null;
			if (!String.IsNullOrWhiteSpace(_webPlayerUrl))
			{
				await CheckWebPlayerServer();
			}
		}

		#region Methods

		private const string WebPlayerAboutEndpoint = "/api/about";

		private async Task CheckWebPlayerServer()
		{
			try
			{
				string url = _webPlayerUrl.Trim();
				if (url.EndsWith("/"))
				{
					url = url.Substring(0, url.Length - 1);
				}

				url = $"{url}{WebPlayerAboutEndpoint}";

				var dynamicUrl = new DynamicUrl(url);
				// The previous source is disposed before a new one replaces it. OnUrlChanged
				// cancels whichever source is current.
				if (_cancelTokenSource != null)
				{
					_cancelTokenSource.Dispose();
					_cancelTokenSource = null;
				}

				_cancelTokenSource = new CancellationTokenSource();

				using(var downloader = new DynamicUrlDownloader(dynamicUrl, Context, Signage.Settings.DownloadService))
				{
					await downloader.ExecuteAsync(_cancelTokenSource.Token);
					ConnectionStatus = true;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Unexpected error while checking Web Player URL.", ex);
				ConnectionStatus = false;
			}
		}

		private void OnUrlChanged()
		{
			ConnectionStatus = null;
			if (_cancelTokenSource != null)
			{
				_cancelTokenSource.Cancel();
			}

			_connectionTimer.Stop();
			_connectionTimer.Start();
		}

		#endregion

		#region Public Properties

		public bool? ConnectionStatus { get => _connectionStatus; set => SetProperty(ref _connectionStatus, value); }

		public string WebPlayerUrl
		{
			get => _webPlayerUrl;
			set
			{
				// Only a real change triggers a new check, so assigning the same text again
				// neither cancels nor restarts anything.
				if (_webPlayerUrl != value)
				{
					_webPlayerUrl = value;
					OnUrlChanged();
					OnPropertyChanged("WebPlayerUrl");
				}
			}
		}

		#endregion

	}
}
