/*
 * Runs a content feed export in a modal dialog and defines the data types shared with the feed
 * view. The dialog creates a ContentFeedExporter over the given FeedContexts and file path, wires
 * its events and starts it from the constructor, before the window is shown; handlers that touch
 * controls go through the dispatcher when called off the UI thread. FeedContext wraps one
 * live-data asset set for a scheduled content on a channel and republishes its data and errors as
 * DataChanged. The remaining EventArgs classes carry progress, the retrieval outcome with a
 * continue flag, and errors from exporter to dialog.
 */
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.Assets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Contents
{
	/// <summary>
	/// Interaction logic for ExportContentFeedDialog.xaml.
	/// </summary>
	public partial class ExportContentFeedDialog : Window
	{
		/// <summary>
		/// Created and started in the constructor; stopped by CancelButton_Click.
		/// </summary>
		private ContentFeedExporter _exporter;

		public ExportContentFeedDialog(ICollection<FeedContext> feedContexts, string filePath)
		{
			InitializeComponent();
			_exporter = new ContentFeedExporter(feedContexts, filePath);
			_exporter.ReportProgress += new EventHandler<ExportProgressEventArgs>(Exporter_ReportProgress);
			_exporter.GatheringData += new EventHandler(Exporter_GatheringData);
			_exporter.Complete += new EventHandler(Exporter_Complete);
			_exporter.Cancel += new EventHandler(Exporter_Cancel);
			_exporter.SavingFile += new EventHandler(Exporter_SavingFile);
			_exporter.Error += new EventHandler<ErrorEventArgs>(Exporter_Error);
			_exporter.RetrievalComplete += new EventHandler<RetrievalCompleteEventArgs>(Exporter_RetrievalComplete);
			_exporter.Start();
		}

		// Exporter event handlers.

		private void Exporter_SavingFile(object sender, EventArgs e)
		{
			ShowMessage("Saving file for exported content feed data.");
		}

		private void Exporter_Complete(object sender, EventArgs e)
		{
			Complete();
		}

		private void Exporter_Cancel(object sender, EventArgs e)
		{
			Cancel();
		}

		private void Exporter_RetrievalComplete(object sender, RetrievalCompleteEventArgs e)
		{
			if(e.HasError)
			{
				// Asks only when retrieval had errors; ContinueOperation stays true unless the
				// user answers No.
				MessageBoxResult result = MessageBox.Show("There were errors retrieving the content feed data, so the resulting file may be incomplete. Continue anyway?", "Error Retrieving Data", MessageBoxButton.YesNo);
				e.ContinueOperation = result == MessageBoxResult.Yes;
			}
		}

		private void Exporter_Error(object sender, ErrorEventArgs e)
		{
			ShowMessage("An error occurred: " + e.Exception.Message);
		}

		private void Exporter_ReportProgress(object sender, ExportProgressEventArgs e)
		{
			Action action = delegate
			{
				// Progress is a percentage used directly as the bar's Value.
				Progress.Value = e.Progress;
			};

			if(Dispatcher.CheckAccess())
				action();
			else
				Dispatcher.BeginInvoke(action);
		}

		private void Exporter_GatheringData(object sender, EventArgs e)
		{
			ShowMessage("Gathering content feed data.");
		}

		// Dialog control event handlers.

		public void ShowMessage(string message)
		{
			// Callable from any thread: off the UI thread it re-posts itself through the
			// dispatcher and returns.
			if(!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(
					new Action(() => ShowMessage(message))
				);
				return;
			}

			MessageBlock.Text = message;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Stops the exporter before closing; after completion the button reads OK but still
			// takes this path, so the dialog closes with DialogResult false either way.
			_exporter.Stop();
			Cancel();
		}

		// Window control methods.

		private void Cancel()
		{
			Action action = delegate
			{
				// DialogResult can only be set on a window shown with ShowDialog, as the feed view
				// does.
				DialogResult = false;
				Close();
			};

			if(Dispatcher.CheckAccess())
				action();
			else
				Dispatcher.BeginInvoke(action);
		}

		private void Complete()
		{
			Action action = delegate
			{
				// Leaves the dialog open and relabels the button, so the user closes it.
				ShowMessage("Export completed successfully.");
				CancelButton.Content = "OK";	
			};

			if(Dispatcher.CheckAccess())
				action();
			else
				Dispatcher.BeginInvoke(action);
		}
	}

	/// <summary>
	/// FeedContext fills either Items (with a null Exception) on an update or Exception (with null
	/// Items) on an error.
	/// </summary>
	public class DataChangedArgs : EventArgs
	{
		public DataChangedArgs(IEnumerable<Event> items, Exception exception)
		{
			Items = items;
			Exception = exception;
		}

		public IEnumerable<Event> Items { get; private set; }
		public Exception Exception { get; private set; }
	}

	/// <summary>
	/// Each instance is one page's data source: a player context for a Machine built from the
	/// channel, plus a live-data asset set for the scheduled content. It never sets Items itself;
	/// the listener stores received data there, while OnDataChanged records Exception.
	/// </summary>
	public class FeedContext : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FeedContext"/> class.
		/// </summary>
		public FeedContext(Channel channel, ScheduledContent schContent, IDataProviderHelper dataHelper)
		{
			ScheduledContent = schContent;
			PlayerContext = new BasicContext(new Machine(channel), dataHelper);
			Assets = new LiveDataPlayerAssets(schContent.Content, PlayerContext);
			Assets.DataUpdated += new EventHandler<LiveDataEventArgs>(Assets_DataUpdated);
			Assets.Error += new EventHandler<AssetsErrorEventArgs>(Assets_Error);
		}

		~FeedContext()
		{
			Dispose(false);
		}

		public event EventHandler<DataChangedArgs> DataChanged;

		public ScheduledContent ScheduledContent { get; private set; }
		public IPlayerContext PlayerContext { get; private set; }
		public LiveDataPlayerAssets Assets { get; private set; }
		private IEnumerable<Event> _items;
		public IEnumerable<Event> Items
		{
			get
			{
				lock (_lock)
					return _items;
			}
			set
			{
				lock (_lock)
					_items = value;
			}
		}
		private Exception _exception;
		public Exception Exception
		{
			get
			{
				lock (_lock)
					return _exception;
			}
			private set
			{
				lock (_lock)
					_exception = value;
			}
		}

		public bool RetrievalCompleted()
		{
			// True once data has been stored in Items or an error recorded; a successful update
			// resets Exception to null.
			lock (_lock)
				return _items != null || _exception != null;
		}

		private bool _isDisposed;
		private object _lock = new object();

		private void Assets_DataUpdated(object sender, LiveDataEventArgs e)
		{
			OnDataChanged(e.Data, null);
		}

		private void Assets_Error(object sender, AssetsErrorEventArgs e)
		{
			OnDataChanged(null, e.RuntimeError.Exception);
		}

		private void OnDataChanged(IEnumerable<Event> items, Exception exception)
		{
			// Exception is recorded before raising, and the handler is copied to a local, so an
			// unsubscribe between the null check and the call cannot null it.
			Exception = exception;
			EventHandler<DataChangedArgs> handler = this.DataChanged;
			if(handler != null)
				handler(this, new DataChangedArgs(items, exception));
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// Runs once; handlers are removed only on explicit disposal, but Assets is disposed on
			// both paths.
			lock (_lock)
			{
				if (_isDisposed)
					return;
				_isDisposed = true;
			}

			if(disposing)
			{
				Assets.DataUpdated -= new EventHandler<LiveDataEventArgs>(Assets_DataUpdated);
				Assets.Error -= new EventHandler<AssetsErrorEventArgs>(Assets_Error);
			}
			Assets.Dispose();
		}
	}
	class ExportProgressEventArgs : EventArgs
	{
		public ExportProgressEventArgs(int percent)
		{
			Progress = percent;
		}

		public int Progress { get; private set; }
	}

	class RetrievalCompleteEventArgs : EventArgs
	{
		public RetrievalCompleteEventArgs(bool hasError)
		{
			HasError = hasError;
			// Defaults to true, so the export continues unless a RetrievalComplete handler sets it
			// to false.
			ContinueOperation = true;
		}

		public bool HasError { get; private set; }
		public bool ContinueOperation { get; set; }
	}

	/// <summary>
	/// Declared in this namespace, so code in it resolves ErrorEventArgs to this type rather than
	/// to System.IO.ErrorEventArgs from the using directive.
	/// </summary>
	class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(Exception ex)
		{
			Exception = ex;
		}

		public Exception Exception { get; private set; }
	}
}
