/*
 * Runs an AppImport's Import on a thread-pool thread for async callers. For the length of one call
 * it forwards the import's progress events to an IProgress<int> and answers its cancel checks from
 * a CancellationToken. The handlers are detached in a finally block, even when the import throws
 * or is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel.Apps;
using ContentManager.Util;

namespace ZALVATRO.Import.Apps
{
	public class AppImportTask
	{
		#region Fields

		private readonly AppImport _appImport;
		private IProgress<int> _progressAction;
		private CancellationToken _cancelToken;

		private TaskCompletionSource<SignAppManifest> _tcs = new TaskCompletionSource<SignAppManifest>();
		#endregion

		#region Constructor

		public AppImportTask(AppImport appImport)
		{
			_appImport = appImport;
		}

		#endregion

		#region Private Methods

		private void AppImport_ProgressChanged(object sender, FieldEventArgs<int> e)
		{
			if(_progressAction != null)
			{
				_progressAction.Report(e.Value);
			}
		}

		/// <summary>
		/// Throwing OperationCanceledException from the import's own cancel check aborts Import,
		/// and ExecuteAsync reports it as cancellation.
		/// </summary>
		private void AppImport_CheckCancel(object sender, System.ComponentModel.CancelEventArgs e)
		{
			_cancelToken.ThrowIfCancellationRequested();
		}
		#endregion

		#region Main Methods

		/// <summary>
		/// This is the main entry point which should be called after the object is created.
		/// </summary>
		public async Task<SignAppManifest> ExecuteAsync(string outputParentDirectory, IProgress<int> progressAction, CancellationToken cancelToken)
		{
			_appImport.CheckCancel += AppImport_CheckCancel;
			_appImport.ProgressChanged += AppImport_ProgressChanged;

			_progressAction = progressAction;
			_cancelToken = cancelToken;

			SignAppManifest manifest = null;

			// Task.Run also receives the token, so a cancellation requested before the work starts
			// cancels the task without running Import.
			try
			{
				// Hand your work off to new thread to avoid UI freeze
				manifest = await Task.Run(() =>
				{
					return _appImport.Import(outputParentDirectory);

				}, cancelToken);

			}
			finally
			{
				// Cleanup
				_appImport.CheckCancel -= AppImport_CheckCancel;
				_appImport.ProgressChanged -= AppImport_ProgressChanged;
			}

			// return result
			return manifest;
		}
		#endregion
	}
}
