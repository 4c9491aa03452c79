/*
 * Drives a publish-to-cloud dialog. The constructor builds a DeploymentPublisher for the channel
 * and subscribes to its events. StartAsync runs Deploy on a thread-pool task, and the event
 * handlers turn publisher events into Message, Progress and a list of status items. Every handler
 * returns early once the dialog has been cancelled. Stop ends a run as either a success or a
 * failure and turns the cancel button into Close. HandleErrorOrCancel invokes the cloud app error
 * callback at most once, and a successful Stop marks the run as handled, so a later Cancel does
 * not fire that callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Shared;
using ContentManager.Util;
using ZalvaTro.Deploy;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using static Logging;

namespace ContentManager.UI.ViewModels.Deployment;

public class DeploymentDialogViewModel : MvvmViewModelBase
{
	#region Fields

	/// <summary>
	/// Progress jumps to 50 when export starts, and file transfer then fills the remaining half.
	/// </summary>
	private const double ExportStartPercent = 50f;

	private string _message;
	private bool _isError;
	private bool _hasWarnings;
	private double _progress;
	private bool _canceled;
	private bool _cancelShown;
	private string _cancelName = "Cancel";
	private bool _handledError;

	#endregion

	public DeploymentDialogViewModel(
		IDataProviderHelper dataHelper,
		string deploymentId,
		Channel channel,
		DeploymentOptions options,
		MachineDeploymentType originalDeploymentType,
		DeploymentMode mode)
	{
		// The title prefers the app manifest name and falls back to the channel name.
		ChannelName = options.AppManifest?.Name ?? channel.Name;
		Publisher = new DeploymentPublisher(
			dataHelper,
			deploymentId,
			channel,
			Signage.Settings.DownloadService,
			options,
			null,
			new[] { originalDeploymentType },
			mode)
		{
			Builder = new DeploymentDataBuilder(dataHelper),
			ContentChecker = new UnsupportedContentChecker()
		};

		Publisher.Completed += Publisher_Completed;

		Publisher.DeploymentComplete += Publisher_DeploymentComplete;
		Publisher.Error += Publisher_Error;
		Publisher.FileTransferProgress += Publisher_FileTransferProgress;
		Publisher.ProblemProgress += Publisher_ProblemProgress;
		Publisher.ProblemsFound += Publisher_ProblemsFound;
		Publisher.Progress += Publisher_Progress;

		// The button cancels the run and then asks the view to close with a false result.
		CancelCommand = new RelayCommand(Close);
	}

	private DeploymentPublisher Publisher { get; }
	private string ChannelName { get; }

	public ObservableCollection<DeploymentStatusItemViewModel> StatusItems { get; } = new();

	public event EventHandler<FieldEventArgs<bool>> CloseRequested;

	protected void OnCloseRequested(FieldEventArgs<bool> e)
	{
		CloseRequested?.Invoke(this, e);
	}

	public event EventHandler<FieldEventArgs<string>> Error;

	protected virtual void OnError(FieldEventArgs<string> e)
	{
		Error?.Invoke(this, e);
	}

	private void OnError(Exception ex)
	{
		HandleErrorOrCancel();
		Logging.Logger.Error("Deployment error.", ex);
		OnError(
			FieldEventArgs.Create("Unexpected error. See log for details."));
	}

	private void HandleErrorOrCancel()
	{
		// Guards against invoking the error callback twice, for example when both a fatal error
		// and a user cancel occur.
		if (_handledError)
		{
			return;
		}
		if (Publisher.Mode == DeploymentMode.ExportCloudApp)
		{
			Publisher.Options.CloudAppErrorCallback?.Invoke();
		}

		_handledError = true;
	}

	public string Title { get { return $"Publishing '{ChannelName}' to Cloud"; } }
	public string Message { get => _message; set { SetProperty(ref _message, value); } }
	public bool IsError { get => _isError; set { SetProperty(ref _isError, value); } }
	public bool HasWarnings { get => _hasWarnings; set { SetProperty(ref _hasWarnings, value); } }
	public double Progress { get => _progress; set { SetProperty(ref _progress, value); } }

	public IRelayCommand CancelCommand { get; }

	public string CancelName { get => _cancelName; set { SetProperty(ref _cancelName, value); } }
	public bool CancelShown { get => _cancelShown; set { SetProperty(ref _cancelShown, value); } }

	public async Task StartAsync()
	{
		await Task.Run(
			() =>
			{
				try
				{
					RegistryTweaks.CheckForCustomZalvatroCommonDataPath();
					Message = "Processing...";
					// Runs inside Task.Run, so publisher events and the property changes they
					// raise arrive off the UI thread.
					Publisher.Deploy();
				}
				catch (Exception ex)
				{
					// Any exception from Deploy is logged and reported through the Error event
					// with a generic message.
					OnError(ex);
				}
			});
	}

	public void Cancel()
	{
		// Makes Cancel idempotent, because Close and an external caller may both call it.
		if (_canceled)
		{
			return;
		}

		_canceled = true;
		// The flag is set before the publisher is cancelled, so events raised during cancellation
		// are ignored by every handler.
		Publisher.Cancel();
		HandleErrorOrCancel();
		Cleanup();
	}

	private void Close()
	{
		Cancel();
		OnCloseRequested(FieldEventArgs.Create(false));
	}

	#region Deployment Event Handlers

	private void Publisher_Completed(object sender, EventArgs e)
	{
		if (_canceled)
		{
			return;
		}
	}

	private void Publisher_DeploymentComplete(object sender, DeploymentCompleteEventArgs e)
	{
		if (_canceled)
		{
			return;
		}

		// A completion that carries an error does not end the run here.
		if (e.Error == null)
		{
			Stop(false);
		}
	}

	private void Publisher_Error(object sender, DeploymentErrorEventArgs e)
	{
		if (_canceled)
		{
			return;
		}

		AddStatusItem(DeploymentStatusLevel.Error, e.Message, e.Error?.Message);
		// A recoverable error only adds a status item; only an error that cannot continue ends the
		// run as failed.
		if (!e.CanContinue)
		{
			Stop(true);
		}
	}

	private void Publisher_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
	{
		if (_canceled)
		{
			return;
		}

		if (Publisher.CurrentState == DeploymentState.Export)
		{
			// Maps transfer progress onto the 50 to 100 range: 40 percent complete gives 50 + 20 =
			// 70.
			Progress = ExportStartPercent + (e.PercentComplete / 2d);
		}
	}

	private void Publisher_ProblemProgress(object sender, DeploymentProblemProgressEventArgs e)
	{
		if (_canceled)
		{
			return;
		}
	}

	private void Publisher_ProblemsFound(object sender, DeploymentProblemsFoundEventArgs e)
	{
		if (_canceled)
		{
			return;
		}

		// All problems in one batch share a level: Error if the batch is fatal or needs the user,
		// otherwise Warning.
		var level = e.FatalError || e.UserInterventionRequired
			? DeploymentStatusLevel.Error
			: DeploymentStatusLevel.Warning;
		foreach (var problem in e.DeploymentProblems)
		{
			AddStatusItem(level, problem.Description, problem.SourceText);
		}

		if (e.FatalError || e.UserInterventionRequired)
		{
			Stop(true);
		}
	}

	private void Publisher_Progress(object sender, DeploymentProgressEventArgs e)
	{
		if (_canceled)
		{
			return;
		}

		if (e.CurrentState == DeploymentState.ProblemFinder)
		{
			Message = "Performing system checks...";
		}
		else if (e.CurrentState == DeploymentState.ProblemResolver)
		{
			Progress = 10f;
		}
		else if (e.CurrentState == DeploymentState.MetadataPublisher)
		{
			if (e.StatusEvent == DeploymentProgressEvent.Executing)
			{
				Progress = 25f;
				// Reports accessible content only if no warning or error item has been recorded so
				// far.
				if (!HasWarnings)
				{
					AddStatusItem(DeploymentStatusLevel.Success, "Content is accessible");
				}
			}

			Message = "Packaging...";
		}
		else if (e.CurrentState == DeploymentState.Export)
		{
			if (e.StatusEvent == DeploymentProgressEvent.UploadingContent)
			{
				Message = "Uploading...";
			}
			else if (e.StatusEvent == DeploymentProgressEvent.Executing)
			{
				Progress = ExportStartPercent;
				if (Publisher.Mode == DeploymentMode.ExportCloudApp)
				{
					// The thumbnail line appears only when the configured thumbnail file exists.
					// The control-types line is always added in this mode.
					if (System.IO.File.Exists(Publisher.Options.CloudAppThumbnailPath))
					{
						AddStatusItem(DeploymentStatusLevel.Success, "Thumbnail image OK");
					}

					AddStatusItem(DeploymentStatusLevel.Success, "Control types are valid");
				}
			}
		}
	}

	#endregion

	private void AddStatusItem(DeploymentStatusLevel level, string message, string fullMessage = null)
	{
		// Runs the add at once when already on the UI thread, and otherwise queues it to the
		// dispatcher, because StatusItems is bound to the view.
		DispatcherHelper.CheckBeginInvokeOnUI(() => AddStatusItemInternal(level, message, fullMessage));
	}

	private void AddStatusItemInternal(DeploymentStatusLevel level, string message, string fullMessage = null)
	{
		StatusItems.Add(new DeploymentStatusItemViewModel
		{
			Level = level,
			Message = message,
			FullMessage = fullMessage
		});

		if (level is DeploymentStatusLevel.Error or DeploymentStatusLevel.Warning)
		{
			// Any Error or Warning item sets HasWarnings. Nothing resets it during the dialog's
			// life.
			HasWarnings = true;
		}
	}

	private void Stop(bool isError)
	{
		if (!isError)
		{
			_handledError = true;
			AddStatusItem(DeploymentStatusLevel.Finale, "Congratulations! Publish completed. You may now close this window.");
			// Scans a copy of the items added so far to choose between plain success and "with
			// errors".
			var hasErrors = new List<DeploymentStatusItemViewModel>(StatusItems).Any(i => i.Level == DeploymentStatusLevel.Error);
			Message = $"Your app has been successfully published{(hasErrors ? " with errors" : "")}.";
		}
		else
		{
			// A failure runs the error callback unless it has already run.
			HandleErrorOrCancel();
			Message = "Your app has failed to publish with errors.";
		}
		IsError = isError;
		Progress = 100;
		// Turns the cancel button into a visible Close button for both outcomes.
		CancelName = "Close";
		CancelShown = true;
	}
}
