/*
 * Manages the web signs attached to the players under one level and turns each sign into a web
 * player link. The constructor fixes the sign limit, builds the commands and calls
 * PopulateWebSigns. PopulateWebSigns splits the company's signs into editable rows for reachable
 * players and unlisted signs for all others, and both groups count toward the limit and toward
 * alias uniqueness. Adding a sign goes through the pending-change manager, raises a create dialog
 * and, on success, a publish dialog for the new sign's player. Dialogs are requested through
 * events whose handlers write their results back into the event arguments.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.UI.ViewModels.Saving;
using ContentManager.UI.ViewModels.Variables;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.WebSigns
{
    public class PublishedWebUrlsViewModel : MvvmViewModelBase
    {
        private bool _isBusy;
        private readonly IPendingChangeManager _changeHandler;
        private readonly IDataProviderService _dataProvider;
        private readonly ISsoSettings _ssoSettings;
        private readonly IImageDimensionsProvider _imageDimensionsProvider;
        private List<Channel> _players;
        private Channel _playerToPublish;
        private int _maxSigns;
        /// <summary>
        /// Company web signs whose player is not in _players; they are not shown, but they still
        /// count in UsedWebSigns and block duplicate aliases.
        /// </summary>
        private readonly List<WebSign> _unlistedWebSigns = new List<WebSign>();
        private ObservableCollection<WebSignListItem> _webSigns = new ObservableCollection<WebSignListItem>();
        private string _status = string.Empty;

        public PublishedWebUrlsViewModel(ILevel level, IDataProviderService dataProvider,
            IPendingChangeManager pendingChangeManager, IAccessTokenContainer tokenContainer, ISsoSettings ssoSettings,
            IImageDimensionsProvider imageDimensionsProvider)
        {
            DatabaseSettings settings = dataProvider.Settings;
            _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            _ssoSettings = ssoSettings ?? throw new ArgumentNullException(nameof(ssoSettings));
            _changeHandler = pendingChangeManager ?? throw new ArgumentNullException(nameof(pendingChangeManager));
            this._imageDimensionsProvider = imageDimensionsProvider ?? throw new ArgumentNullException(nameof(imageDimensionsProvider));
            TokenContainer = tokenContainer ?? throw new ArgumentNullException(nameof(tokenContainer));
            Level = level ?? throw new ArgumentNullException(nameof(level));

            // The license-based limit applies only to hosted storage. Example: MaximumWebSigns 0
            // with a license value of 5 gives 5 when hosted and 0 otherwise, while a positive
            // MaximumWebSigns such as 8 wins in both cases. With a limit of 0, CanAddWebSigns is
            // always false.
            var webSignsFromLicense = _dataProvider.ConnectionInfo.StorageType == ZALVATRO.CmCpWebShared.StorageType.Hosted
                ? settings.MaximumWebSignsFromLicense
                : 0;

            MaxSigns = settings.MaximumWebSigns > 0
                ? settings.MaximumWebSigns
                : webSignsFromLicense;

            // Set up commands
            AddSignCommand = new AsyncRelayCommand(AddSign);
            DeleteSignCommand = new RelayCommand<WebSignListItem>(DeleteSign);
            GetSignLinkCommand = new RelayCommand<WebSignListItem>(GetSignLink);
            EditParametersCommand = new RelayCommand<WebSignListItem>(EditParameters);
            PlayerAccessChangedCommand = new RelayCommand<WebSignListItem>(PlayerAccessChanged);
            NameLinkCommand = new RelayCommand<WebSignListItem>(NameLinkClick);
            // CloseCommand must exist before PopulateWebSigns runs, because that method calls
            // NotifyCanExecuteChanged on it.
            CloseCommand = new RelayCommand(Close, CanClose);
            
            // Populate the datatable
            PopulateWebSigns();
        }

        public bool IsZalvatroCloudDatabase => _dataProvider.Settings.IsZalvatroCloudDatabase;

        /// <summary>
        /// Adding needs a channel level, or a location with at least one descendant machine or
        /// channel, and a non-cloud sign count below the limit; for example, 3 used out of 3 gives
        /// false.
        /// </summary>
        public bool CanAddWebSigns => (Level is Channel || (Level is Location && (((Location)Level).DescendantMachines.Any() || ((Location)Level).DescendantChannels.Any()))) && UsedWebSigns < _maxSigns;

        private void EditParameters(WebSignListItem webSignListItem)
        {
            WebSign webSign = webSignListItem.WebSign;

            IPlayerContext playerContext = PlayerContext.FromEntity(Level, _dataProvider);

            ShowVariablesDialogEventArgs args = new($"Parameters for '{webSign.Alias}'", webSign.Parameters, playerContext);
            OnShowVariablesDialogRequested(args);

            // The dialog handler fills Result and Variables synchronously, and the row's WebSign
            // parameters are replaced only when the dialog reports success.
            if (args.Result)
            {
                webSign.Parameters = args.Variables;
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // CanClose reads IsBusy, so each actual change re-evaluates CloseCommand.
                if (SetProperty(ref _isBusy, value))
                {
                    CloseCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private IAccessTokenContainer TokenContainer { get; }

        private void DeleteSign(WebSignListItem wsli)
        {
            // Only the row is removed here; the count label, the add state and the close state all
            // depend on the list, so each is re-announced.
            _webSigns.Remove(wsli);

            OnPropertyChanged(nameof(WebSigns));
            OnPropertyChanged(nameof(MaxWebSignsLabel));
            OnPropertyChanged(nameof(CanAddWebSigns));
            CloseCommand.NotifyCanExecuteChanged();
        }

        public IRelayCommand EditParametersCommand { get; }

        public IAsyncRelayCommand AddSignCommand { get; }
        
        public IRelayCommand DeleteSignCommand { get; }

        public IRelayCommand NameLinkCommand { get; }

        private async Task AddSign()
        {
            // IsBusy disables CloseCommand for the whole operation, and the finally block clears
            // it even when the pending-change handling throws.
            IsBusy = true;

            try
            {
                await _changeHandler.HandlePendingChangesAsync(AddSign_AfterSave);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        private Task AddSign_AfterSave()
        {
            // Aliases from both listed and unlisted signs go to the create dialog, the same set
            // that IsValid checks for duplicates.
            List<string> aliases = new List<string>();
            foreach (WebSignListItem signListItem in WebSigns)
                {
                    aliases.Add(signListItem.Alias);
                }
                foreach (WebSign sign in _unlistedWebSigns)
                {
                    aliases.Add(sign.Alias);
                }
                ShowCreateWebSignDialogEventArgs e = new ShowCreateWebSignDialogEventArgs(aliases, _players, _dataProvider);
                OnShowCreateWebSignDialogRequested(e);

                if (e.Result)
                {
                    // The dialog handler supplies Player and WebSign. The player is stored in
                    // _playerToPublish before PublishSign because PublishSign_AfterSave passes it
                    // to ShowPublishDialogEventArgs, which throws on null.
                    WebSignListItem newWebSign = new WebSignListItem(e.Player, e.WebSign, IsZalvatroCloudDatabase);
                    _webSigns.Add(newWebSign);
                    _playerToPublish = e.Player;
                    PublishSign();

                    OnPropertyChanged(nameof(MaxWebSignsLabel));
                    OnPropertyChanged(nameof(CanAddWebSigns));
                    CloseCommand.NotifyCanExecuteChanged();
                }
            return Task.CompletedTask;
        }

        public IRelayCommand GetSignLinkCommand { get; }

        public IRelayCommand CloseCommand { get; }

        private void GetSignLink(WebSignListItem webSignListItem)
        {
			// A link is built only when the row's WebSign still Equals the snapshot taken when the
			// row was created and the company's list contains it; otherwise the save-first message
			// is shown.
			if (webSignListItem.OriginalWebSign.Equals(webSignListItem.WebSign) && _dataProvider.Company.WebSigns.Contains(webSignListItem.WebSign))
			{
				// A null result means no URL could be built, and errorMessage then holds the
				// reason.
				string urlToDisplay = GenerateSignLink(webSignListItem.WebSign, out string errorMessage);
                if (urlToDisplay != null)
                {
                    OnShowUrlDisplayDialogRequested(webSignListItem.Alias, urlToDisplay);
                }
                else
                {
                    OnShowMessageRequested(errorMessage, "Web Player URL Error");
                }
			}
			else
			{
				OnShowMessageRequested("The sign configuration has changed. Please save your changes first by dimissing the sign dialog.", "The Sign Configuration Has Changed");
			}

		}
		
		private string GenerateSignLink(WebSign webSign, out string errorMessage)
		{
		    errorMessage = null;
		    // A null setting becomes an empty string. The slash is added only when the base has no
		    // query string and does not already end with '/'. An empty base gives LastIndexOf -1,
		    // which equals Length - 1, so no slash is added and the result starts with '?sign='.
		    string url = (WebPlayerUrl ?? string.Empty).Trim();
			bool hasAnyQueryStringParameter = url.Contains('?');
		    if (!hasAnyQueryStringParameter && url.LastIndexOf('/') != url.Length - 1)
		    {
		        url += "/";
		    }
			// The escaped alias follows '&' after an existing query string, or '?' otherwise; a
			// null or empty alias yields 'sign=' with no value.
			url += (hasAnyQueryStringParameter ? '&' : '?') + "sign=" + (string.IsNullOrEmpty(webSign.Alias) ? "" : Uri.EscapeDataString(webSign.Alias));

		    // The client parameter is searched for only when the base already had a query string.
		    bool hasClientQueryStringParameter = hasAnyQueryStringParameter && url.Contains("client=");
			
			// Hosted storage adds client from RemoteConnectionName when it is missing, and adds
			// company when CompanyId has a value. Any other storage requires the base to carry
			// client and then always appends company; without client, no URL is built.
			if (_dataProvider.ConnectionInfo.StorageType == ZALVATRO.CmCpWebShared.StorageType.Hosted)
			{
				if (!hasClientQueryStringParameter)
				{
	                url += "&client=" + Uri.EscapeDataString(_dataProvider.ConnectionInfo.RemoteConnectionName);
				}
				if (_dataProvider.Company.CompanyId.HasValue)
				{
					url += "&company=" + Uri.EscapeDataString(_dataProvider.Company.CompanyId.ToString());
				}
			}
			else if (hasClientQueryStringParameter)
			{
				url += "&company=" + Uri.EscapeDataString(_dataProvider.Company.CompanyId.ToString());
			}
		    else
		    {
		        errorMessage = "Web player URL must have a value for the client query parameter.";
		        return null;
		    }
		
		    // Blank or whitespace-only analytics ids are left out.
		    if (!string.IsNullOrWhiteSpace(webSign.AnalyticsId))
		    {
		        url += "&google-analytics-accountid=" + Uri.EscapeDataString(webSign.AnalyticsId);
		    }

		    if (webSign.Parameters.Any())
		    {
		        // Each parameter becomes one '&key=value' pair, with both parts escaped, in
		        // enumeration order.
		        foreach (KeyValuePair<string, string> parameter in webSign.Parameters)
		        {
		            url += "&" + Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value);
		        }
		    }
		
		    return url;
		}

        /// <summary>
        /// Close only raises Closing; closing the view is left to whoever handles that event.
        /// </summary>
        private void Close()
        {
            OnClosing();
        }

        public event EventHandler Closing;

        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        private bool CanClose()
        {
            // IsValid is recomputed on each call, so alias problems keep the command disabled
            // until they are corrected.
            return !IsBusy && IsValid;
        }

        /// <summary>
        /// Called from AddSign_AfterSave once the new sign's player is in _playerToPublish.
        /// </summary>
        private void PublishSign()
        {
            // doActionOnDiscardChanges is false, so the publish dialog does not open when the user
            // discards the pending changes.
            _changeHandler.HandlePendingChangesAsync(() =>
            {
                return PublishSign_AfterSave();
            }, doActionOnDiscardChanges:false);
        }

        private Task PublishSign_AfterSave()
        {
            var options = Deployment.DeploymentOptionsFactory.Create(_dataProvider, _dataProvider.ConnectionInfo, TokenContainer, _ssoSettings, _imageDimensionsProvider, true);
            // The publish dialog gets the player of the most recently added sign.
            this.OnShowPublishDialogRequested(new ShowPublishDialogEventArgs(_playerToPublish, _dataProvider, options));
            return Task.CompletedTask;
        }

        public IRelayCommand PlayerAccessChangedCommand { get; }
        private void PlayerAccessChanged(WebSignListItem webSignListItem)
        {
            // Rows are matched with Equals on Player, and setting PlayerAccess on each row also
            // writes the value to that row's Player. Example: with two signs on one player,
            // changing access on either row updates both.
            foreach (WebSignListItem player in WebSigns.Where(w => Equals(w.Player, webSignListItem.Player)))
            {
                player.PlayerAccess = webSignListItem.PlayerAccess;
            }
        }

        private void NameLinkClick(WebSignListItem webSignListItem)
        {
            // A null row, or a row without a player, raises nothing.
            if (webSignListItem?.Player != null)
            {
                var args = new LevelEventArgs(webSignListItem.Player);
                this.OnNameLinkClicked(args);
            }
        }

        private string WebPlayerUrl => _dataProvider.Settings?.WebPlayerUrl;

        private void PopulateWebSigns()
        {
            // For a location, each enabled descendant channel and machine the user can deploy to
            // becomes a player. A channel level contributes itself when enabled, without a
            // permission check, and any other level contributes none.
            _players = new List<Channel>();
            if (Level is Location)
            {
                Location loc = (Location)Level;
                foreach (Channel channel in loc.DescendantChannels)
                {
                    if (PermissionsManager.CanDeploy(_dataProvider.User, channel, _dataProvider) && channel.Enabled)
                    {
                        _players.Add(channel);
                    }
                }
                foreach (Machine machine in loc.DescendantMachines)
                {
                    if (PermissionsManager.CanDeploy(_dataProvider.User, machine, _dataProvider) && machine.Enabled)
                    {
                        _players.Add(machine);
                    }
                }
            }
            else
            {
                Channel channel = Level as Channel;
                if (channel != null && channel.Enabled)
                {
                    _players.Add(channel);
                }
            }

            // Pull Web Signs from the DB for the players that we have.
            foreach (WebSign webSign in _dataProvider.Company.WebSigns.ToList())
            {
                // Each sign's PlayerId is looked up first as a machine and then as a channel.
                // Listed rows get a new WebSign filled with Assign, so grid edits land on that
                // object, while unlisted signs keep the company's own instance.
                Machine machine = _dataProvider.FindMachine(webSign.PlayerId);
                if (machine != null)
                {
                    if (_players.Contains(machine))
                    {
                        var editWebSign = new WebSign();
                        editWebSign.Assign(webSign);
                        _webSigns.Add(new WebSignListItem(machine, editWebSign, IsZalvatroCloudDatabase));
                    }
                    else
                    {
                        _unlistedWebSigns.Add(webSign);
                    }
                }
                else
                {
                    Channel channel = _dataProvider.FindChannel(webSign.PlayerId);
                    if (_players.Contains(channel))
                    {
                        var editWebSign = new WebSign();
                        editWebSign.Assign(webSign);
                        _webSigns.Add(new WebSignListItem(channel, editWebSign, IsZalvatroCloudDatabase));
                    }
                    else
                    {
                        _unlistedWebSigns.Add(webSign);
                    }
                }
            }

            // Players are ordered by name for the create dialog; rows are ordered by player name
            // separately.
            _players.Sort(delegate (Channel x, Channel y)
            {
                return x.Name.CompareTo(y.Name);
            });

            // This replaces the collection instance, so the WebSigns change must be announced for
            // bindings to see the sorted list.
            _webSigns = new ObservableCollection<WebSignListItem>(_webSigns.OrderBy(x => x.PlayerName));

            OnPropertyChanged(nameof(WebSigns));
            CloseCommand.NotifyCanExecuteChanged();
        }

        public List<WebSign> UnlistedWebSigns => _unlistedWebSigns;

        public ObservableCollection<WebSignListItem> WebSigns => _webSigns;

        public ILevel Level { get; }

        public int MaxSigns
        {
            get => _maxSigns;
            set
            {
                if (SetProperty(ref _maxSigns, value))
                {
                    this.OnPropertyChanged(nameof(MaxWebSignsLabel));
                }
            }
        }
        
        private int UsedWebSigns
        {
            get
            {
                // Only count web signs with deployment data external flag set to false
                int localSigns = _webSigns.Where(w => w.WebSign.DeploymentDataStorage != DeploymentDataStorage.Cloud).Count();
                int unlistedSigns = _unlistedWebSigns.Where(w => w.DeploymentDataStorage != DeploymentDataStorage.Cloud).Count();
                // Example: four listed signs with one stored in the cloud, plus two unlisted
                // non-cloud signs, give 3 + 2 = 5 used.
                return localSigns + unlistedSigns;
            }
        }

        /// <summary>
        /// Example: 5 used with a limit of 10 reads '5 web signs out of 10 allowed.'
        /// </summary>
        public string MaxWebSignsLabel => $"{UsedWebSigns} web signs out of {_maxSigns} allowed.";

        public string StatusLabel
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public event EventHandler<ShowPublishDialogEventArgs> ShowPublishDialogRequested;
        
        private void OnShowPublishDialogRequested(ShowPublishDialogEventArgs args)
        {
            this.ShowPublishDialogRequested?.Invoke(this, args);
        }

        public event EventHandler<ShowMessageBoxEventArgs> ShowMessageRequested;
        
        private void OnShowMessageRequested(string message, string caption)
        {
            ShowMessageRequested?.Invoke(this, new ShowMessageBoxEventArgs(message, caption));
        }

        public event EventHandler<ShowCreateWebSignDialogEventArgs> ShowCreateWebSignDialogRequested;
        
        private void OnShowCreateWebSignDialogRequested(ShowCreateWebSignDialogEventArgs args)
        {
            ShowCreateWebSignDialogRequested?.Invoke(this, args);
        }

        public event EventHandler<ShowUrlDisplayDialogEventArgs> ShowUrlDisplayDialogRequested;

        private void OnShowUrlDisplayDialogRequested(string title, string url)
        {
            ShowUrlDisplayDialogRequested?.Invoke(this, new ShowUrlDisplayDialogEventArgs(title, url));
        }
        
        public event EventHandler<ShowVariablesDialogEventArgs> ShowVariablesDialogRequested;

        private void OnShowVariablesDialogRequested(ShowVariablesDialogEventArgs args)
        {
            ShowVariablesDialogRequested?.Invoke(this, args);
        }

        public event EventHandler<LevelEventArgs> NameLinkClicked;
        private void OnNameLinkClicked(LevelEventArgs args)
        {
            this.NameLinkClicked?.Invoke(this, args);
        }

        public void NotifyDataGridUpdated()
        {
            // Nothing here listens to alias edits in the rows, so this lets callers make
            // CloseCommand re-run CanClose and IsValid after the grid changes.
            CloseCommand.NotifyCanExecuteChanged();
        }

        private bool IsValid
        {
            get
            {
                // A row fails when its alias is null or empty, fails the pattern, or equals the
                // alias of another row or of an unlisted sign, ignoring case under the invariant
                // culture. Example: 'Lobby' next to 'LOBBY' is a duplicate, and 'Lobby ' fails the
                // pattern. The loop stops at the first failure.
                bool isValid = true;

                foreach (WebSignListItem ws in WebSigns)
                {
                    // Ensure no alias is null, empty or just whitespace, and has no leading or trailing whitespace
                    if (string.IsNullOrEmpty(ws.Alias) || Regex.IsMatch(ws.Alias, @"^[^\s]+(\s+[^\s]+)*$") == false)
                    {
                        isValid = false;
                        break;
                    }
                    // The != compares references, so a row is never matched against itself.
                    if (WebSigns.Where(x => x != ws).Any(x => x.Alias.Equals(ws.Alias, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        isValid = false;
                        break;
                    }
                    if (UnlistedWebSigns.Any(x => x.Alias.Equals(ws.Alias, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        isValid = false;
                        break;
                    }
                }

                return isValid;
            }
        }
    }

    public class ShowCreateWebSignDialogEventArgs : EventArgs
    {
        /// <summary>
        /// The handler reads Aliases and Players and writes WebSign, Player and Result;
        /// AddSign_AfterSave reads Player and WebSign only when Result is true.
        /// </summary>
        public ShowCreateWebSignDialogEventArgs(List<string> aliases, List<Channel> players, IDataProviderService dataHelper)
        {
            Aliases = aliases;
            Players = players;
            DataHelper = dataHelper;
        }

        public List<string> Aliases { get; }
        public List<Channel> Players { get; }
        public IDataLookupHelper DataHelper { get; }
        public WebSign WebSign { get; set; }
        public Channel Player { get; set; }
        public bool Result { get; set; }
    }

    public class ShowPublishDialogEventArgs : EventArgs
    {
        public ShowPublishDialogEventArgs(Channel player, IDataProviderService dataHelper, ZalvaTro.Deploy.DeploymentOptions options)
        {
            // All three values are required, and a null argument throws ArgumentNullException.
            Player = player ?? throw new ArgumentNullException(nameof(player));
            DataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
            Options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public IDataProviderService DataHelper { get; }
        public Channel Player { get; }
        public ZalvaTro.Deploy.DeploymentOptions Options { get; }
    }
}
