/*
 * Holds the name and URL of an RS-232 configuration for an editing dialog, keeping the URL text
 * and the parsed DynamicUrl in step. RequestUrlCommand builds a URL browse view model and passes
 * it out through the RequestUrl event; the subscriber shows it and sets HasResult, and the chosen
 * URL is then copied back. FindPlayersUsingConfiguration caches the machines whose display config
 * name matches. ApplyChangesToPlayersUsingConfiguration then writes the current name and URL to
 * that cached set, so it must be called after the find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using ContentManager.UI.Forms.Controls;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Settings
{
    public class Rs232ConfigurationViewModel : ViewModelBase
    {
        private readonly IPlayerContext _context;
        private string _name;
        private DynamicUrl _url;
        /// <summary>
        /// Kept apart from _url so the text shown is exactly what the user typed, not a reformatted
        /// URL.
        /// </summary>
        private string _urlString;
        private System.Windows.Input.ICommand _requestUrlCommand;
        /// <summary>
        /// Snapshot filled only by FindPlayersUsingConfiguration and read by
        /// ApplyChangesToPlayersUsingConfiguration.
        /// </summary>
        private IEnumerable<Machine> _playersUsingConfiguration;

        /// <summary>
        /// Initializes a new <see cref="Rs232ConfigurationViewModel"/>.
        /// </summary>
        /// <param name="name">Initial configuration name.</param>
        /// <param name="url">Initial configuration URL.</param>
        /// <param name="context">IPlayerContext reference.</param>
        /// <exception cref="ArgumentNullException">Thrown if context is <c>null</c>.</exception>
        public Rs232ConfigurationViewModel(string name, DynamicUrl url, IPlayerContext context)
        {
            _name = name;
            _url = url;
            // The string stays null when the initial URL is null or empty, so the text box starts
            // blank.
            if (!DynamicUrl.IsNullOrEmpty(url))
            {
                _urlString = url.ToString();
            }
            // Assigned last, so a null context throws only after the other fields are set; the
            // instance is not usable either way.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Configuration name.
        /// </summary>
        public string ConfigurationName
        {
            get => _name;
            set
            {
                Set(() => ConfigurationName, ref _name, value);
                // CanApplyChanges is computed from the name, so it needs its own change notice or
                // bound buttons would not re-evaluate.
                RaisePropertyChanged(() => CanApplyChanges);
            }
        }

        /// <summary>
        /// Configuration URL.
        /// </summary>
        public DynamicUrl ConfigurationUrl
        {
            get => _url;
            // Setting this directly does not update ConfigurationUrlString; callers that change
            // the URL must refresh the text themselves, as OnRequestUrl does.
            set => Set(() => ConfigurationUrl, ref _url, value);
        }

        /// <summary>
        /// Configuration as a string.
        /// </summary>
        public string ConfigurationUrlString
        {
            get => _urlString;
            set
            {
                if (value != _urlString)
                {
                    _urlString = value;
                    // Whitespace-only text gives a null URL. For example, "  " clears the URL, and
                    // CanApplyChanges becomes false.
                    ConfigurationUrl = !String.IsNullOrWhiteSpace(value) 
                        ? new DynamicUrl(value) 
                        : null;
                    RaisePropertyChanged(() => ConfigurationUrlString);
                    RaisePropertyChanged(() => CanApplyChanges);
                }
            }
        }

        /// <summary>
        /// Request URL command that shows URL browse dialog.
        /// </summary>
        public System.Windows.Input.ICommand RequestUrlCommand
        {
            get
            {
                if (_requestUrlCommand == null)
                {
                    // Created once on first read and reused, so bindings always see the same
                    // command instance.
                    _requestUrlCommand = new RelayCommand(OnRequestUrl);
                }
                return _requestUrlCommand;
            }
        }

        /// <summary>
        /// Can dialog changes be applied?
        /// </summary>
        public bool CanApplyChanges => !String.IsNullOrWhiteSpace(ConfigurationName) &&
                                       !DynamicUrl.IsNullOrEmpty(ConfigurationUrl);

        /// <summary>
        /// Apply dialog changes to any players using this configuration.
        /// </summary>
        public void ApplyChangesToPlayersUsingConfiguration()
        {
            // Does nothing until FindPlayersUsingConfiguration has run.
            if (_playersUsingConfiguration != null)
            {
                foreach (var player in _playersUsingConfiguration)
                {
                    player.DisplayConfigName = ConfigurationName;
                    // Each player gets the result of Clone rather than the view model's own
                    // instance.
                    player.DisplayConfigUrl = (DynamicUrl) ConfigurationUrl.Clone();
                }
            }
        }

        /// <summary>
        /// Finds players in the active company using the configuration.
        /// </summary>
        /// <returns>List of player objects using the configuration.</returns>
        public IEnumerable<Machine> FindPlayersUsingConfiguration()
        {
            IDataLookupHelper lookup = _context.DataHelper;
            if (lookup.Company != null)
            {
                // Uses plain string equality, so the match is exact and case-sensitive against the
                // name at the time of the call.
                var playersUsingConfig =
                    lookup.Company.DescendantMachines.Where(x => x.DisplayConfigName == ConfigurationName);

                // ToList fixes the set now, so later renames do not change which players
                // ApplyChanges updates.
                _playersUsingConfiguration = playersUsingConfig.ToList();
            }
            else
            {
                // With no company loaded, an empty list is cached and returned, so applying
                // changes updates nothing.
                _playersUsingConfiguration = new List<Machine>();
            }
            return _playersUsingConfiguration;
        }

        /// <summary>
        /// Raised when a URL browse is requested.
        /// </summary>
        public event EventHandler<RequestUrlEventArgs> RequestUrl;
        private void OnRequestUrl()
        {
            // With no subscriber, no browse view model is built and the command does nothing.
            var handler = RequestUrl;
            if (handler != null)
            {
                var viewModel = new UrlBrowseViewModel(
                    _context, 
                    new List<Type>(), 
                    new SettingsResolverFactory(), 
                    MainFormControllerHost.HostedController)
                {
                    AllowAllMethods = false,
                    HideDeploymentBehavior = true,
                    HideDoNotCache = true,
                    IsContentBrowseVisible = false,
                    IsFileBrowseVisible = false,
                    ShowZalvatroDriveUploadOption = true
                };
                // With no URL yet, browsing starts from a new DynamicUrl whose deployment behavior
                // is None.
                viewModel.SetDynamicUrl(ConfigurationUrl ?? new DynamicUrl {DeploymentBehavior = DeploymentBehavior.None});
                var e = new RequestUrlEventArgs(viewModel);
                // The dialog's handler shows the browse window modally, so HasResult is final when
                // the call returns.
                handler(this, e);
                if (e.HasResult)
                {
                    ConfigurationUrl = e.ViewModel.DynamicUrl;
                    // The backing field is set directly to skip the string setter, which would
                    // parse the text again. Both notices are then raised by hand.
                    _urlString = ConfigurationUrl.ToString();
                    RaisePropertyChanged(() => ConfigurationUrlString);
                    RaisePropertyChanged(() => CanApplyChanges);
                }
            }
        }
    }

    /// <summary>
    /// Carries the browse view model to the handler and the handler's accept decision back to the
    /// sender.
    /// </summary>
    public class RequestUrlEventArgs : EventArgs
    {
        public RequestUrlEventArgs(UrlBrowseViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public UrlBrowseViewModel ViewModel { get; private set; }

        /// <summary>
        /// Gets or sets if a URL selection has been made.
        /// </summary>
        public bool HasResult { get; set; }
    }
}
