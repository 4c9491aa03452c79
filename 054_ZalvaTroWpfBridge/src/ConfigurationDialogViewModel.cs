/*
 * Combines three configuration view models (device, profile, channel selection) into one dialog
 * view model. Its dirty and valid state also takes in every channel in the channel list, and
 * changes of validity are passed on so bound commands can refresh. Channel adds and removes are
 * copied into the device view model, and profile changes update the device's running flag and each
 * channel's related profile. Prompts, saving, closing and service control are sent as messages
 * through the MvvmLight default messenger, so a registered recipient does the actual work. A save
 * runs in a fixed order: an optional share prompt, BeforeSaveMessage, writing into a SaveState,
 * then SaveMessage, whose callback marks everything clean or reports the error.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using static ZalvaTro.ContentPlayerShared.ContentPlayerCore;
using ZalvaTro.PlayerManagerLink;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using ZalvaTro.WpfBridge.Controls;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using static Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Dialogs = ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.WpfBridge
{
	public class ConfigurationDialogViewModel : ConfigurationViewModel
	{
		readonly DeviceConfigurationViewModel _deviceConfigurationViewModel;
		readonly ChannelSelectionViewModel _channelSelectionViewModel;
		readonly ProfileConfigurationViewModel _profileConfigurationViewModel;

		bool _isServiceInstalled;
		bool _canControlService;
		bool _isServiceRunning;
		bool _isServiceToggling;
		/// <summary>
		/// Starts as true, so the exit command can run before any setter is called.
		/// </summary>
		bool _canExitPlayer = true;
		/// <summary>
		/// Only the setter copies this flag into the device view model, so the starting value of
		/// true is never pushed there.
		/// </summary>
		bool _isOnPlayerMachine = true;
		bool _isStandalone = true;
		ConfigurationDialogResult _dialogResult;
		string _errorDetails;

		/// <summary>
		/// The commands come from MvvmLight's CommandWpf namespace and refresh their can-execute
		/// state through CommandManager. That is why the setters below call
		/// InvalidateRequerySuggested after a change.
		/// </summary>
		public ConfigurationDialogViewModel(DeviceConfigurationViewModel deviceConfigurationViewModel, ProfileConfigurationViewModel profileConfigurationViewModel, ChannelSelectionViewModel channelSelectionViewModel)
		{
			_deviceConfigurationViewModel = deviceConfigurationViewModel;
			_profileConfigurationViewModel = profileConfigurationViewModel;
			_channelSelectionViewModel = channelSelectionViewModel;

			ExitPlayerCommand = new RelayCommand(ExitPlayer, GetCanExitPlayer);
			SubmitCommand = new RelayCommand(Submit, GetCanSubmit);
			ToggleServiceRunningCommand = new RelayCommand(ToggleServiceRunning, CanToggleServiceRunning);
			StartTaskManagerCommand = new RelayCommand(StartTaskManager, CanStartTaskManager);

			// Channels already in the collection at this point are not subscribed and not passed
			// to the device view model; only channels added later are.
			foreach(var vm in AllViewModels)
				vm.PropertyChanged += ConfigurationViewModel_PropertyChanged;

			_channelSelectionViewModel.Channels.CollectionChanged += Channels_CollectionChanged;
			_profileConfigurationViewModel.PropertyChanged += Profile_PropertyChanged;
		}

		/// <summary>
		/// Builds a new array on each read, always in the order device, profile, channel selection.
		/// IsDirty, IsValid, MarkClean and Cleanup all loop over it.
		/// </summary>
		IEnumerable<ConfigurationViewModel> AllViewModels
		{
			get
			{
				return new ConfigurationViewModel[]
				{
					_deviceConfigurationViewModel,
					_profileConfigurationViewModel,
					_channelSelectionViewModel,
				};
			}
		}

		/// <summary>
		/// Undoes the subscriptions made in the constructor after asking each child view model to
		/// clean up, then runs the base cleanup last.
		/// </summary>
		public override void Cleanup()
		{
			foreach(var vm in AllViewModels)
			{
				vm.Cleanup();
				vm.PropertyChanged -= ConfigurationViewModel_PropertyChanged;
			}

			_channelSelectionViewModel.Channels.CollectionChanged -= Channels_CollectionChanged;
			_profileConfigurationViewModel.PropertyChanged -= Profile_PropertyChanged;

			base.Cleanup();
		}

		public override bool IsDirty
		{
			// True as soon as any child view model or any single channel reports changes; Any
			// stops at the first match.
			get { return AllViewModels.Any(vm => vm.IsDirty) || _channelSelectionViewModel.Channels.Any(c => c.IsDirty); }
		}

		public override bool IsValid
		{
			// All over an empty channel list returns true, so having no channels never makes the
			// dialog invalid on its own.
			get { return AllViewModels.All(vm => vm.IsValid) && _channelSelectionViewModel.Channels.All(c => c.IsValid); }
		}

		/// <summary>
		/// Only IsValid is passed on; the requery makes SubmitCommand run GetCanSubmit again when
		/// validity changes.
		/// </summary>
		void ConfigurationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(e.PropertyName == nameof(IsValid))
			{
				RaisePropertyChanged(nameof(IsValid));
				CommandManager.InvalidateRequerySuggested();
			}
		}

		/// <summary>
		/// Only Add and Remove are handled; Reset, Replace and Move change nothing here.
		/// </summary>
		void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach(ChannelConfigurationViewModel channel in e.NewItems)
					{
						channel.PropertyChanged += Channel_PropertyChanged;
						_deviceConfigurationViewModel.AddChannel(channel);
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach(ChannelConfigurationViewModel channel in e.OldItems)
					{
						channel.PropertyChanged -= Channel_PropertyChanged;
						_deviceConfigurationViewModel.RemoveChannel(channel);
					}
					break;
			}
		}

		/// <summary>
		/// Passes on a channel's IsValid change but, unlike the child handler, does not ask
		/// commands to requery.
		/// </summary>
		void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(e.PropertyName == nameof(IsValid))
				RaisePropertyChanged(nameof(IsValid));
		}

		void Profile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case nameof(ProfileConfigurationViewModel.IsValid):
					RaisePropertyChanged(nameof(IsValid));
					break;
				case nameof(ProfileConfigurationViewModel.IsRunning):
					// Keeps the device view model's player-running flag in step with the
					// profile's.
					_deviceConfigurationViewModel.IsPlayerRunning = _profileConfigurationViewModel.IsRunning;
					break;
				case nameof(ProfileConfigurationViewModel.SelectedChannel):
					UpdateRelatedProfiles();
					break;
			}
		}

		/// <summary>
		/// Gives the profile view model as RelatedProfile to each channel whose id matches the
		/// profile's selected channel under Paths.AreChannelIdsEqual, and null to every other
		/// channel. With no selected channel, every channel is cleared.
		/// </summary>
		void UpdateRelatedProfiles()
		{
			foreach(var channel in _channelSelectionViewModel.Channels)
				channel.RelatedProfile = (_profileConfigurationViewModel.SelectedChannel != null && Paths.AreChannelIdsEqual(_profileConfigurationViewModel.SelectedChannel.Id, channel.Id)) ? _profileConfigurationViewModel : null;
		}

		/// <summary>
		/// Clears the child view models first, then each channel, so IsDirty reads false
		/// afterwards.
		/// </summary>
		public override void MarkClean()
		{
			foreach(var vm in AllViewModels)
				vm.MarkClean();

			foreach(var channel in _channelSelectionViewModel.Channels)
				channel.MarkClean();
		}

		#region ExitPlayer command
		public ICommand ExitPlayerCommand { get; }

		public bool CanExitPlayer
		{
			get { return _canExitPlayer; }
			set
			{
				if(_canExitPlayer != value)
				{
					_canExitPlayer = value;
					RaisePropertyChanged(nameof(CanExitPlayer));
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		bool GetCanExitPlayer()
		{
			return CanExitPlayer;
		}

		/// <summary>
		/// Goes through the same checks as closing: invalid input, unsaved changes or a direct
		/// close, with Exit as the result.
		/// </summary>
		void ExitPlayer()
		{
			ConfirmCloseAndSave(ConfigurationDialogResult.Exit);
		}
		#endregion

		#region Submit command
		public ICommand SubmitCommand { get; }

		bool GetCanSubmit()
		{
			return IsValid;
		}

		/// <summary>
		/// Saves with isClosing true and closes with true only inside the success callback. A
		/// failed save or a cancelled share prompt leaves the dialog open.
		/// </summary>
		void Submit()
		{
			Apply(true, () =>
			{
				Close(true);
			});
		}
		#endregion

		#region IsOnPlayerMachine property
		public bool IsOnPlayerMachine
		{
			get { return _isOnPlayerMachine; }
			set
			{
				if(_isOnPlayerMachine != value)
				{
					// The chained assignment stores the value here and in the device view model in
					// one step.
					_isOnPlayerMachine = _deviceConfigurationViewModel.IsOnPlayerMachine = value;
					RaisePropertyChanged(nameof(IsOnPlayerMachine));
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}
		#endregion

		#region IsStandalone property
		public bool IsStandalone
		{
			get { return _isStandalone; }
			set
			{
				if(_isStandalone != value)
				{
					_isStandalone = value;
					RaisePropertyChanged(nameof(IsStandalone));
				}
			}
		}
		#endregion

		#region Service control
		#region IsServiceInstalled property
		public bool IsServiceInstalled
		{
			get { return _isServiceInstalled; }
			set
			{
				if(_isServiceInstalled != value)
				{
					_isServiceInstalled = value;
					RaisePropertyChanged(nameof(IsServiceInstalled));
				}
			}
		}
		#endregion

		#region CanControlService property
		public bool CanControlService
		{
			get { return _canControlService; }
			set
			{
				if(_canControlService != value)
				{
					_canControlService = value;
					RaisePropertyChanged(nameof(CanControlService));
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}
		#endregion

		#region IsServiceRunning property
		public bool IsServiceRunning
		{
			get { return _isServiceRunning; }
			set
			{
				if(_isServiceRunning != value)
				{
					_isServiceRunning = value;
					RaisePropertyChanged(nameof(IsServiceRunning));
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}
		#endregion

		#region IsServiceToggling property
		public bool IsServiceToggling
		{
			get { return _isServiceToggling; }
			set
			{
				if(_isServiceToggling != value)
				{
					_isServiceToggling = value;
					RaisePropertyChanged(nameof(IsServiceToggling));
				}
			}
		}
		#endregion

		/// <summary>
		/// Clears any old error before asking a recipient to refresh the service state.
		/// </summary>
		public void UpdateServiceStatus()
		{
			ErrorMessage = null;
			Messenger.Default.Send(new UpdateServiceStatusMessage());
		}

		#region ToggleServiceRunning command
		public ICommand ToggleServiceRunningCommand { get; }

		bool CanToggleServiceRunning()
		{
			return CanControlService;
		}

		/// <summary>
		/// The actual start or stop is done by whoever receives the message; this method only
		/// clears the error and sends it.
		/// </summary>
		public void ToggleServiceRunning()
		{
			ErrorMessage = null;
			Messenger.Default.Send(new ToggleServiceRunningMessage());
		}
		#endregion
		#endregion

		#region StartTaskManager command

		public ICommand StartTaskManagerCommand { get; }

		bool CanStartTaskManager()
		{
			return IsOnPlayerMachine;
		}

		public void StartTaskManager()
		{
			Messenger.Default.Send(new StartTaskManagerMessage());
		}
		#endregion

		/// <summary>
		/// An invalid configuration gives an OK/Cancel prompt, and OK runs the callback without
		/// saving. Otherwise it saves only when the device view model is dirty, and runs the
		/// callback directly when nothing there changed.
		/// </summary>
		public void ApplyIfDeviceConfigurationIsDirty(Action successCallback)
		{
			if(!IsValid)
			{
				Messenger.Default.Send(new MessageCustomConfigurationDialog(caption: "Configuration",
																			message: "The current configuration is not valid and cannot be saved. Click OK to proceed without saving.",
																			buttons: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageButtons.OKCancel,
																			icon: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageImage.Information,
																			defaultResult: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.Cancel,
																			callback: (ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult msgResult) =>
																			{
																				if(msgResult == ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.OK)
																					successCallback.Invoke(); // discard any changes.
																			}));
			}
			else if(_deviceConfigurationViewModel.IsDirty)
			{
				Apply(isClosing: false, successCallback);
			}
			else
			{
				successCallback?.Invoke();
			}
		}

		/// <summary>
		/// An unknown channel id is logged and the callback is never called. The dirty check looks
		/// only at this channel, but Apply still writes the device settings, the profile and every
		/// new or dirty channel.
		/// </summary>
		public void ApplyIfChannelConfigurationIsDirty(string channelId, Action successCallback)
		{
			var channelViewModel = _channelSelectionViewModel.FindChannel(channelId);

			if(channelViewModel == null)
			{
				Logger.Error("ApplyChannelConfigurationChanges: channel \"" + channelId + "\" not found.");
				return;
			}

			if(!IsValid)
			{
				Messenger.Default.Send(new MessageCustomConfigurationDialog(caption: "Configuration",
																			message: "The current configuration is not valid and cannot be saved. Click OK to proceed without saving.",
																			buttons: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageButtons.OKCancel,
																			icon: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageImage.Information,
																			defaultResult: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.Cancel,
																			callback: (ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult msgResult) =>
																			{
																				if(msgResult == ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.OK)
																					successCallback.Invoke(); // discard any changes.
																			}));
			}
			else if(channelViewModel.IsDirty)
			{
				Apply(isClosing: false, successCallback);
			}
			else
			{
				successCallback?.Invoke();
			}
		}

		/// <summary>
		/// Runs the full save pipeline and calls successCallback only after the save recipient
		/// reports no error. Failures go to HandleApplyFailed instead.
		/// </summary>
		void Apply(bool isClosing, Action successCallback)
		{
			var state = new SaveState(isClosing);

			// The network-share prompt comes before any message is sent; cancelling it leaves
			// state untouched and sends nothing.
			if(_deviceConfigurationViewModel.DidRemoveShareManagement)
			{
				bool? wantRemoveShare = AskUserToRemoveShare();
				if(!wantRemoveShare.HasValue)
					return; // The user changed their mind.

				state.WantRemoveShare = wantRemoveShare.Value;
			}

			// Recipients may set Error, WantRemoveShare and fill in Deployments on the shared
			// state before anything is written into it.
			Messenger.Default.Send(new BeforeSaveMessage(state));

			if(!string.IsNullOrEmpty(state.Error))
			{
				HandleApplyFailed(state);
				return;
			}

			// Calculate updater parameters.
			_deviceConfigurationViewModel.SaveUpdaterCommandLineArguments();

			// Serialize device settings.
			_deviceConfigurationViewModel.Write(state.DeviceSettings);

			// Serialize current profile.
			_profileConfigurationViewModel.Write(state.ProfileSettings);

			// Serialize deployments.
			foreach(var channel in _channelSelectionViewModel.Channels)
			{
				// Only new or dirty channels get deployment settings; unchanged channels are left
				// out of Deployments unless a before-save handler added them.
				if(channel.IsNew || channel.IsDirty)
				{
					// Deployments compares keys without regard to case, so an entry added by a
					// handler under a differently cased id is still found.
					if(!state.Deployments.TryGetValue(channel.Id, out DeploymentSettings deployment))
					{
						// A new channel without an entry is expected and quietly gets default
						// settings; an existing channel without one is logged first.
						if(!channel.IsNew)
							Logger.Error("Configuration dialog: Before-save handler did not provide settings for channel \"" + channel.Id + "\". Creating default.");

						deployment = state.Deployments[channel.Id] = new DeploymentSettings();
					}

					channel.Write(deployment);
				}
			}

			// The recipient must call SaveMessage.Complete to finish; a null or empty error counts
			// as success.
			Messenger.Default.Send(new SaveMessage(state, (SaveState completedState) =>
			{
				if(string.IsNullOrEmpty(completedState.Error))
				{
					MarkClean();
					successCallback?.Invoke();
				}
				else
				{
					HandleApplyFailed(completedState);
				}
			}));
		}

		/// <summary>
		/// Maps Yes to true, No to false, and Cancel or any other result to null. The answer is
		/// only seen if the dialog recipient invokes the callback before Send returns; otherwise
		/// null is returned.
		/// </summary>
		bool? AskUserToRemoveShare()
		{
			bool? result = null;

			Messenger.Default.Send(new MessageCustomConfigurationDialog(caption: "Configuration",
																		message: "Configuration setting to access player as a network share was unchecked. Remove the network share?",
																		buttons: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageButtons.YesNoCancel,
																		icon: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageImage.Information,
																		defaultResult: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.Cancel,
																		callback: (ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult msgResult) =>
																		{
																			switch(msgResult)
																			{
																				case ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.Yes:
																					result = true;
																					break;

																				case ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.No:
																					result = false;
																					break;
																			}
																		}));

			return result;
		}

		/// <summary>
		/// Hands the whole state, including Error, to a recipient for display.
		/// </summary>
		void HandleApplyFailed(SaveState saveState)
		{
			Messenger.Default.Send(new SaveErrorMessage(saveState));
		}

		#region Cancel
		/// <summary>
		/// Closes with false and does no prompting or saving, so unsaved changes are dropped.
		/// </summary>
		public void Cancel()
		{
			Close(false);
		}
		#endregion

		void Close(bool? dialogResult)
		{
			Messenger.Default.Send(new CloseMessage(dialogResult));
		}

		/// <summary>
		/// With invalid input, OK closes and drops the changes. When something is dirty, Yes saves
		/// and closes on success, No closes without saving, and Cancel does nothing. When nothing
		/// changed, it closes at once. In every closing path the dialog result is set first.
		/// </summary>
		void ConfirmCloseAndSave(ConfigurationDialogResult dialogResult)
		{
			if(!IsValid)
			{
				Messenger.Default.Send(new MessageCustomConfigurationDialog(caption: "Configuration",
																			message: "The current configuration is not valid and cannot be saved. Click OK to discard changes and close anyway.",
																			buttons: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageButtons.OKCancel,
																			icon: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageImage.Information,
																			defaultResult: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.Cancel,
																			callback: (ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult msgResult) =>
																			{
																				if(msgResult == ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.OK)
																					SetResultAndClose(dialogResult); // discard any changes.
																			}));
			}
			else if(IsDirty)
			{
				// Yes is the default button, so confirming the prompt saves.
				Messenger.Default.Send(new MessageCustomConfigurationDialog(caption: "Configuration",
																			message: "Save configuration changes?",
																			buttons: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageButtons.YesNoCancel,
																			icon: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageImage.Information,
																			defaultResult: ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult.Yes,
																			callback: (ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageResult msgResult) =>
																			{
																				switch(msgResult)
																				{
																					case MessageResult.Yes:
																						Apply(isClosing: true, () => SetResultAndClose(dialogResult)); // save changes.
																						break;
																					case MessageResult.No:
																						SetResultAndClose(dialogResult); // discard any changes.
																						break;
																				}
																			}));
			}
			else
			{
				SetResultAndClose(dialogResult);
			}
		}

		/// <summary>
		/// Sets the result before sending the close message, so whoever handles the close can read
		/// DialogResult.
		/// </summary>
		void SetResultAndClose(ConfigurationDialogResult dialogResult)
		{
			DialogResult = dialogResult;
			Close(true);
		}

		/// <summary>
		/// Indicates what actions to perform after closing.
		/// </summary>
		public ConfigurationDialogResult DialogResult
		{
			get { return _dialogResult; }
			private set
			{
				if(_dialogResult != value)
				{
					_dialogResult = value;
					RaisePropertyChanged(nameof(DialogResult));
				}
			}
		}

		#region ErrorDetails property

		/// <summary>
		/// Whitespace-only text is stored as null, so blank details and null count as equal and
		/// raise no change event.
		/// </summary>
		public string ErrorDetails
		{
			get { return _errorDetails; }
			protected set
			{
				if(string.IsNullOrWhiteSpace(value))
					value = null;

				if(_errorDetails != value)
				{
					_errorDetails = value;
					RaisePropertyChanged(nameof(ErrorDetails));
				}
			}
		}
		#endregion

		/// <summary>
		/// Sets both values together; details that are blank end up as null.
		/// </summary>
		public void SetErrorMessage(string message, string details)
		{
			ErrorMessage = message;
			ErrorDetails = details;
		}

		#region Messages
		public class UpdateServiceStatusMessage
		{
		}

		public class ToggleServiceRunningMessage
		{
		}

		public class StartTaskManagerMessage
		{
		}

		/// <summary>
		/// Carries the value the dialog closes with: true from Submit and other closing paths,
		/// false from Cancel.
		/// </summary>
		public class CloseMessage
		{
			public CloseMessage(bool? dialogResult)
			{
				DialogResult = dialogResult;
			}

			public bool? DialogResult { get; }
		}

		#region Saving
		public class BeforeSaveMessage
		{
			public BeforeSaveMessage(SaveState state)
			{
				State = state;
			}

			/// <summary>
			/// Allows handlers to set Error and WantRemoveShare.
			/// </summary>
			public SaveState State { get; }
		}

		/// <summary>
		/// Pairs the state with the callback that Apply waits on; Complete is the only way that
		/// callback runs.
		/// </summary>
		public class SaveMessage
		{
			public SaveMessage(SaveState saveState, Action<SaveState> callback)
			{
				State = saveState;
				_callback = callback;
			}

			public SaveState State { get; }

			/// <summary>
			/// Writes the error into the shared state and then invokes the callback with that same
			/// object.
			/// </summary>
			public void Complete(string error)
			{
				State.Error = error;
				_callback?.Invoke(State);
			}

			readonly Action<SaveState> _callback;
		}

		public class SaveErrorMessage
		{
			public SaveErrorMessage(SaveState state)
			{
				State = state;
			}

			public SaveState State { get; }
		}

		/// <summary>
		/// Shared by BeforeSaveMessage, SaveMessage and SaveErrorMessage for one save. Recipients
		/// and Apply fill in the same instance.
		/// </summary>
		public class SaveState
		{
			public SaveState(bool isDialogClosing)
			{
				IsDialogClosing = isDialogClosing;
				Error = null;
			}

			public DeviceSettings DeviceSettings { get; } = new DeviceSettings();
			public ProfileSettings ProfileSettings { get; } = new ProfileSettings();
			/// <summary>
			/// Keys are channel ids compared with OrdinalIgnoreCase, so ids that differ only by
			/// case share one entry.
			/// </summary>
			public Dictionary<string, DeploymentSettings> Deployments { get; } = new Dictionary<string, DeploymentSettings>(StringComparer.OrdinalIgnoreCase);
			public bool IsDialogClosing { get; }
			public bool WantRemoveShare { get; set; }
			public string Error { get; set; }
		}
		#endregion
		#endregion
	}
}
