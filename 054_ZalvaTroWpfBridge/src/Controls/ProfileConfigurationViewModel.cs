/*
 * Edits one profile's settings for a WPF dialog. Read copies a ProfileSettings into bindable
 * properties and a collection of hot spot view models, the user changes them through bound
 * properties and commands, and Write copies them back out. Each hot spot added to the collection
 * is hooked so that its property, shape and membership changes feed two shared checks:
 * MarkDirty/IsDirty for unsaved changes and UpdateIsValid for the error message. Access code
 * changes go through Messenger. A numeric keypad message is sent and its answer is read back after
 * Send returns, and a confirmation dialog comes before an existing code is cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using ZalvaTro.PlayerManagerLink;

namespace ZalvaTro.WpfBridge.Controls
{
    public class ProfileConfigurationViewModel : ConfigurationViewModel
    {
        /// <summary>
        /// This class fills the collection only in the constructor, from
        /// HotSpotUtil.DefaultMacroItems.
        /// </summary>
        readonly ObservableCollection<KeyValuePair<string,string>> _macroItems;
        readonly string _name;
        readonly bool _isNew;
        readonly ChannelSelectionViewModel _channelSelector;
        public const string IsRunningPropertyName = "IsRunning";
        private bool _isRunning;
        /// <summary>
        /// Starting speed until Read or the UI sets another value; MinTickerSpeed and
        /// MaxTickerSpeed expose a 50 to 1000 range, and the TickerSpeed setter itself does not
        /// check it.
        /// </summary>
        private int _tickerSpeed = 250;
        public ProfileConfigurationViewModel(string name, bool isNew, ChannelSelectionViewModel channelSelector)
        {
            _name = name;
            _isNew = isNew;
            _channelSelector = channelSelector;
            _createHotSpotCommand = new RelayCommand(CreateHotSpot, CanCreateHotSpot);
            _deleteHotSpotCommand = new RelayCommand(DeleteHotSpot, CanDeleteHotSpot);

            // The ObservableCollection constructor copies the default items into a new collection
            // owned by this profile.
            _macroItems = new ObservableCollection<KeyValuePair<string, string>>(HotSpotUtil.DefaultMacroItems);
            // Subscribed before any Read, so hot spots loaded later get their handlers hooked in
            // HotSpots_CollectionChanged.
            _hotSpots.CollectionChanged += HotSpots_CollectionChanged;

            UpdateIsValid(); // Set IsValid = false if there's already an error message when profile is loaded, but before user makes changes
        }
        
        public ObservableCollection<KeyValuePair<string,string>> MacroItems { get { return _macroItems; } }
        
        public string Name { get { return _name; } }

        public bool IsNew { get { return _isNew; } }

        /// <summary>
        /// Only raises change notification: unlike the settings properties it neither marks the
        /// profile dirty nor is saved by Write.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    RaisePropertyChanged(IsRunningPropertyName);
                }
            }
        }

        /// <summary>
        /// Keeps per-hot-spot subscriptions in step with membership: added items get
        /// PropertyChanged and Shapes handlers, and removed items lose them. Other actions,
        /// including the Reset raised by Clear, only reach MarkDirty.
        /// </summary>
        void HotSpots_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach(HotSpotViewModel hs in e.NewItems)
                    {
                        hs.PropertyChanged += HotSpotViewModel_PropertyChanged;
                        hs.Shapes.CollectionChanged += HotSpotShapes_CollectionChanged;
                    }
                    UpdateIsValid(); // Must be first b/c MarkDirty dispatches events
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach(HotSpotViewModel hs in e.OldItems)
                    {
                        hs.PropertyChanged -= HotSpotViewModel_PropertyChanged;
                        hs.Shapes.CollectionChanged -= HotSpotShapes_CollectionChanged;
                    }
                    UpdateIsValid(); // Must be first b/c MarkDirty dispatches events
                    break;
                default:
                    break;
            }
            MarkDirty();
        }

        /// <summary>
        /// Adding or removing a shape on any hot spot can change overlaps between hot spots, so it
        /// counts both as a change and as a reason to revalidate.
        /// </summary>
        void HotSpotShapes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
            UpdateIsValid(); // Possible ordering/overlap issues
        }

        /// <summary>
        /// Relays a hot spot's IsDirty as this profile's IsDirty, because the overridden getter
        /// folds hot spots in, and reruns profile validation when a hot spot's own validity
        /// changes.
        /// </summary>
        void HotSpotViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDirty":
                    RaisePropertyChanged("IsDirty");
                    break;
                case "IsValid":
                    UpdateIsValid();
                    break;
                default:
                    break;
            }
        }
        
        private readonly ICommand _createHotSpotCommand;
        public ICommand CreateHotSpotCommand { get { return _createHotSpotCommand; } }
        bool CanCreateHotSpot() { return true; }
        void CreateHotSpot()
        {
            var hs = new HotSpotViewModel();
            _hotSpots.Add(hs);
            // Selecting the new hot spot lets the editor show it at once, and the SelectedHotSpot
            // setter makes the delete command re-query its CanExecute.
            SelectedHotSpot = hs;
        }
              
        private readonly ICommand _deleteHotSpotCommand;
        public ICommand DeleteHotSpotCommand { get { return _deleteHotSpotCommand; } }
        bool CanDeleteHotSpot() { return SelectedHotSpot != null; }
        /// <summary>
        /// Removal raises HotSpots_CollectionChanged, which unhooks the handlers, revalidates and
        /// marks the profile dirty.
        /// </summary>
        void DeleteHotSpot()
        {
            if (SelectedHotSpot != null)
            {
                _hotSpots.Remove(SelectedHotSpot);
            }
        }
        
        /// <summary>
        /// The profile is dirty when its own settings changed (base) or any hot spot reports
        /// changes; with no hot spots only the base state matters.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                if (base.IsDirty) { return true; }

                // If base isn't dirty, check whether hot spots are dirty
                return _hotSpots.Any(hs => hs.IsDirty);
            }
        }

        public override void MarkClean()
        {
            // Call on base to mark main profile clean        
            base.MarkClean(); 
            
            // Also mark hot spots as clean
            foreach (var hs in _hotSpots) { hs.MarkClean(); }
        }
        
        public int MinTickerSpeed { get { return 50; } }
        public int MaxTickerSpeed { get { return 1000; } }

        /// <summary>
        /// Order matters here. The channel setter runs UpdateIsValid against the old hot spots,
        /// each Add revalidates and marks dirty, and the final UpdateIsValid covers settings with
        /// no hot spots after Clear. The setters and Adds call MarkDirty, so the profile can read
        /// as dirty afterwards unless MarkClean is called. A null settings.HotSpots leaves the list
        /// empty and SelectedHotSpot null.
        /// </summary>
        public void Read(ProfileSettings settings)
        {
            ChannelOverride = settings.ChannelOverride;
            TickerSpeed = settings.TickerSpeed;
            ShowChrome = settings.ShowChrome;
            ShowChromeCloseButton = settings.ShowChromeCloseButton;
            IsPrincipalApplicationOnDefaultDesktop = settings.IsPrincipalApplicationOnDefaultDesktop;
            
            _configurationAccessCode = settings.AccessCode; // No IsDirty or validation at the moment

            // Clear raises Reset, which is not handled, so validation is rerun once the hot spots
            // from settings have been added.
            _hotSpots.Clear();
            if (settings.HotSpots != null)
            {
                foreach (var hsSettings in settings.HotSpots)
                {
                    var vm = new HotSpotViewModel();
                    vm.Read(hsSettings);
                    _hotSpots.Add(vm);
                }
            }
            UpdateIsValid();
            SelectedHotSpot = _hotSpots.FirstOrDefault();
        }

        /// <summary>
        /// Hot spots are written in collection order, the same order UpdateIsValid uses to number
        /// them. An empty list is written as null rather than an empty array.
        /// </summary>
        public void Write(ProfileSettings settings)
        {
            settings.ChannelOverride = ChannelOverride;
            settings.TickerSpeed = TickerSpeed;
            settings.ShowChrome = ShowChrome;
            settings.ShowChromeCloseButton = ShowChromeCloseButton;
            settings.IsPrincipalApplicationOnDefaultDesktop = IsPrincipalApplicationOnDefaultDesktop;
            settings.AccessCode = _configurationAccessCode;

            settings.HotSpots = _hotSpots.Any() 
                ? _hotSpots.Select(hsvm =>  // Project into non-null PlayerHotSpotSequence[]
                    { var hs = new PlayerHotSpotSequence(); hsvm.Write(hs); return hs; } 
                    ).ToArray() 
                : null;  // Set to null if no hot spots

            settings.ProfileName = Name;            
        }

        public IEnumerable<ChannelConfigurationViewModel> AllChannels 
        {
            get { return _channelSelector.Channels; } 
        }

        /// <summary>
        /// The default channel is stored as no override. The getter returns null when nothing is
        /// selected or the selected id is the default channel, and otherwise a new ChannelOverride
        /// holding that id. On the way in, a null override selects the channel found for
        /// "(default)".
        /// </summary>
        public ChannelOverride ChannelOverride
        {
            get
            {
                var cco = SelectedChannel;
                var isSelChannelNotDefault = cco != null && !Paths.IsDefaultChannel(cco.Id);
                return isSelChannelNotDefault ? new ChannelOverride() { ChannelId = cco.Id } : null;
            }
            private set { SetSelectedChannelById(value == null ?  "(default)" : value.ChannelId); }
        }

        void SetSelectedChannelById(string channelId)
        {
            SelectedChannel = _channelSelector.FindChannel(channelId);
        }

        public const string SelectedChannelPropertyName = "SelectedChannel";
        ChannelConfigurationViewModel _selectedChannel;
        /// <summary>
        /// UpdateIsValid runs before the change notification so the error text is current when
        /// listeners react; setting null makes the profile invalid.
        /// </summary>
        public ChannelConfigurationViewModel SelectedChannel
        {
            get { return _selectedChannel; }
            set
            {
                if (value != _selectedChannel)
                {
                    _selectedChannel = value;
                    UpdateIsValid();
                    RaisePropertyChanged(SelectedChannelPropertyName);
                    MarkDirty();
                }
            }
        }

        public int TickerSpeed
        {
            get { return _tickerSpeed; }
            set
            {
                if (_tickerSpeed != value)
                {
                    _tickerSpeed = value;
                    MarkDirty();
                    RaisePropertyChanged("TickerSpeed");
                }
            }
        }

        private bool _showChrome;
        public bool ShowChrome { 
            get { return _showChrome; } 
            set
            {
                if (_showChrome != value)
                {
                    _showChrome = value;
                    MarkDirty();
                    RaisePropertyChanged("ShowChrome");
                }
            }
        }

        private bool _showChromeCloseButton;
        public bool ShowChromeCloseButton { 
            get { return _showChromeCloseButton; } 
            set
            {
                if (_showChromeCloseButton != value)
                {
                    _showChromeCloseButton = value;
                    MarkDirty();
                    RaisePropertyChanged("ShowChromeCloseButton");
                }
            }
        }

        private bool _isPrincipalApplicationOnDefaultDesktop;
        public bool IsPrincipalApplicationOnDefaultDesktop
        { 
            get { return _isPrincipalApplicationOnDefaultDesktop; } 
            set
            {
                if (_isPrincipalApplicationOnDefaultDesktop != value)
                {
                    _isPrincipalApplicationOnDefaultDesktop = value;
                    MarkDirty();
                    RaisePropertyChanged("IsPrincipalApplicationOnDefaultDesktop");
                }
            }
        }

        /// <summary>
        /// Changed only through the keypad workflow in ChangeConfigurationAccessCode, which marks
        /// the profile dirty once a new code is accepted.
        /// </summary>
        string _configurationAccessCode;
        public void ChangeConfigurationAccessCode()
        {
            PromptUserToChangeAccessCode(_configurationAccessCode, newAccessCode =>
            {
                _configurationAccessCode = newAccessCode;
                MarkDirty();
            });
        }

        /// <summary>
        /// Use this method rather than ShowNumericKeypad message so that ViewModel
        /// can control access code "change" workflow.
        /// </summary>
        public void ChangeSelectedHotSpotAccessCode() 
        {
            // Captures the hot spot now, so the callback, which may run later from the
            // confirmation dialog, updates the one that was selected when the prompt began.
            var hs = SelectedHotSpot;
            if (hs == null) { return; }
            PromptUserToChangeAccessCode(hs.AccessCode, newAccessCode =>
            {
                hs.AccessCode = newAccessCode;
            });
        }

        /// <summary>
        /// Two-step keypad workflow. If a code exists, the user must first re-enter it, and an
        /// unsubmitted keypad (DidSubmit false) or a mismatch ends without calling callback. Then a
        /// new code is requested. Example: current "1234", verified, then new "5678" calls
        /// callback("5678"), while an empty entry asks for confirmation first. With no current
        /// code, verification is skipped and even an empty new code is passed straight through.
        /// </summary>
        void PromptUserToChangeAccessCode(string currAccessCode, Action<string> callback)
        {
            if (callback == null) { throw new ArgumentNullException("callback"); }

            if (!string.IsNullOrEmpty(currAccessCode))
            {
                const string verifyMessage = "Enter current access code";
                var verifyMsg = new ShowNumericKeypadMessage(verifyMessage, TimeSpan.FromSeconds(10));
                // Messenger delivers to recipients before Send returns, and DidSubmit and
                // TextFromKeypad are read right after, so the keypad recipient must fill them in
                // during Send. With no recipient, DidSubmit stays false and nothing changes.
                Messenger.Default.Send(verifyMsg);

                if (!verifyMsg.DidSubmit) { return; }

                if (verifyMsg.TextFromKeypad != currAccessCode)
                {
                    SendErrorMessage("Access code did not match current code. Operation canceled.", "Invalid Access Code");
                    return;
                }
            }

            const string changeMessage = "Enter new access code";
            var changeAccessMsg = new ShowNumericKeypadMessage(changeMessage, TimeSpan.FromSeconds(10));
            Messenger.Default.Send(changeAccessMsg);
            
            // Nothing to do
            if (!changeAccessMsg.DidSubmit) { return; }

            var newAccessCode = changeAccessMsg.TextFromKeypad;            
            // An empty entry lands here only when a code existed before, which means the user is
            // removing the protection.
            if (!string.IsNullOrEmpty(currAccessCode) && string.IsNullOrEmpty(newAccessCode))
            {
                const string clearAccessConfirmationTitle = "Confirm Access Code Disablement";
                const string clearAccessConfirmationMessage = "Are you sure you want to clear the configuration access code for this hot spot?";
                var confirmClearMessage = new MessageCustomProfileConfiguration(clearAccessConfirmationTitle, clearAccessConfirmationMessage,
                    MessageButtons.OKCancel, MessageImage.Warning, MessageResult.Cancel, (MessageResult msgResult) =>
                    {
                        const int ok = (int)MessageResult.OK;
                        if ((int)msgResult == ok)
                        {
                            callback(newAccessCode);
                        }
                    });

                // The callback runs only inside the dialog's result handler and only for OK, and
                // this method returns without waiting for it.
                Messenger.Default.Send(confirmClearMessage);

                return;
            }

            callback(newAccessCode);
        }
        
        /// <summary>
        /// Request/response message: the sender sets caption and timeout, and the recipient writes
        /// DidSubmit and TextFromKeypad back into the same instance.
        /// </summary>
        public class ShowNumericKeypadMessage
        {
            readonly string _caption;
            readonly TimeSpan _timeout;
            
            public ShowNumericKeypadMessage(string caption, TimeSpan timeout)
            {
                _caption = caption;
                _timeout = timeout;
                DidSubmit = false;
            }

            public string Caption { get { return _caption; } }
            public TimeSpan Timeout { get { return _timeout; } }

            public bool DidSubmit { get; set; }
            public string TextFromKeypad { get; set; }
        }

        /// <summary>
        /// Initialized as a field, so it exists before the constructor body subscribes to its
        /// CollectionChanged.
        /// </summary>
        readonly ObservableCollection<HotSpotViewModel> _hotSpots = new ObservableCollection<HotSpotViewModel>();
        public ObservableCollection<HotSpotViewModel> HotSpots { get { return _hotSpots; }  }

        public const string SelectedHotSpotPropertyName = "SelectedHotSpot";
        HotSpotViewModel _selectedHotSpot;
        public HotSpotViewModel SelectedHotSpot
        {
            get { return _selectedHotSpot; }
            set
            {
                if (_selectedHotSpot != value)
                {
                    _selectedHotSpot = value;

                    RaisePropertyChanged(SelectedHotSpotPropertyName);
                    // MvvmLight's CommandWpf RelayCommand re-queries CanExecute through
                    // CommandManager, so this makes CanDeleteHotSpot run again.
                    CommandManager.InvalidateRequerySuggested(); // So delete button and others update
                }
            }
        }

        /// <summary>
        /// Builds one error message with a fixed priority: a missing channel wins over any hot spot
        /// problem, and among hot spots only the first invalid one in list order is reported.
        /// CheckForOverlaps runs on every hot spot first, so each IsValid reflects the current
        /// list.
        /// </summary>
        void UpdateIsValid()
        {
            var errorMessage = SelectedChannel == null? "Profile must have a selected channel." : null;

            // ...make sure hot spots are valid and satisfy ordering constraint
            foreach (HotSpotViewModel hsvm in _hotSpots) { hsvm.CheckForOverlaps(_hotSpots); }
            string failedHotSpotValidationMessage = null;
            foreach (HotSpotViewModel hsvm in _hotSpots) 
            {                
                if (!hsvm.IsValid) 
                {
                    // If it has an overlapping hot spot, it means it cannot happen b/c of
                    // order of how hot spots are processed.
                    if (hsvm.OverlappingHotSpot == null)
                    {
                        failedHotSpotValidationMessage = "At least one hot spot is invalid.";
                    }
                    else
                    {
                        // Positions are shown one-based. A hot spot at index 2 overlapped by the
                        // one at index 0 reads "Hot spot #3's ... by hot spot #1".
                        failedHotSpotValidationMessage = string.Format(
                            "Hot spot #{0}'s sequence is overlapped by hot spot #{1}, and thus will never be invoked.",
                            1 + _hotSpots.IndexOf(hsvm), 1 + _hotSpots.IndexOf(hsvm.OverlappingHotSpot));
                    }

                    break;
                }
            }

            if (errorMessage != null)
            {
                IsValid = false;
                ErrorMessage = errorMessage;
            }
            else if (failedHotSpotValidationMessage != null)
            {
                IsValid = false;
                ErrorMessage = failedHotSpotValidationMessage;
            }
            else
            {
                IsValid = true;
                ErrorMessage = null;
            }

            // Used by client to disable OK button -> should be false make sure user doesn't try to 
            // save profile w/ overlapping, invalid zones
            AreHotSpotsValid = failedHotSpotValidationMessage == null;           
        }

        /// <summary>
        /// Reflects hot spots alone, so it can stay true while IsValid is false because no channel
        /// is selected.
        /// </summary>
        private bool _areHotSpotsValid = true;
        public bool AreHotSpotsValid
        {
            get { return _areHotSpotsValid; }
            private set
            {
                if (_areHotSpotsValid != value)
                {
                    _areHotSpotsValid = value;
                    RaisePropertyChanged("AreHotSpotsValid");
                }
            }
        }

        private bool _isDeleting;
        public bool IsDeleting
        {
            get { return _isDeleting; }
            set { if (_isDeleting != value) { _isDeleting = value; RaisePropertyChanged("IsDeleting"); } }
        }

        /// <summary>
        /// Reports the failure through the same ErrorMessage that validation uses and ends the
        /// deleting state; a later UpdateIsValid call replaces this text.
        /// </summary>
        public void ReportDeletionFailure(string errorMessage)
        {
            ErrorMessage = "Error deleting profile: " + errorMessage;
            IsDeleting = false;
        }
    }
}
