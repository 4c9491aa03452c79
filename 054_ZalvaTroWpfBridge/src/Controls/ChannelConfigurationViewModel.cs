/*
 * Backs the editing of one channel's deployment settings in a WPF view. It loads values from
 * DeploymentSettings, DeploymentStatus and DeviceSettings through the Read overloads, lets bound
 * controls change them through notifying properties, and writes them back with Write. Most
 * editable setters raise PropertyChanged and call MarkDirty, while the IsDirty override also
 * checks the recurrence list and the connection-properties child, so one flag covers the whole
 * tree. Validation is recomputed by UpdateIsValid whenever the remote mode, the deployment ID, a
 * recurrence or the connection properties change. Work outside the view model, such as refreshing
 * a deployment, clearing the disk cache, purging content or picking a folder, is requested by
 * sending the nested message classes on the default MvvmLight Messenger, with replies coming back
 * through a callback or a property set on the message.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.DeviceManagement;
using ZalvaTro.Base;
using ZalvaTro.PlayerManagerLink;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
// using Util.Windows; (names no namespace in the tree; nothing from it is used)

namespace ZalvaTro.WpfBridge.Controls
{
   public partial class ChannelConfigurationViewModel : ConfigurationViewModel
   {
      #region Inner Class - UpdateSubscriptionMessage

      /// <summary>
      /// Message asking a recipient on the default Messenger to update one subscription;
      /// UpdateSubscription sends it and passes WantRefresh through unchanged.
      /// </summary>
      public class UpdateSubscriptionMessage
      {
         #region Private/Internal Fields

         private readonly SubscriptionViewModel _subscription;
         private readonly bool _wantRefresh;

         #endregion

         #region Constructor

         public UpdateSubscriptionMessage(SubscriptionViewModel subscription, bool wantRefresh)
         {
            _subscription = subscription;
            _wantRefresh = wantRefresh;
         }

         #endregion

         #region Public Properties

         public SubscriptionViewModel Subscription => _subscription;

         public bool WantRefresh => _wantRefresh;

         #endregion
      }

      #endregion

      #region Inner Class - UpdateChannelMessage

      /// <summary>
      /// Sent by UpdateDeployment with the whole channel view model, so the recipient can read any
      /// of its settings; WantRefresh is carried exactly as given.
      /// </summary>
      public class UpdateChannelMessage
      {
         #region Constructor

         public UpdateChannelMessage(ChannelConfigurationViewModel channel, bool wantRefresh)
         {
            Channel = channel;
            WantRefresh = wantRefresh;
         }

         #endregion

         #region Public Properties

         public ChannelConfigurationViewModel Channel { get; }
         
         public bool WantRefresh { get; }

         #endregion
      }
      
      #endregion
      #region Inner Class - UpdateCloudChannelMessage

      /// <summary>
      /// Same shape as UpdateChannelMessage but a distinct type, so Messenger recipients registered
      /// for one type do not receive the other; UpdateCloudDeployment sends it.
      /// </summary>
      public class UpdateCloudChannelMessage
      {
         #region Constructor

         public UpdateCloudChannelMessage(ChannelConfigurationViewModel channel, bool wantRefresh)
         {
            Channel = channel;
            WantRefresh = wantRefresh;
         }

         #endregion

         #region Public Properties

         public ChannelConfigurationViewModel Channel {
            get;
         }
         
         public bool WantRefresh { get; }

         #endregion
      }

      #endregion

      #region Inner Class - PurgeContentMessage
      
      /// <summary>
      /// Carries only the channel ID; PurgeContent sends it and expects nothing back.
      /// </summary>
      public class PurgeContentMessage
      {
         public readonly string ChannelId;

         public PurgeContentMessage(string channelId)
         {
            ChannelId = channelId;
         }
      }

      #endregion

      #region Inner Class - ClearDiskCacheMessage

      /// <summary>
      /// Round-trip message: ClearDiskCache sends it with a callback, and the recipient reports the
      /// outcome by calling Complete.
      /// </summary>
      public class ClearDiskCacheMessage
      {
         #region Private/Internal Fields

         public readonly string ChannelId;
         private readonly Action<bool> _callback;

         #endregion

         #region Constructor

         public ClearDiskCacheMessage(string channelId, Action<bool> callback)
         {
            ChannelId = channelId;
            _callback = callback;
         }

         #endregion

         #region Public Members

         /// <summary>
         /// Forwards the outcome to the callback given at construction; with a null callback the
         /// call does nothing.
         /// </summary>
         public void Complete(bool didClear)
         {
            _callback?.Invoke(didClear);
         }

         #endregion
      }

      #endregion

      #region Inner Class - GetPurgeContentFolderMessage

      /// <summary>
      /// Request and reply in one object: the sender fills CurrPath, the recipient may set NewPath,
      /// and SetPurgeContentFolder reads NewPath once Send returns.
      /// </summary>
      public class GetPurgeContentFolderMessage
      {
         public readonly string CurrPath;

         public GetPurgeContentFolderMessage(string currPath)
         {
            CurrPath = currPath;
            // NewPath starts null so that a recipient which sets nothing leaves the current folder
            // unchanged.
            NewPath = null;
         }
         
         public string NewPath { get; set; }
      }

      #endregion

      #region Private/Internal Fields

      private readonly string _id;
      private readonly bool _isNew;

      private string _deploymentMessage;
      private bool _hasDeploymentError;
      private string _cloudDeploymentMessage;
      private bool _hasCloudDeploymentError;

      /// <summary>
      /// Child view model for connection settings; its PropertyChanged is relayed by
      /// DeploymentConnectionPropertiesViewModel_PropertyChanged and unhooked again in Cleanup.
      /// </summary>
      private readonly RemoteConnectionPropertiesViewModel _deploymentConnectionPropertiesViewModel;

      private ProfileConfigurationViewModel _relatedProfile;
      private bool _isDeploymentIdValid;
      private bool _isPollingScheduleValid;
      private bool _isRemote;
      /// <summary>
      /// Raw cloud flag taken from DeviceSettings; the public IsCloud also requires the cloud
      /// license.
      /// </summary>
      private bool _isCloud;
      private TimeSpan _pollingInterval;
      private bool _wantCheckRetry;
      private int _checkRetryCount;
      private TimeSpan _checkRetryInterval;
      private TimeSpan _commandPollingInterval;
      private bool _wantUsePollingScheduleForCommands;
      private bool _isCommandPollingEnabled;
      private TimeSpan _statusPollingInterval;
      private bool _canSetStatusUploadEnabled;
      private bool _isStatusUploadEnabled;
      private bool _canSetScreenshotUploadEnabled;
      private bool _isScreenshotUploadEnabled;
      private bool _canSetLogUploadEnabled;
      private bool _isLogUploadEnabled;
      private string _deploymentId;
      /// <summary>
      /// Recurrences edited in the view; each added item's PropertyChanged is hooked in
      /// DeploymentRecurrences_CollectionChanged and unhooked when the item is removed.
      /// </summary>
      private readonly ObservableCollection<RecurrenceViewModel> _deploymentRecurrences;
      public const string SelectedDeploymentRecurrencePropertyName = "SelectedDeploymentRecurrence";
      private RecurrenceViewModel _selectedDeploymentRecurrence;
      private readonly ICommand _createDeploymentRecurrenceCommand;
      private readonly ICommand _deleteDeploymentRecurrenceCommand;
      private bool _isPollingScheduleActive;
      private readonly ObservableCollection<SubscriptionViewModel> _subscriptions;
      private DateTime _remoteDeploymentLastCheckTime;
      private DateTime _remoteDeploymentLastDeploymentTime;
      private string _remoteDeploymentLastErrorMessage;
      private DateTime _remoteDeploymentLastErrorTime;
      private DeploymentCheckResult _remoteDeploymentCheckResult;
      private string _diskCacheStatus;
      private bool _wantPurgeContent;
      private int _contentAgeThresholdDays;
      /// <summary>
      /// Filled once in the constructor with one item per PurgeAction value; Read picks the
      /// selected item from this list.
      /// </summary>
      private readonly ObservableCollection<PurgeActionItem> _availablePurgeContentActions;
      private PurgeActionItem _selectedPurgeContentActionItem;
      private string _purgeContentFolder;
      private readonly ICommand _setPurgeContentFolderCommand;
      private LicenseManagerLicenseState _licenseState;

      #endregion

      #region Constructor/Destructor

      /// <summary>
      /// Convenience overload that gives the channel its own fresh connection-properties view
      /// model.
      /// </summary>
      public ChannelConfigurationViewModel(string id, bool isNew)
         : this(id, isNew, new RemoteConnectionPropertiesViewModel())
      {
      }

      /// <summary>
      /// Wires the child view model and the recurrence collection before anything can change them,
      /// so even the first Read is seen by validation and dirty tracking.
      /// </summary>
      public ChannelConfigurationViewModel(string id, bool isNew, RemoteConnectionPropertiesViewModel deploymentConnectionPropertiesViewModel)
      {
         _id = id;
         _isNew = isNew;

         _deploymentConnectionPropertiesViewModel = deploymentConnectionPropertiesViewModel;
         _deploymentConnectionPropertiesViewModel.PropertyChanged += DeploymentConnectionPropertiesViewModel_PropertyChanged;

         _deploymentRecurrences = new ObservableCollection<RecurrenceViewModel>();
         _deploymentRecurrences.CollectionChanged += DeploymentRecurrences_CollectionChanged;
         // The CommandWpf RelayCommand hooks CanExecute into CommandManager.RequerySuggested,
         // which is why several setters below call CommandManager.InvalidateRequerySuggested.
         _createDeploymentRecurrenceCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(CreateDeploymentRecurrence, CanCreateDeploymentRecurrence);
         _deleteDeploymentRecurrenceCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(DeleteDeploymentRecurrence, CanDeleteDeploymentRecurrence);

         _subscriptions = new ObservableCollection<SubscriptionViewModel>();

         // Enum.GetValues returns the values in ascending numeric order, so the list follows the
         // numeric order of the PurgeAction values.
         _availablePurgeContentActions = new ObservableCollection<PurgeActionItem>(
            ((PurgeAction[])Enum.GetValues(typeof(PurgeAction))).Select(a => new PurgeActionItem(a)));
         _setPurgeContentFolderCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(SetPurgeContentFolder, CanSetPurgeContentFolder);
      }

      #endregion

      #region Public ReadOnly Properties

      /// <summary>
      /// A unique identifier for this channel.
      /// </summary>
      public string Id => _id;

      /// <summary>
      /// Decided by Paths from the ID alone, not by any stored flag.
      /// </summary>
      public bool IsDefaultChannel => Paths.IsDefaultChannel(Id);

      /// <summary>
      /// True if this channel was not saved in the file system before.
      /// </summary>
      public bool IsNew => _isNew;      

      #endregion
      #region DeploymentMessage

      /// <summary>
      /// A short message describing the status of this channel. Status and result of the latest deployment.
      /// </summary>
      public string DeploymentMessage
      {
         get {
            return _deploymentMessage;
         }
         private set
         {
            // Blank or whitespace text is stored as null, so an empty and a missing message
            // compare equal and raise no change.
            if (string.IsNullOrWhiteSpace(value)) value = null;

            if (_deploymentMessage != value)
            {
               _deploymentMessage = value;
               RaisePropertyChanged(nameof(DeploymentMessage));
            }
         }
      }
      #endregion
      #region HasDeploymentError

      public bool HasDeploymentError
      {
         get {
            return _hasDeploymentError;
         }
         private set
         {
            if (_hasDeploymentError != value)
            {
               _hasDeploymentError = value;
               RaisePropertyChanged(nameof(HasDeploymentError));
            }
         }
      }

      /// <summary>
      /// Prefixes the message with the current local clock time, giving for example "3:07:09 PM: "
      /// followed by the text returned by Text.RemoveServerSideStackTrace. The result goes to the
      /// cloud pair of properties when IsCloud is true and to the local pair otherwise.
      /// </summary>
      public void SetDeploymentMessage(DateTime time, string message, bool isError)
      {
         string displayMessage = System.DateTime.Now.ToString("h:mm:ss tt") + ": " + Text.RemoveServerSideStackTrace(message);
         
         bool hasError = isError;

         // The early return means a cloud channel updates only the cloud pair in this call and
         // leaves DeploymentMessage and HasDeploymentError as they were.
         if(this.IsCloud) {
            CloudDeploymentMessage = displayMessage;
            HasCloudDeploymentError = hasError;
            
            return;
         }
         
         DeploymentMessage = displayMessage;
         HasDeploymentError = hasError;
      }

      /// <summary>
      /// Computed from IsCloud and CloudDeploymentMessage; the message setter raises the change
      /// notification for it.
      /// </summary>
      public bool IsCloudDeploymentMessageVisible {
         get {
            return IsCloud && !String.IsNullOrWhiteSpace(CloudDeploymentMessage);
         }
      }

      public string CloudDeploymentMessage {
         get => _cloudDeploymentMessage;
         private set
         {
            if (string.IsNullOrWhiteSpace(value)) value = null;

            if (_cloudDeploymentMessage != value)
            {
               _cloudDeploymentMessage = value;
               
               RaisePropertyChanged(nameof(CloudDeploymentMessage));
               // Raised here because the visibility getter reads the field that was just changed.
               RaisePropertyChanged(nameof(IsCloudDeploymentMessageVisible));
            }
         }
      }
      
      public bool HasCloudDeploymentError
      {
         get {
            return _hasCloudDeploymentError;
         }
         private set
         {
            if (_hasCloudDeploymentError != value)
            {
               _hasCloudDeploymentError = value;
               RaisePropertyChanged(nameof(HasCloudDeploymentError));
            }
         }
      }

      #endregion

      #region Cleanup

      /// <summary>
      /// Detaches the handlers hooked in the constructor so the child and the collection no longer
      /// call back into this instance, then cleans up the child before the base.
      /// </summary>
      public override void Cleanup()
      {
         _deploymentConnectionPropertiesViewModel.PropertyChanged -=
            DeploymentConnectionPropertiesViewModel_PropertyChanged;

         _deploymentRecurrences.CollectionChanged -= DeploymentRecurrences_CollectionChanged;

         _deploymentConnectionPropertiesViewModel.Cleanup();
         base.Cleanup();
      }

      #endregion
      #region DeploymentConnectionPropertiesViewModel

      /// <summary>
      /// Takes the connection properties used to connect with remote hosts to check and download updates.
      /// </summary>
      public RemoteConnectionPropertiesViewModel DeploymentConnectionPropertiesViewModel => _deploymentConnectionPropertiesViewModel;

      /// <summary>
      /// nameof yields the bare names "IsDirty" and "IsValid", which match the child's property
      /// names. The child's dirty state is relayed as this object's own IsDirty change, a change in
      /// the child's validity re-runs validation, and other names are ignored.
      /// </summary>
      private void DeploymentConnectionPropertiesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(IsDirty):
               RaisePropertyChanged(nameof(IsDirty));
               break;

            case nameof(IsValid):
               UpdateIsValid();
               break;
         }
      }

      #endregion

      /// <summary>
      /// Change is detected by reference, and the notification uses RelatedProfilePropertyName,
      /// which holds "RelatedProfile".
      /// </summary>
      public ProfileConfigurationViewModel RelatedProfile
      {
         get => _relatedProfile;
         set
         {
            if (!ReferenceEquals(_relatedProfile, value))
            {
               _relatedProfile = value;
               RaisePropertyChanged(RelatedProfilePropertyName);
            }
         }
      }

      #region Validation

      /// <summary>
      /// Recomputes validity from three checks that apply only when IsRemote is true: a non-blank
      /// DeploymentId, valid connection properties, and every recurrence being valid. ErrorMessage
      /// keeps the first failure in that order; for example, a blank ID plus bad connection
      /// properties gives "Deployment ID required." with IsValid false. A channel that is not
      /// remote always ends up valid with a null ErrorMessage.
      /// </summary>
      private void UpdateIsValid()
      {
         // The message to display on the channel set view.
         string errorMessage = null;

         // All valid until we learn otherwise.
         bool isDeploymentValid = true;
         bool isDeploymentIdValid = true;
         bool isPollingScheduleValid = true;

         if (IsRemote && string.IsNullOrWhiteSpace(DeploymentId))
         {
            isDeploymentIdValid = false;
            errorMessage = "Deployment ID required.";
         }

         if (IsRemote && !_deploymentConnectionPropertiesViewModel.IsValid)
         {
            isDeploymentValid = false;
            if (errorMessage == null)
               errorMessage = "Invalid deployment connection properties.";
         }

         if (IsRemote)
         {
            // An empty recurrence list passes, because Any finds no invalid item.
            if (_deploymentRecurrences.Any(r => !r.IsValid))
            {
               isPollingScheduleValid = false;
               if (errorMessage == null)
                  errorMessage = "Invalid polling schedule.";
            }
         }

         IsValid = isDeploymentValid
            && isDeploymentIdValid
            && isPollingScheduleValid;
         ErrorMessage = errorMessage;

         // Separate per-input flags let the view show which input failed, in addition to the
         // overall IsValid.
         IsDeploymentIdValid = isDeploymentIdValid;
         IsPollingScheduleValid = isPollingScheduleValid;
      }

      public virtual bool IsDeploymentIdValid
      {
         get {
            return _isDeploymentIdValid;
         }
         private set
         {
            if (_isDeploymentIdValid != value)
            {
               _isDeploymentIdValid = value;
               RaisePropertyChanged(nameof(IsDeploymentIdValid));
            }
         }
      }

      public virtual bool IsPollingScheduleValid
      {
         get {
            return _isPollingScheduleValid;
         }
         private set
         {
            if (_isPollingScheduleValid != value)
            {
               _isPollingScheduleValid = value;
               RaisePropertyChanged(nameof(IsPollingScheduleValid));
            }
         }
      }

      /// <summary>
      /// Keeps a PropertyChanged subscription on each recurrence while it is in the list, so edits
      /// inside a recurrence reach DeploymentRecurrenceViewModel_PropertyChanged.
      /// </summary>
      private void DeploymentRecurrences_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         switch (e.Action)
         {
            case NotifyCollectionChangedAction.Add:
               foreach (RecurrenceViewModel rvm in e.NewItems)
               {
                  rvm.PropertyChanged += DeploymentRecurrenceViewModel_PropertyChanged;
               }
               break;

            case NotifyCollectionChangedAction.Remove:
               foreach (RecurrenceViewModel rvm in e.OldItems)
               {
                  rvm.PropertyChanged -= DeploymentRecurrenceViewModel_PropertyChanged;
               }
               break;
         }

         // Runs for every collection action, including the Clear and Add calls made by the
         // PollingSchedule setter, so any change in membership re-validates, marks the channel
         // dirty and refreshes IsPollingScheduleActive.
         UpdateIsValid();
         MarkDirty();
         UpdatePollingScheduleActiveStatus();
      }

      /// <summary>
      /// An edit inside one recurrence does not call MarkDirty here; its dirtiness is found by the
      /// IsDirty override, which asks each recurrence. The active status is refreshed for every
      /// property name, since any field of a recurrence may change whether the schedule covers the
      /// current time.
      /// </summary>
      private void DeploymentRecurrenceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(IsDirty):
               RaisePropertyChanged(nameof(IsDirty));
               break;

            case nameof(IsValid):
               UpdateIsValid();
               break;
         }

         UpdatePollingScheduleActiveStatus();
      }
      #endregion
      #region Overrides

      /// <summary>
      /// True if the base state, any recurrence or the connection child is dirty. The value is
      /// computed on each get, which is why child changes are relayed as IsDirty notifications
      /// rather than stored.
      /// </summary>
      public override bool IsDirty
      {
         get {
            if (base.IsDirty) return true;

            if (_deploymentRecurrences.Any(dr => dr.IsDirty))
               return true;

            if (_deploymentConnectionPropertiesViewModel.IsDirty)
               return true;

            return false;
         }
      }

      /// <summary>
      /// Clears the same three sources that IsDirty checks: the base, each recurrence and the
      /// connection child.
      /// </summary>
      public override void MarkClean()
      {
         base.MarkClean();

         foreach (RecurrenceViewModel rvm in _deploymentRecurrences)
         {
            rvm.MarkClean();
         }

         _deploymentConnectionPropertiesViewModel.MarkClean();
      }
      #endregion
      #region Data Model Reader

      /// <summary>
      /// Copies stored settings in through the public setters, so each value raises its
      /// notifications and, where it changes, calls MarkDirty. IsRemote is set first so that the
      /// UpdateIsValid calls made by the DeploymentId and recurrence changes see the loaded mode.
      /// </summary>
      public void Read(DeploymentSettings settings)
      {
         IsRemote = settings.IsRemote;
         PollingInterval = settings.PollingInterval;
         // The setter scrubs the raw ID and turns a blank result into null, so DeploymentId can
         // differ from settings.IdRaw.
         DeploymentId = settings.IdRaw;

         _deploymentConnectionPropertiesViewModel.ConnectionProperties = settings.ConnectionProperties;

         // Rebuilds the recurrence list from scratch; a null schedule leaves it empty.
         PollingSchedule = settings.PollingSchedule;
         
         // Selects the first recurrence, or null when the list is empty, which disables the delete
         // command.
         SelectedDeploymentRecurrence = DeploymentRecurrences.FirstOrDefault();

         WantPurgeContent = settings.WantPurgeContent;
         // The threshold is stored as a TimeSpan but edited as whole days: 2.6 days becomes 3, and
         // 2.5 becomes 2 because Math.Round rounds halves to the even number by default.
         ContentAgeThresholdDays = (int)Math.Round(settings.ContentAgeThreshold.TotalDays);
         // When no item matches, FirstOrDefault yields null, which the setter ignores, so the
         // earlier selection stays.
         SelectedPurgeContentActionItem = AvailablePurgeContentActionItems.FirstOrDefault(p => p.PurgeAction == settings.PurgeContentAction);
         PurgeContentFolder = settings.PurgeContentFolder;

         CommandPollingInterval = settings.CommandPollingInterval;
         WantUsePollingScheduleForCommands = settings.WantUsePollingScheduleForCommands;

         IsCommandPollingEnabled = settings.IsCommandPollingEnabled;

         StatusPollingInterval = settings.StatusPollingInterval;

         IsScreenshotUploadEnabled = settings.IsScreenshotUploadEnabled;
         IsStatusUploadEnabled = settings.IsStatusUploadEnabled;
         IsLogUploadEnabled = settings.IsLogUploadEnabled;

         WantCheckRetry = settings.WantCheckRetry;
         CheckRetryCount = settings.CheckRetryCount;
         CheckRetryInterval = settings.CheckRetryInterval;
      }

      /// <summary>
      /// Status values are shown, not edited: these setters notify but do not call MarkDirty, and
      /// the three times are converted to local time as they are stored.
      /// </summary>
      public void Read(DeploymentStatus status)
      {
         RemoteDeploymentLastCheckTime = status.RemoteDeploymentLastCheckTime;
         RemoteDeploymentLastDeploymentTime = status.RemoteDeploymentLastDeploymentTime;
         RemoteDeploymentLastErrorMessage = status.RemoteDeploymentLastErrorMessage;
         RemoteDeploymentLastErrorTime = status.RemoteDeploymentLastErrorTime;
         RemoteDeploymentCheckResult = status.RemoteDeploymentCheckResult;
      }

      /// <summary>
      /// Shows the cloud channel name when it has non-blank text and falls back to the cloud
      /// channel ID otherwise. _isCloud is set on the field directly, so no IsCloud notification is
      /// raised and the dirty state is untouched; the CloudDeploymentId auto-property raises none
      /// either.
      /// </summary>
      public void Read(DeviceSettings settings)
      {
         CloudDeploymentId = !String.IsNullOrWhiteSpace(settings.ZalvatroCloudChannelName) ? settings.ZalvatroCloudChannelName : settings.ZalvatroCloudChannelId;
         _isCloud = settings.UseZalvatroCloud;
      }

      #endregion
      #region Data Model Writer

      /// <summary>
      /// Mirror of Read(DeploymentSettings), except that only valid recurrences are kept and the ID
      /// is blanked when the channel is not remote.
      /// </summary>
      public void Write(DeploymentSettings settings)
      {
         settings.IsRemote = IsRemote;
         settings.PollingInterval = PollingInterval;
         // A channel that is not remote stores an empty ID, so an ID left in the editor is not
         // written.
         settings.IdRaw = IsRemote ? DeploymentId : string.Empty;
         settings.ConnectionProperties = _deploymentConnectionPropertiesViewModel.ConnectionProperties;

         // Include only *valid* recurrence viewmodels in the list of recurrences to write.
         var recurs = PollingSchedule;
         // ToArray runs the lazy query once; with no valid recurrences PollingSchedule returns
         // null and the stored schedule becomes null rather than an empty array.
         settings.PollingSchedule = recurs != null && recurs.Any() ? recurs.ToArray() : null;

         settings.WantPurgeContent = WantPurgeContent;
         // Whole days go back to a TimeSpan, e.g. 3 becomes a span of 3.00:00:00.
         settings.ContentAgeThreshold = TimeSpan.FromDays(ContentAgeThresholdDays);
         settings.PurgeContentAction = SelectedPurgeContentActionItem.PurgeAction;
         settings.PurgeContentFolder = PurgeContentFolder;

         settings.CommandPollingInterval = CommandPollingInterval;
         settings.WantUsePollingScheduleForCommands = WantUsePollingScheduleForCommands;

         settings.StatusPollingInterval = StatusPollingInterval;
         settings.IsCommandPollingEnabled = IsCommandPollingEnabled;
         settings.IsStatusUploadEnabled = IsStatusUploadEnabled;
         settings.IsLogUploadEnabled = IsLogUploadEnabled;
         settings.IsScreenshotUploadEnabled = IsScreenshotUploadEnabled;

         settings.WantCheckRetry = WantCheckRetry;
         settings.CheckRetryCount = CheckRetryCount;
         settings.CheckRetryInterval = CheckRetryInterval;
      }

      /// <summary>
      /// The getter returns a lazy query: each enumeration calls Write on every valid recurrence
      /// into a new Recurrence, so two enumerations produce distinct objects. Null means no valid
      /// recurrences exist, and invalid entries are skipped.
      /// </summary>
      private IEnumerable<Recurrence> PollingSchedule
      {
         get
         {
            var validRecurs = DeploymentRecurrences.Where(rvm => rvm.IsValid);
            if (!validRecurs.Any()) return null;

            return validRecurs.Select(rvm =>
            {
               var recur = new Recurrence();
               rvm.Write(recur);
               return recur;
            });
         }
         set
         {
            // Clearing and each Add raise CollectionChanged, so the list is re-validated and
            // marked dirty at every step of the rebuild.
            DeploymentRecurrences.Clear();

            if (value != null)
            {
               foreach (var recur in value)
               {
                  var rvm = new RecurrenceViewModel();
                  rvm.Read(recur);

                  DeploymentRecurrences.Add(rvm);
               }
            }
         }
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Turning remote on drops the raw cloud flag and notifies IsCloud; turning it off leaves the
      /// cloud flag as it is. Validation runs before the IsRemote notification, so bindings that
      /// react to it already see the new IsValid.
      /// </summary>
      public bool IsRemote
      {
         get {
            return _isRemote;
         }
         set
         {
            if (_isRemote != value)
            {
               _isRemote = value;
               if (value)
               {
                  _isCloud = false;
                  RaisePropertyChanged(nameof(IsCloud));
               }

               UpdateIsValid();
               RaisePropertyChanged(nameof(IsRemote));
               MarkDirty();
            }
         }
      }

      /// <summary>
      /// True only when the device settings asked for cloud and the license state is Licensed; a
      /// license change raises a notification for LicenseState, not for this property.
      /// </summary>
      public bool IsCloud
      {
         get => _isCloud && IsLicensedWithCloud;
      }

      /// <summary>
      /// Set by Read(DeviceSettings); as an auto-property it raises no change notification.
      /// </summary>
      public string CloudDeploymentId {
         get;
         private set;
      }

      public TimeSpan PollingInterval
      {
         get {
            return _pollingInterval;
         }
         set
         {
            if (_pollingInterval != value)
            {
               _pollingInterval = value;
               RaisePropertyChanged(nameof(PollingInterval));
               MarkDirty();
            }
         }
      }

      /// <summary>
      /// Like CheckRetryCount and CheckRetryInterval, this value is carried between Read and Write;
      /// this class applies no range check to any of the three.
      /// </summary>
      public bool WantCheckRetry
      {
         get { return _wantCheckRetry; }
         set
         {
            if (_wantCheckRetry != value)
            {
               _wantCheckRetry = value;
               RaisePropertyChanged(nameof(WantCheckRetry));
               MarkDirty();
            }
         }
      }

      public int CheckRetryCount
      {
         get { return _checkRetryCount; }
         set
         {
            if (_checkRetryCount != value)
            {
               _checkRetryCount = value;
               RaisePropertyChanged(nameof(CheckRetryCount));
               MarkDirty();
            }
         }
      }

      public TimeSpan CheckRetryInterval
      {
         get { return _checkRetryInterval; }
         set
         {
            if (_checkRetryInterval != value)
            {
               _checkRetryInterval = value;
               RaisePropertyChanged(nameof(CheckRetryInterval));
               MarkDirty();
            }
         }
      }

      public TimeSpan CommandPollingInterval
      {
         get {
            return _commandPollingInterval;
         }
         set
         {
            if (_commandPollingInterval != value)
            {
               _commandPollingInterval = value;
               RaisePropertyChanged(nameof(CommandPollingInterval));
               MarkDirty();
            }
         }
      }

      public bool WantUsePollingScheduleForCommands
      {
         get => _wantUsePollingScheduleForCommands;
         set
         {
            if (_wantUsePollingScheduleForCommands != value)
            {
               _wantUsePollingScheduleForCommands = value;
               RaisePropertyChanged(nameof(WantUsePollingScheduleForCommands));
               MarkDirty();
            }
         }
      }

      public bool IsCommandPollingEnabled
      {
         get {
            return _isCommandPollingEnabled;
         }
         set
         {
            if (_isCommandPollingEnabled != value)
            {
               _isCommandPollingEnabled = value;
               RaisePropertyChanged(nameof(IsCommandPollingEnabled));
               MarkDirty();
            }
         }
      }

      public TimeSpan StatusPollingInterval
      {
         get {
            return _statusPollingInterval;
         }
         set
         {
            if (_statusPollingInterval != value)
            {
               _statusPollingInterval = value;
               RaisePropertyChanged(nameof(StatusPollingInterval));
               MarkDirty();
            }
         }
      }

      /// <summary>
      /// The MvvmLight Set helper stores the value and raises PropertyChanged only when it changes;
      /// these Can flags are not written by Write and do not mark the channel dirty.
      /// </summary>
      public bool CanSetStatusUploadEnabled
      {
         get {
            return _canSetStatusUploadEnabled;
         }
         set {
            Set(() => CanSetStatusUploadEnabled, ref _canSetStatusUploadEnabled, value);
         }
      }

      public bool IsStatusUploadEnabled
      {
         get {
            return _isStatusUploadEnabled;
         }
         set
         {
            if (_isStatusUploadEnabled != value)
            {
               _isStatusUploadEnabled = value;
               RaisePropertyChanged(nameof(IsStatusUploadEnabled));
               MarkDirty();
            }
         }
      }

      public bool CanSetScreenshotUploadEnabled
      {
         get {
            return _canSetScreenshotUploadEnabled;
         }
         set {
            Set(() => CanSetScreenshotUploadEnabled, ref _canSetScreenshotUploadEnabled, value);
         }
      }

      public bool IsScreenshotUploadEnabled
      {
         get {
            return _isScreenshotUploadEnabled;
         }
         set
         {
            if (_isScreenshotUploadEnabled != value)
            {
               _isScreenshotUploadEnabled = value;
               RaisePropertyChanged(nameof(IsScreenshotUploadEnabled));
               MarkDirty();
            }
         }
      }

      public bool CanSetLogUploadEnabled
      {
         get {
            return _canSetLogUploadEnabled;
         }
         set {
            Set(() => CanSetLogUploadEnabled, ref _canSetLogUploadEnabled, value);
         }
      }

      public bool IsLogUploadEnabled
      {
         get {
            return _isLogUploadEnabled;
         }
         set
         {
            if (_isLogUploadEnabled != value)
            {
               _isLogUploadEnabled = value;
               RaisePropertyChanged(nameof(IsLogUploadEnabled));
               MarkDirty();
            }
         }
      }

      /// <summary>
      /// The value is scrubbed by RemoteConnectionPropertiesViewModel.ScrubDeploymentId before the
      /// comparison, so input that scrubs to the stored value raises nothing. A blank result is
      /// stored as null, which UpdateIsValid reports as a required ID for remote channels.
      /// </summary>
      public string DeploymentId
      {
         get {
            return _deploymentId;
         }
         set
         {
            value = RemoteConnectionPropertiesViewModel.ScrubDeploymentId(value, true);
            
            if (String.IsNullOrWhiteSpace(value)) value = null;

            if (_deploymentId != value)
            {
               _deploymentId = value;
               // Validation runs before the notification, so IsDeploymentIdValid is already
               // current when the view reads DeploymentId again.
               UpdateIsValid();
               RaisePropertyChanged(nameof(DeploymentId));
               MarkDirty();
            }
         }
      }
      
      /// <summary>
      /// There may be zero or more of these.
      /// </summary>
      public ObservableCollection<RecurrenceViewModel> DeploymentRecurrences => _deploymentRecurrences;

      /// <summary>
      /// Keeps track of which recurrence we're currently looking at.
      /// </summary>
      public RecurrenceViewModel SelectedDeploymentRecurrence
      {
         get {
            return _selectedDeploymentRecurrence;
         }
         set
         {
            if (!ReferenceEquals(_selectedDeploymentRecurrence, value))
            {
               _selectedDeploymentRecurrence = value;
               RaisePropertyChanged(SelectedDeploymentRecurrencePropertyName);

               // CanDeleteDeploymentRecurrence depends on the selection, so WPF is asked to query
               // command states again.
               CommandManager.InvalidateRequerySuggested();
            }
         }
      }

      public ICommand CreateDeploymentRecurrenceCommand => _createDeploymentRecurrenceCommand;

      private bool CanCreateDeploymentRecurrence()
      {
         return true;
      }

      /// <summary>
      /// A new recurrence starts from a default Recurrence and becomes the selection; the Add
      /// raises CollectionChanged, which validates, marks dirty and refreshes the active status.
      /// </summary>
      private void CreateDeploymentRecurrence()
      {
         var rvm = new RecurrenceViewModel();
         rvm.Read(new Recurrence());
         _deploymentRecurrences.Add(rvm);
         SelectedDeploymentRecurrence = rvm;
      }

      public ICommand DeleteDeploymentRecurrenceCommand => _deleteDeploymentRecurrenceCommand;

      private bool CanDeleteDeploymentRecurrence()
      {
         return SelectedDeploymentRecurrence != null;
      }

      /// <summary>
      /// The null check repeats CanDeleteDeploymentRecurrence, since ICommand.Execute can be called
      /// without asking CanExecute first.
      /// </summary>
      private void DeleteDeploymentRecurrence()
      {
         if (SelectedDeploymentRecurrence != null)
         {
            _deploymentRecurrences.Remove(SelectedDeploymentRecurrence);
         }
      }
      
      public bool IsPollingScheduleActive
      {
         get => _isPollingScheduleActive;
         private set
         {
            if (_isPollingScheduleActive != value)
            {
               _isPollingScheduleActive = value;
               RaisePropertyChanged(nameof(IsPollingScheduleActive));
            }
         }
      }

      /// <summary>
      /// The schedule counts as active when there are no valid recurrences, or when
      /// Recurrence.ScheduleOccursOn reports that the current local time is covered.
      /// </summary>
      private void UpdatePollingScheduleActiveStatus()
      {
         var recurs = PollingSchedule;

         IsPollingScheduleActive = recurs == null
                                   || !recurs.Any()
                                   || Recurrence.ScheduleOccursOn(recurs, DateTime.Now);
      }

      #endregion

      /// <summary>
      /// Sends the request and returns; MvvmLight's Messenger delivers to registered recipients on
      /// the calling thread, and nothing is returned to this object.
      /// </summary>
      public void UpdateDeployment(bool wantRefresh)
      {
         Messenger.Default.Send(new UpdateChannelMessage(this, wantRefresh));
      }

      public void UpdateCloudDeployment(bool wantRefresh)
      {
         Messenger.Default.Send(new UpdateCloudChannelMessage(this, wantRefresh));
      }

      /// <summary>
      /// Unlike the two deployment updates, this message carries the given subscription rather than
      /// this channel.
      /// </summary>
      public void UpdateSubscription(SubscriptionViewModel sub, bool wantRefresh)
      {
         Messenger.Default.Send(new UpdateSubscriptionMessage(sub, wantRefresh));
      }

      public ObservableCollection<SubscriptionViewModel> Subscriptions
      {
         get { return _subscriptions; }
      }

      public DateTime RemoteDeploymentLastCheckTime
      {
         get { return _remoteDeploymentLastCheckTime; }
         set
         {
            // ToLocalTime treats an Unspecified value as UTC and returns a Local value unchanged,
            // so assigning the same local time again does not shift it.
            value = value.ToLocalTime();

            if (_remoteDeploymentLastCheckTime != value)
            {
               _remoteDeploymentLastCheckTime = value;
               RaisePropertyChanged(nameof(RemoteDeploymentLastCheckTime));
            }
         }
      }

      public DateTime RemoteDeploymentLastDeploymentTime
      {
         get { return _remoteDeploymentLastDeploymentTime; }
         set
         {
            value = value.ToLocalTime();

            if (_remoteDeploymentLastDeploymentTime != value)
            {
               _remoteDeploymentLastDeploymentTime = value;
               RaisePropertyChanged(nameof(RemoteDeploymentLastDeploymentTime));
            }
         }
      }

      public string RemoteDeploymentLastErrorMessage
      {
         get { return _remoteDeploymentLastErrorMessage; }
         set
         {
            // Blank text is stored as null, so an empty and a missing error compare equal.
            if (String.IsNullOrWhiteSpace(value))
               value = null;

            if (_remoteDeploymentLastErrorMessage != value)
            {
               _remoteDeploymentLastErrorMessage = value;
               RaisePropertyChanged(nameof(RemoteDeploymentLastErrorMessage));
            }
         }
      }

      public DateTime RemoteDeploymentLastErrorTime
      {
         get { return _remoteDeploymentLastErrorTime; }
         set
         {
            value = value.ToLocalTime();

            if (_remoteDeploymentLastErrorTime != value)
            {
               _remoteDeploymentLastErrorTime = value;
               RaisePropertyChanged(nameof(RemoteDeploymentLastErrorTime));
            }
         }
      }

      public DeploymentCheckResult RemoteDeploymentCheckResult
      {
         get { return _remoteDeploymentCheckResult; }
         set
         {
            if (_remoteDeploymentCheckResult != value)
            {
               _remoteDeploymentCheckResult = value;
               RaisePropertyChanged(nameof(RemoteDeploymentCheckResult));
            }
         }
      }

      /// <summary>
      /// The status changes only on success: a false reply leaves the previous DiskCacheStatus in
      /// place. The callback runs on whatever thread the recipient calls Complete from.
      /// </summary>
      public void ClearDiskCache()
      {
         Messenger.Default.Send(new ClearDiskCacheMessage(Id, (didClear) =>
         {
            if (didClear)
               DiskCacheStatus = "Cleared.";
         }));
      }

      public string DiskCacheStatus
      {
         get {
            return _diskCacheStatus;
         }
         private set
         {
            if (_diskCacheStatus != value)
            {
               _diskCacheStatus = value;
               RaisePropertyChanged(nameof(DiskCacheStatus));
            }
         }
      }

      /// <summary>
      /// Picks the singular only for exactly one: 1 gives "Currently has 1 file.", while 0 or 3
      /// give "files".
      /// </summary>
      public void SetDiskCacheStatus(int diskFileCount)
      {
         string files = diskFileCount == 1 ? "file" : "files";
         DiskCacheStatus = "Currently has " + diskFileCount + " " + files + ".";
      }

      public void PurgeContent()
      {
         Messenger.Default.Send(new PurgeContentMessage(Id));
      }

      public bool WantPurgeContent
      {
         get => _wantPurgeContent;
         set
         {
            if (_wantPurgeContent != value)
            {
               _wantPurgeContent = value;
               RaisePropertyChanged(nameof(WantPurgeContent));
               MarkDirty();
               // CanSetPurgeContentFolder reads this flag, so the folder command's enabled state
               // must be queried again.
               CommandManager.InvalidateRequerySuggested();
            }
         }
      }

      public int ContentAgeThresholdDays
      {
         get => _contentAgeThresholdDays;
         set
         {
            if (_contentAgeThresholdDays != value)
            {
               _contentAgeThresholdDays = value;
               RaisePropertyChanged(nameof(ContentAgeThresholdDays));
               MarkDirty();
            }
         }
      }
      
      public ObservableCollection<PurgeActionItem> AvailablePurgeContentActionItems => _availablePurgeContentActions;

      public PurgeActionItem SelectedPurgeContentActionItem
      {
         get => _selectedPurgeContentActionItem;
         set
         {
            // Null is ignored rather than stored, and change is judged by PurgeActionItem.Equals.
            if (value != null && !value.Equals(_selectedPurgeContentActionItem))
            {
               _selectedPurgeContentActionItem = value;
               RaisePropertyChanged(nameof(SelectedPurgeContentActionItem));
               MarkDirty();
               // The folder command is enabled only for MoveToFolder, so choosing or leaving that
               // action must refresh its state.
               CommandManager.InvalidateRequerySuggested();
            }
         }
      }

      public string PurgeContentFolder
      {
         get => _purgeContentFolder;
         private set
         {
            if (string.IsNullOrWhiteSpace(value))
               value = null;

            // The comparison ignores letter case, so a path that differs only in case is not
            // stored and does not mark the channel dirty.
            if (!string.Equals(_purgeContentFolder, value, StringComparison.OrdinalIgnoreCase))
            {
               _purgeContentFolder = value;
               RaisePropertyChanged(nameof(PurgeContentFolder));
               MarkDirty();
            }
         }
      }
      
      public ICommand SetPurgeContentFolderCommand => _setPurgeContentFolderCommand;

      /// <summary>
      /// Enabled only when purging is wanted and the selected action is MoveToFolder; both inputs
      /// call InvalidateRequerySuggested when they change.
      /// </summary>
      private bool CanSetPurgeContentFolder()
      {
         if (!WantPurgeContent)
            return false;

         var item = SelectedPurgeContentActionItem;
         return item != null && item.PurgeAction == PurgeAction.MoveToFolder;
      }

      /// <summary>
      /// Sends the current folder and reads NewPath after Send returns, which relies on the
      /// recipient answering during the call. An exception from the recipient becomes an error
      /// message through SendErrorMessage and leaves the folder unchanged; a null or blank NewPath
      /// also leaves it unchanged.
      /// </summary>
      private void SetPurgeContentFolder()
      {
         var msg = new GetPurgeContentFolderMessage(PurgeContentFolder);

         try
         {
            Messenger.Default.Send(msg);
         }
         catch (Exception ex)
         {
            SendErrorMessage($"There was an error getting the purge content folder: {ex.Message}", "Error");
            return;
         }
         
         if (!string.IsNullOrWhiteSpace(msg.NewPath))
            PurgeContentFolder = msg.NewPath;
      }

      /// <summary>
      /// Changed through SetLicenseState; only the Licensed value makes IsLicensedWithCloud, and
      /// with it IsCloud, true.
      /// </summary>
      private LicenseManagerLicenseState LicenseState
      {
         get { return _licenseState; }
         set {
            Set(() => LicenseState, ref _licenseState, value);
         }
      }

      public bool IsLicensedWithCloud
      {
         get => LicenseState == LicenseManagerLicenseState.Licensed;
      }

      public void SetLicenseState(LicenseManagerLicenseState licenseState)
      {
         LicenseState = licenseState;
      }

      #region Preference: RelatedProfile

      /// <summary>
      /// A literal string used for the RelatedProfile notification; it must match the property's
      /// name for bindings to refresh.
      /// </summary>
      public const string RelatedProfilePropertyName = "RelatedProfile";

      #endregion
   }
}
