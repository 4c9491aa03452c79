/*
 * Lists the web signs reachable from the current Level and lets the user add, delete, rename and
 * parameterize them and get viewer links. The constructor works out the sign limit, creates the
 * commands and calls PopulateWebSigns, which splits the company's signs into listed items and
 * unlisted signs; both groups count toward the limit and toward alias clashes. Dialogs are
 * requested by raising Show*Requested events, and the results are read from the event args right
 * after the raise returns. Adding goes through the pending change manager, then the create dialog,
 * then publishing to the chosen player.
 */
using ContentManager.UI.ViewModels.Saving;
using Nito.Mvvm;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Deployment;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Saving;
using ContentManager.UI.Variables;
using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace ContentManager.UI.WebSigns
{
    public class PublishedWebUrlsViewModel : ViewModelBase
    {
        public event EventHandler<ShowPublishDialogEventArgs> ShowPublishDialogRequested;

        public event EventHandler<ShowMessageBoxEventArgs> ShowMessageRequested;

        public event EventHandler<ShowCreateWebSignDialogEventArgs> ShowCreateWebSignDialogRequested;

        public event EventHandler<ShowUrlDisplayDialogEventArgs> ShowUrlDisplayDialogRequested;

        public event EventHandler<ShowVariablesDialogEventArgs> ShowVariablesDialogRequested;

        private readonly IPendingChangeManager _changeHandler;
        private readonly IDataProviderService _dataProvider;
        /// <summary>
        /// Company signs whose player is not in _players; they are never shown but still count in
        /// UsedWebSigns and block duplicate aliases in IsValid.
        /// </summary>
        private readonly List<WebSign> _unlistedWebSigns = new List<WebSign>();
        private bool _isBusy;
        /// <summary>
        /// Enabled players in scope, filled and sorted by name in PopulateWebSigns and offered to
        /// the create dialog.
        /// </summary>
        private List<Channel> _players;
        /// <summary>
        /// Set by AddSign_AfterSave just before PublishSign and read later by
        /// PublishSign_AfterSave.
        /// </summary>
        private Channel _playerToPublish;
        private int _maxSigns;
        private ObservableCollection<WebSignListItem> _webSigns = new ObservableCollection<WebSignListItem>();
        private string _status = "";

        public PublishedWebUrlsViewModel(ILevel level, IDataProviderService dataProvider, IPendingChangeManager pendingChangeManager, IAccessTokenContainer tokenContainer)
        {
            var settings = dataProvider.Settings;

            _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            _changeHandler = pendingChangeManager ?? throw new ArgumentNullException(nameof(pendingChangeManager));
            TokenContainer = tokenContainer ?? throw new ArgumentNullException(nameof(tokenContainer));
            Level = level ?? throw new ArgumentNullException(nameof(level));

            //Setup max signs
            var licensedMaxSigns = _dataProvider.ConnectionInfo.StorageType == StorageType.ZalvaTroDataCloud ? settings.MaximumWebSignsFromLicense : 0;
            // An explicit MaximumWebSigns above zero wins; otherwise the licensed value applies,
            // but only for cloud storage. Example: MaximumWebSigns 0 with license 5 gives 5 on
            // cloud storage and 0 elsewhere, and 0 makes CanAddWebSigns false.
            MaxSigns = settings.MaximumWebSigns > 0 ? settings.MaximumWebSigns : licensedMaxSigns;

            //Create commans
            AddSignCommand = new AsyncCommand(AddSign);
            DeleteSignCommand = new RelayCommand<WebSignListItem>(DeleteSign);
            GetSignLinkCommand = new RelayCommand<WebSignListItem>(GetSignLink);
            EditParametersCommand = new RelayCommand<WebSignListItem>(EditParameters);
            PlayerAccessChangedCommand = new RelayCommand<WebSignListItem>(PlayerAccessChanged);
            CloseCommand = new RelayCommand(Close, CanClose);

            //Populate the class
            PopulateWebSigns();
        }
        #region Properties
        public bool IsZalvatroCloudDatabase => _dataProvider.Settings.IsZalvatroCloudDatabase;

        /// <summary>
        /// A Channel level qualifies directly, a Location only if it has descendant machines or
        /// channels; then UsedWebSigns must be below the limit, so with a limit of 5 and 5 used,
        /// adding is off.
        /// </summary>
        public bool CanAddWebSigns
        {
            get
            {
                var result = Level is Channel;
                if (!result && Level is Location location)
                {
                    result = location.DescendantMachines.Any() || location.DescendantChannels.Any();
                }

                if (result)
                {
                    // Unlisted signs count toward the limit too. Signs stored in ZalvaTro storage
                    // do not count.
                    result = UsedWebSigns < _maxSigns;
                }

                return result;
            }
        }
        #endregion
        #region Commands

        /// <summary>
        /// The handler edits a copy held in the event args; the sign's Parameters are replaced only
        /// when the handler sets Result, so a cancelled edit leaves them as they were.
        /// </summary>
        private void EditParameters(WebSignListItem webSignListItem)
        {
            var websign = webSignListItem.WebSign;
            var context = PlayerContext.FromEntity(Level, _dataProvider);
            var vd = new ShowVariablesDialogEventArgs("Parameters for '" + websign.Alias + "'", websign.Parameters, context);
            OnShowVariablesDialogRequested(vd);

            if (vd.Result)
            {
                websign.Parameters = vd.Variables;
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }

            private set
            {
                Set(() => IsBusy, ref _isBusy, value);
            }
        }
        private IAccessTokenContainer TokenContainer { get; }

        /// <summary>
        /// Removes the item from the displayed collection only; the lower UsedWebSigns can
        /// re-enable CanAddWebSigns, hence the extra notifications.
        /// </summary>
        private void DeleteSign(WebSignListItem wsli)
        {
            _webSigns.Remove(wsli);
            RaisePropertyChanged(() => WebSigns);
            RaisePropertyChanged(() => MaxWebSignsLabel);
            RaisePropertyChanged(() => CanAddWebSigns);
        }

        public ICommand EditParametersCommand { get; }
        public IAsyncCommand AddSignCommand { get; }
        public ICommand DeleteSignCommand { get; }

        /// <summary>
        /// IsBusy blocks CanClose while pending changes are handled and the dialogs run; finally
        /// clears it even if the handling throws.
        /// </summary>
        private async Task AddSign()
        {
            IsBusy = true;
            try
            {
                await _changeHandler.HandlePendingChangesAsync(AddSign_AfterSave, true, false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Aliases of listed and unlisted signs both go to the dialog, matching the set that
        /// IsValid checks for duplicates.
        /// </summary>
        private Task AddSign_AfterSave()
        {
            var aliases = new List<string>();

            //Current signs aliases
            foreach (var ws in WebSigns)
            {
                aliases.Add(ws.Alias);
            }

            //Unlisted signs aliases
            foreach (var ws in _unlistedWebSigns)
            {
                aliases.Add(ws.Alias);
            }

            var args = new ShowCreateWebSignDialogEventArgs(aliases, _players, _dataProvider);
            OnShowCreateWebSignDialogRequested(args);
            // A new item increases UsedWebSigns, so the label and CanAddWebSigns are raised after
            // the add and the publish request.
            if (args.Result)
            {
                var wsli = new WebSignListItem(args.Player, args.WebSign, IsZalvatroCloudDatabase);
                _webSigns.Add(wsli);
                _playerToPublish = args.Player;

                PublishSign();

                RaisePropertyChanged(() => MaxWebSignsLabel);
                RaisePropertyChanged(() => CanAddWebSigns);
            }

            return Task.CompletedTask;
        }

        public ICommand GetSignLinkCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// A link is shown only when the item's sign still equals the snapshot taken when it was
        /// loaded and the company's sign list contains it; otherwise the user is told to save
        /// first.
        /// </summary>
        private void GetSignLink(WebSignListItem webSignListItem)
        {
            if (webSignListItem.OriginalWebSign.Equals(webSignListItem.WebSign) && _dataProvider.Company.WebSigns.Contains(webSignListItem.WebSign))
            {
                var signLink = GenerateSignLink(webSignListItem.WebSign);
                OnShowUrlDisplayDialogRequested(webSignListItem.Alias, signLink);
            }
            else
            {
                OnShowMessageRequested("The sign configuration has changed. Please save your changes first by dimissing the sign dialog.", "The Sign Configuration Has Changed");
            }
        }

        /// <summary>
        /// Builds the viewer link from WebPlayerUrl, the escaped alias, connection details, the
        /// analytics id and each parameter. Example: a base ending in "/player" with alias "Lobby
        /// A" becomes ".../player/?sign=Lobby%20A", and a base that already has a '?' gets
        /// "&amp;sign=" instead.
        /// </summary>
        public string GenerateSignLink(WebSign webSign)
        {
            var signLink = (WebPlayerUrl ?? string.Empty).Trim();

            var hasParameters = signLink.IndexOf('?') >= 0;
            // For an empty or null base, LastIndexOf gives -1, which equals Length - 1, so no
            // slash is added and the link starts with "?sign=".
            if (!hasParameters && signLink.LastIndexOf('/') != signLink.Length - 1)
            {
                signLink = signLink + "/";
            }
            signLink += (hasParameters ? '&' : '?') + "sign=" + (!string.IsNullOrEmpty(webSign.Alias) ? Uri.EscapeDataString(webSign.Alias) : "");

            if (_dataProvider.ConnectionInfo.StorageType == StorageType.ZalvaTroDataCloud)
            {
                // Every later pair starts with '&' because "sign=" already follows a '?' or '&'; a
                // base that already contains "?client=" keeps its own client value.
                if (!signLink.Contains("?client="))
                {
                    signLink += "&client=" + Uri.EscapeDataString(_dataProvider.ConnectionInfo.RemoteConnectionName);
                }

                if (_dataProvider.Company.CompanyId.HasValue)
                {
                    signLink += "&company=" + Uri.EscapeDataString(_dataProvider.Company.CompanyId.ToString());
                }
            }
            else
            {
                // Outside cloud storage, company and connection are always appended, whether or
                // not a company id is set.
                signLink += "&company=" + Uri.EscapeDataString(_dataProvider.Company.CompanyId.ToString()) + "&connection=" + Uri.EscapeDataString(_dataProvider.ConnectionInfo.PathInfo);
            }

            if (!string.IsNullOrWhiteSpace(webSign.AnalyticsId))
            {
                signLink += "&google-analytics-accountid=" + Uri.EscapeDataString(webSign.AnalyticsId);
            }

            if (webSign.Parameters.Any())
            {
                foreach (var p in webSign.Parameters)
                {
                    // Keys and values are escaped separately, so '&' or '=' inside them cannot
                    // split a pair.
                    signLink += "&" + Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value);
                }
            }

            return signLink;
        }

        private void Close()
        {
            OnClosing();
        }

        public event EventHandler Closing;

        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Valid aliases are required, so duplicate or badly spaced aliases keep the Close command
        /// disabled.
        /// </summary>
        private bool CanClose()
        {
            return IsBusy == false && IsValid;
        }
        #endregion
        #region UI Methods

        /// <summary>
        /// _playerToPublish must be set beforehand: ShowPublishDialogEventArgs throws
        /// ArgumentNullException for a null player.
        /// </summary>
        private void PublishSign()
        {
            _changeHandler.HandlePendingChangesAsync(() => PublishSign_AfterSave(), false, false);
        }

        private Task PublishSign_AfterSave()
        {
            var publishOptions = DeploymentOptionsFactory.Create(_dataProvider, _dataProvider.ConnectionInfo, TokenContainer, true);

            // The publish dialog gets the player of the most recently added sign.
            var args = new ShowPublishDialogEventArgs(_playerToPublish, _dataProvider, publishOptions);
            OnShowPublishDialogRequested(args);

            return Task.CompletedTask;
        }

        public ICommand PlayerAccessChangedCommand { get; }

        /// <summary>
        /// Copies the edited item's access flag to every item with the same player, so rows for one
        /// player never disagree.
        /// </summary>
        private void PlayerAccessChanged(WebSignListItem webSignListItem)
        {
            var allInPlayer = _webSigns.Where(w => Equals(w.Player, webSignListItem.Player));
            foreach (var current in allInPlayer)
            {
                current.PlayerAccess = webSignListItem.PlayerAccess;
            }
        }
        #endregion
        #region Helper
        private string WebPlayerUrl => _dataProvider.Settings?.WebPlayerUrl;

        /// <summary>
        /// For a Location, players are enabled descendant channels and machines that the user may
        /// deploy to; then each company sign is matched to its player by PlayerId and goes into the
        /// list or the unlisted set.
        /// </summary>
        private void PopulateWebSigns()
        {
            _players = new List<Channel>();

            if (Level is Location && Level is Location location)
            {
                //Adding permission checks to Location deployment

                foreach (var c in location.DescendantChannels)
                {
                    // Associate player (channel) with the sign
                    // but only users with deploy permission

                    if (PermissionsManager.CanDeploy(_dataProvider.User, c, _dataProvider))
                    {
                        if (c.Enabled)
                        {
                            _players.Add(c);
                        }
                    }
                }

                foreach (var c in location.DescendantMachines)
                {
                    // Associate player (channel) with the sign
                    // but only users with deploy permission

                    if (PermissionsManager.CanDeploy(_dataProvider.User, c, _dataProvider))
                    {
                        if (c.Enabled)
                        {
                            _players.Add(c);
                        }
                    }
                }
            }
            else if (Level is Channel asChannel)
            {
                // A Channel level adds the channel if it is enabled, without the CanDeploy check
                // used for Location levels.
                if (asChannel.Enabled)
                {
                    _players.Add(asChannel);
                }
            }
            
            //Get all signs
            foreach (var webSign in _dataProvider.Company.WebSigns.ToList())
            {
                // A PlayerId is looked up as a machine first and as a channel only if no machine
                // is found.
                var foundMachine = _dataProvider.FindMachine(webSign.PlayerId);
                if (foundMachine != null)
                {
                    if (_players.Contains(foundMachine))
                    {
                        // The list item edits a new WebSign filled by Assign, not the instance
                        // held in Company.WebSigns.
                        var newSignCopy = new WebSign();
                        newSignCopy.Assign(webSign);

                        _webSigns.Add(new WebSignListItem(foundMachine, newSignCopy, IsZalvatroCloudDatabase));
                    }
                    else
                    {
                        _unlistedWebSigns.Add(webSign);
                    }
                }
                else
                {
                    var foundChannel = _dataProvider.FindChannel(webSign.PlayerId);
                    if (_players.Contains(foundChannel))
                    {
                        var newSignCopy = new WebSign();
                        newSignCopy.Assign(webSign);

                        _webSigns.Add(new WebSignListItem(foundChannel, newSignCopy, IsZalvatroCloudDatabase));
                    }
                    else
                    {
                        _unlistedWebSigns.Add(webSign);
                    }
                }
            }

            //Sort players and signs.
            _players.Sort((x, y) => x.Name.CompareTo(y.Name));
            // Replacing the collection instance is why WebSigns is raised afterwards: bindings
            // would otherwise keep the unsorted instance.
            _webSigns = new ObservableCollection<WebSignListItem>(_webSigns.OrderBy(x => x.PlayerName));

            RaisePropertyChanged(() => WebSigns);
        }
        #endregion

        public List<WebSign> UnlistedWebSigns => _unlistedWebSigns;

        public ObservableCollection<WebSignListItem> WebSigns => _webSigns;

        public ILevel Level { get; }

        public int MaxSigns
        {
            get { return _maxSigns; }
            set
            {
                if (_maxSigns == value) return;

                _maxSigns = value;
                RaisePropertyChanged(() => MaxSigns);
                RaisePropertyChanged(() => MaxWebSignsLabel);
            }
        }

        /// <summary>
        /// Counts listed and unlisted signs not stored in ZalvaTro storage. Example: 3 listed with
        /// one in ZalvaTro storage plus 2 unlisted gives 4.
        /// </summary>
        private int UsedWebSigns
        {
            get
            {
                var usedWebSignsListed = _webSigns.Where(w => w.WebSign.DeploymentDataStorage != DeploymentDataStorage.ZalvaTro).Count();
                var usedUnlistedSigns = _unlistedWebSigns.Where(w => w.DeploymentDataStorage != DeploymentDataStorage.ZalvaTro).Count();

                return usedWebSignsListed + usedUnlistedSigns;
            }
        }

        public string MaxWebSignsLabel
        {
            get
            {
                return $"{UsedWebSigns} web signs out of {_maxSigns} allowed.";
            }
        }

        public string StatusLabel
        {
            get { return _status; }

            set
            {
                Set(() => StatusLabel, ref _status, value);
            }
        }

        private void OnShowPublishDialogRequested(ShowPublishDialogEventArgs args)
        {
            ShowPublishDialogRequested?.Invoke(this, args);
        }

        private void OnShowMessageRequested(string message, string caption = null)
        {
            ShowMessageRequested?.Invoke(this, new ShowMessageBoxEventArgs(message, caption));
        }

        private void OnShowCreateWebSignDialogRequested(ShowCreateWebSignDialogEventArgs args)
        {
            ShowCreateWebSignDialogRequested?.Invoke(this, args);
        }

        private void OnShowUrlDisplayDialogRequested(string title, string url)
        {
            ShowUrlDisplayDialogRequested?.Invoke(this, new ShowUrlDisplayDialogEventArgs(title, url));
        }


        private void OnShowVariablesDialogRequested(ShowVariablesDialogEventArgs args)
        {
            ShowVariablesDialogRequested?.Invoke(this, args);
        }

        /// <summary>
        /// Fails on the first listed alias that is empty, badly spaced, or equal ignoring case to
        /// another listed alias or an unlisted one; "Lobby" beside "lobby" is invalid.
        /// </summary>
        private bool IsValid
        {
            get
            {
                var valid = true;
                foreach (var ws in WebSigns)
                {
                    //Do not allow empty alias
                    if (string.IsNullOrEmpty(ws.Alias) || !Regex.IsMatch(ws.Alias, "^[^\\s]+(\\s+[^\\s]+)*$"))
                    {
                        valid = false;
                        break;
                    }

                    //Loop within local collection and check alias
                    if (WebSigns.Where(x => x != ws).Any(x => x.Alias.Equals(ws.Alias, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        valid = false;
                        break;
                    }

                    //Unlisted sign alias
                    if (UnlistedWebSigns.Any(x => x.Alias.Equals(ws.Alias, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        valid = false;
                        break;
                    }
                }

                return valid;
            }
        }
    }
}
