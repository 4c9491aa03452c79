/*
 * Runs a periodic autosave on a Windows Forms timer for one data helper at a time. Start discards
 * any earlier timer and, given a connection and a positive interval in minutes, starts a new one.
 * Each tick saves only when not paused, no save is already running, changes are pending and
 * storage has no updates from elsewhere. ExecuteSave pauses ticks while it runs, shows a progress
 * form around a thread-pool save and maps a save conflict to Canceled. AutosaveBegin and
 * AutosaveEnd report each attempt, and Pause and Resume share a nesting counter guarded by a lock.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Logging;
using ContentManager.Services;
using ContentManager.Services.SaveConflicts;
using ContentManager.UI.Controls;

namespace ContentManager.UI.Saving
{
	internal static class Autosave
	{
		/// <summary>
		/// Raised right before a save runs, with a null sender and event args holding only the
		/// connection.
		/// </summary>
		public static event EventHandler AutosaveBegin;
		/// <summary>
		/// Raised once per attempted save: after ExecuteSave finishes, or from the tick when the
		/// save was canceled or failed before running.
		/// </summary>
		public static event EventHandler AutosaveEnd;

		/// <summary>
		/// The interval is in minutes, so 5 gives 5 * 60 * 1000 = 300000 ms; a zero or negative
		/// interval or a missing connection leaves autosave stopped. The pause count is reset only
		/// when a new timer is created.
		/// </summary>
		public static void Start(IDataProviderHelper dataHelper, int interval)
		{
			lock (_lock)
			{
				DisposeTimer();
				_dataHelper = dataHelper;

				if ((dataHelper != null) && (dataHelper.ConnectionInfo!= null) && (interval > 0))
				{
					_timer = new Timer();
					_timer.Interval = interval * 60 * 1000; // minutes to milliseconds
					_timer.Tick += _timer_Tick;
					_timer.Start();
					_pauseCounter = 0;
				}
			}
		}

		/// <summary>
		/// True while any Pause call still lacks its matching Resume.
		/// </summary>
		private static bool IsPaused
		{
			get
			{
				return (_pauseCounter > 0);
			}
		}

		/// <summary>
		/// Counts nested pauses, but only while a timer exists, so a Pause made before Start is
		/// dropped.
		/// </summary>
		public static void Pause()
		{
			lock (_lock)
			{
				if (_timer != null)
				{
					_pauseCounter += 1;
				}
			}
		}

		/// <summary>
		/// Never takes the counter below zero, so extra Resume calls have no effect.
		/// </summary>
		public static void Resume()
		{
			lock (_lock)
			{
				if (_timer != null && _pauseCounter > 0)
				{
					_pauseCounter -= 1;
				}
			}
		}

		/// <summary>
		/// The field is cleared before the timer is disabled and unhooked, so code running
		/// afterward sees no timer.
		/// </summary>
		private static void DisposeTimer()
		{
			var timer = _timer;
			if (timer != null)
			{
				_timer = null;
				timer.Enabled = false;
				timer.Tick -= _timer_Tick;
				timer.Dispose();
			}
		}

		private static void DisposeProgressForm()
		{
			var progressForm = _progressForm;
			if (progressForm != null)
			{
				_progressForm = null;
				progressForm.Dispose();
			}
		}

		/// <summary>
		/// Integer division drops partial minutes, so an interval of 300000 ms logs 5.
		/// </summary>
		async static void _timer_Tick(object sender, EventArgs e)
		{
			var intervalMinutes = _timer.Interval / (1000 * 60);
			if (IsPaused)
			{
				Logger.InfoFormat("Autosave is currently paused - skipping save. Current autosave interval is {0} minutes.", intervalMinutes);
				return;
			}

			// Without a connection, or while a save is running, the tick returns without logging
			// or raising events.
			if ((_dataHelper.ConnectionInfo != null) && (!_dataHelper.IsSaving))
			{
				var result = Result.Error;
				var saveAttempted = false;
				var saveExecuted = false;
				var detailedMessage = String.Empty;
				try
				{
					// With no pending changes, saveAttempted stays false and no events are raised.
					if (_dataHelper.PendingChanges.Count > 0)
					{
						saveAttempted = true; // Flag that we're about to attempt a save                        
						// When storage has updates, the save is skipped and the finally block
						// raises AutosaveEnd with Canceled and the message set here.
						var noStorageUpdates = !_dataHelper.StorageHasUpdates();
						if (noStorageUpdates)
						{
							OnAutosaveBegin();
							// Perform the save asynchronously since it can take a while.
							await ExecuteSave();
							saveExecuted = true;
						}
						else
						{
							detailedMessage = "Autosave was canceled because recent updates have been made to the database.  Please resolve by saving manually or refreshing.";
							var logMessage = String.Format("Autosave canceled at {0} local time due recent database updates by other users.", DateTime.Now);
							Logger.Warn(logMessage);
							result = Result.Canceled;
						}
					}
				}
				catch (Exception exp)
				{
					result = Result.Error;
					Logger.Warn("Unexpected problem while autosaving.", exp);
					Resume();
				}
				finally
				{
					// ExecuteSave raises its own AutosaveEnd, so this raises it only for cancels
					// and for failures before the save finished.
					if (saveAttempted && (!saveExecuted))
					{
						OnAutosaveEnd(detailedMessage, result);
						// don't ignore this - wait for user to also do manual save or refresh
					}
				}
			}
		}

		/// <summary>
		/// Pauses first so ticks that arrive during a long save are skipped, and disposes any
		/// progress form left from the last save.
		/// </summary>
		async static Task ExecuteSave()
		{
			Pause();
			DisposeProgressForm();

			var intervalMinutes = _timer.Interval / (1000 * 60);
			var operationDescription = String.Format("Saving data to {0}.\nCurrent autosave interval is {1} minutes.", _dataHelper.ConnectionInfo, intervalMinutes);
			_progressForm = new ProgressFormAsync<Result>(delayMilliseconds: 500) { Text = "Autosave Progress", OperationDescription = operationDescription };
			Logger.InfoFormat("Executing autosave - saving to {0}. Current autosave interval is {1} minutes.",
				_dataHelper.ConnectionInfo, intervalMinutes);
			// The save runs on the thread pool so the UI thread stays free while the progress form
			// awaits it.
			var saveTask = Task.Run(() => _dataHelper.Save());
			var result = await _progressForm.RunOperationAsync(_dataHelper, saveTask);
			var logMessage = String.Format("Autosave completed with result: {0}.", result.OperationResult);
			var detailedMessage = String.Empty;
			var saveResult = result.OperationResult;
			// An exception overrides the reported result, but logMessage keeps the original
			// OperationResult.
			if (result.OperationException != null)
			{
				var saveConflictException = result.OperationException as SaveConflictException;
				if (saveConflictException != null)
				{
					detailedMessage = String.Format("Autosave failed due to {0} save conflict(s). Please resolve by saving manually or refreshing.",
						saveConflictException.Conflicts.ConflictCount);
					var logMessageAppendix = String.Format("Autosave failed at {0} local time due to {1} save conflict(s).",
						DateTime.Now, saveConflictException.Conflicts.ConflictCount);
					Logger.Warn(logMessageAppendix);
					// Conflicts are reported as Canceled, not Error, so the user settles them with
					// a manual save or refresh.
					saveResult = Result.Canceled;
				}
				else
				{
					saveResult = Result.Error;
					Logger.Warn("Unexpected problem while autosaving.", result.OperationException);
				}
			}

			if (saveResult == Result.Succeeded)
			{
				Logger.Info(logMessage);
			}
			else
			{
				Logger.Warn(logMessage);
				// don't ignore this - wait for user to also do manual save or refresh
			}

			// AutosaveEnd is raised before Resume, so its handlers run while autosave is still
			// paused.
			OnAutosaveEnd(detailedMessage, saveResult);
			Resume();
		}

		private static void OnAutosaveBegin()
		{
			AutosaveBegin?.Invoke(null, new AutosaveEventArgs(_dataHelper.ConnectionInfo));
		}

		private static void OnAutosaveEnd(string detailedMessage, Result result)
		{
			AutosaveEnd?.Invoke(null, new AutosaveEventArgs(_dataHelper.ConnectionInfo, result, detailedMessage));
		}

		/// <summary>
		/// Guards Start, Pause and Resume; the tick handler reads the shared fields without it.
		/// </summary>
		private static object _lock = new object();
		private static Timer _timer = null;
		private static int _pauseCounter = 0;
		private static IDataProviderHelper _dataHelper;
		/// <summary>
		/// Kept after the save ends and disposed at the start of the next one.
		/// </summary>
		private static ProgressFormAsync<Result> _progressForm = null;
	}
}
