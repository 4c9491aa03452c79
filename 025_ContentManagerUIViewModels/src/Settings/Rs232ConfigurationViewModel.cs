/*
 * Holds the name and URL of an RS-232 display configuration while it is edited, and finds and
 * updates the players that use it. The URL can be typed as text, which is parsed into a
 * DynamicUrl, or chosen through a UrlBrowseViewModel passed to whichever handler listens to
 * RequestUrl. Both paths keep the text and the DynamicUrl in step and raise CanApplyChanges.
 * FindPlayersUsingConfiguration has to run before ApplyChangesToPlayersUsingConfiguration, because
 * applying only touches the players cached by the find.
 */
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Settings
{
    /// <summary>
    /// View model that indicates what URL the player should use when configuring RS-232 to
    /// retrieve data from a sign.
    /// </summary>
    public class Rs232ConfigurationViewModel : MvvmViewModelBase
    {
        private readonly IPlayerContext _context;
        private readonly string _zalvatroCloudServerUrl;
        private string _name;
        private DynamicUrl _url;
        private string _urlString;
        private IRelayCommand _requestUrlCommand;
        
        /// <summary>
        /// Filled by FindPlayersUsingConfiguration and read by
        /// ApplyChangesToPlayersUsingConfiguration.
        /// </summary>
        private IEnumerable<Machine> _playersUsingConfiguration;

        public Rs232ConfigurationViewModel(
            string name,
            DynamicUrl url,
            IPlayerContext context,
            string zalvatroCloudServerUrl,
            IContentCreator contentCreator)
        {
            _name = name;
            _url = url;
            // For a null or empty URL the text stays null, so the text box starts blank.
            if (!DynamicUrl.IsNullOrEmpty(url))
            {
                _urlString = url.ToString();
            }
            _context = context ?? throw new ArgumentNullException(nameof(context));
            ContentCreator = contentCreator ?? throw new ArgumentNullException(nameof(contentCreator));
            _zalvatroCloudServerUrl = zalvatroCloudServerUrl;
        }

        private IContentCreator ContentCreator { get; }

        public string ConfigurationName
        {
            get => _name;
            set
            {
                // CanApplyChanges depends on the name, so it is raised whenever the name actually
                // changes.
                if (SetProperty(ref _name, value))
                {
                    OnPropertyChanged(nameof(CanApplyChanges));
                }
            }
        }

        public DynamicUrl ConfigurationUrl
        {
            get => _url;
            private set => SetProperty(ref _url, value);
        }

        public string ConfigurationUrlString
        {
            get => _urlString;
            set
            {
                // Blank or whitespace text sets ConfigurationUrl to null, which makes
                // CanApplyChanges false. Any other text is parsed into a new DynamicUrl each time
                // it changes.
                if (value != _urlString)
                {
                    _urlString = value;
                    ConfigurationUrl = !string.IsNullOrWhiteSpace(value) ? new DynamicUrl(value) : null;
                    OnPropertyChanged(nameof(ConfigurationUrlString));
                    OnPropertyChanged(nameof(CanApplyChanges));
                }
            }
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public IRelayCommand RequestUrlCommand =>
            _requestUrlCommand ?? (_requestUrlCommand = new RelayCommand(OnRequestUrl));

        public event EventHandler<RequestUrlEventArgs> RequestUrl;

        private void OnRequestUrl()
        {
            // Without a listener nothing can show the picker, so the command does nothing.
            if (RequestUrl != null)
            {
                var vm = new UrlBrowseViewModel(
                    _context,
                    new List<Type>(),
                    _zalvatroCloudServerUrl,
                        ContentCreator)
                {
                    AllowAllMethods = false,
                    HideDeploymentBehavior = true,
                    HideDoNotCache = true,
                    IsContentBrowseVisible = false,
                    IsFileBrowseVisible = false
                };

                // Seeds the picker with the current URL, or with a new one whose deployment
                // behavior is Optional when none is set yet.
                vm.SetDynamicUrl(ConfigurationUrl ?? new DynamicUrl
                {
                    DeploymentBehavior = DeploymentBehavior.Optional
                });

                var e = new RequestUrlEventArgs(vm);

                RequestUrl(this, e);

                // The handler sets HasResult to report that a URL was chosen; otherwise the
                // current values stay as they are.
                if (e.HasResult)
                {
                    ConfigurationUrl = e.ViewModel.DynamicUrl;
                    // The backing field is written directly so that the chosen DynamicUrl is kept,
                    // rather than being replaced by a new one parsed from its text in the
                    // ConfigurationUrlString setter.
                    _urlString = ConfigurationUrl.ToString();
                    OnPropertyChanged(nameof(ConfigurationUrlString));
                    OnPropertyChanged(nameof(CanApplyChanges));
                }
            }
        }

        public bool CanApplyChanges =>
            !string.IsNullOrWhiteSpace(ConfigurationName) && !DynamicUrl.IsNullOrEmpty(ConfigurationUrl);

        /// <summary>
        /// Does nothing until FindPlayersUsingConfiguration has run. It clones ConfigurationUrl
        /// without a null check, so it relies on a URL being set, as CanApplyChanges confirms. Each
        /// player gets its own clone, so later edits to this view model's URL do not reach players
        /// that have already been updated.
        /// </summary>
        public void ApplyChangesToPlayersUsingConfiguration()
        {
            if (_playersUsingConfiguration != null)
            {
                foreach (Machine player in _playersUsingConfiguration)
                {
                    player.DisplayConfigName = ConfigurationName;
                    player.DisplayConfigUrl = (DynamicUrl) ConfigurationUrl.Clone();
                }
            }
        }

        /// <summary>
        /// Matches players on the name held at the time of the call, so it must run before the name
        /// is edited for the old name to be found. With no company loaded the cached list is empty.
        /// </summary>
        public IEnumerable<Machine> FindPlayersUsingConfiguration()
        {
            var dataHelper = _context.DataHelper;

            _playersUsingConfiguration = dataHelper.Company != null
                ? dataHelper.Company.DescendantMachines.Where(x => x.DisplayConfigName == ConfigurationName).ToList()
                : new List<Machine>();

            return _playersUsingConfiguration;
        }
    }

    public class RequestUrlEventArgs : EventArgs
    {
        public RequestUrlEventArgs(UrlBrowseViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public UrlBrowseViewModel ViewModel { get; }

        /// <summary>
        /// Set by the RequestUrl handler when a URL was chosen in the supplied view model.
        /// </summary>
        public bool HasResult { get; set; }
    }

}
