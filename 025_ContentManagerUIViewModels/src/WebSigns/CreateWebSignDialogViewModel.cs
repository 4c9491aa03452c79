using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Variables;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.WebSigns
{
    /// <summary>
    /// Make webcontent
    /// </summary>
    public class CreateWebSignDialogViewModel : MvvmViewModelBase
    {
        private string _alias;
        private IDictionary<string, string> _parameters;
        private IEnumerable<Channel> _players;
        private Channel _selectedPlayer;
        private string _status;
        private readonly IEnumerable<string> _aliases;

        /// <summary>
        /// Make webcontent
        /// </summary>
        public CreateWebSignDialogViewModel(IEnumerable<Channel> players, IEnumerable<string> aliases, IDataLookupHelper dataHelper)
        {
            _parameters = new Dictionary<string, string>();
            _status = "";

            Players = players;
            // With an empty player list this is null, and a later EditParameters then passes null
            // on to PlayerContext.
            SelectedPlayer = Players.FirstOrDefault();
            _aliases = aliases;
            DataHelper = dataHelper;
            EditParametersCommand = new RelayCommand(EditParameters);
            AliasLostFocusCommand = new RelayCommand<string>(AliasLostFocusExecute);

            // A default alias is proposed only when there is exactly one player. An underscore is
            // added until it no longer matches a taken alias, ignoring case; for example "Lobby"
            // becomes "Lobby__" if "lobby" and "LOBBY_" are taken.
            if (Players.Count() == 1)
            {
                string name = Players.First().Name;
                while (_aliases.Contains(name, StringComparer.InvariantCultureIgnoreCase))
                    name += "_";

                Alias = name;
                // The Alias setter raises only IsValid, so the alias itself is raised here for the
                // binding.
                OnPropertyChanged(nameof(Alias));
            }
        }

        private IDataLookupHelper DataHelper { get; }

        /// <summary>
        /// Set an alias for the web content
        /// </summary>
        public string Alias
        {
            get => _alias;
            set
            {
                _alias = value;
                // The setter raises only IsValid and not Alias, so a change made from code needs
                // its own notification.
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Set an Google Analytics ID
        /// </summary>
        public string? AnalyticsID { get; set; }

        /// <summary>
        /// Get or set the parameters
        /// </summary>
        public IDictionary<string, string> Parameters
        {
            get => _parameters;
            set => SetProperty(ref _parameters, value, nameof(Parameters));
        }

        /// <summary>
        /// Get the players
        /// </summary>
        public IEnumerable<Channel> Players
        {
            get => _players;
            private set => SetProperty(ref _players, value, nameof(Players));
        }

        /// <summary>
        /// Set the selected player
        /// </summary>
        public Channel SelectedPlayer
        {
            get => _selectedPlayer;
            set => SetProperty(ref _selectedPlayer, value, nameof(SelectedPlayer));
        }

        /// <summary>
        /// Get a label to display under the AliasName field
        /// </summary>
        public string StatusLabel
        {
            get => _status;
            set => SetProperty(ref _status, value, nameof(StatusLabel));
        }

        /// <summary>
        /// Check that the user manually entered an Alias name
        /// </summary>
        public IRelayCommand AliasLostFocusCommand { get; }

        private void AliasLostFocusExecute(string obj)
        {
            // This only sets the warning. It is never cleared, so it stays after the alias is
            // corrected; IsValid is what actually blocks a duplicate.
            if (_aliases.Contains(Alias, StringComparer.InvariantCultureIgnoreCase))
            {
                StatusLabel = "The alias \"" + Alias + "\" is already used.";
            }
        }

        private void EditParameters()
        {
            IPlayerContext context = PlayerContext.FromEntity(SelectedPlayer, DataHelper);
            ShowVariablesDialogEventArgs showVariablesDialogEventArgs = new("Parameters for '" + Alias + "'", Parameters, context);
            OnShowVariablesDialogRequested(showVariablesDialogEventArgs);
            // Result is read after the event returns, so the handler must show the dialog modally
            // and fill in Result and Variables before it returns.
            if (showVariablesDialogEventArgs.Result)
            {
                Parameters = showVariablesDialogEventArgs.Variables;
            }
        }

        /// <summary>
        /// Runs when a request to show the variables dialog is received.
        /// </summary>
        public event EventHandler<ShowVariablesDialogEventArgs>? ShowVariablesDialogRequested;

        /// <summary>
        /// Raise the request to show the variables dialog.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void OnShowVariablesDialogRequested(ShowVariablesDialogEventArgs args)
        {
            ShowVariablesDialogRequested?.Invoke(this, args);
        }

        /// <summary>
        /// Provide parameter popup
        /// </summary>
        public IRelayCommand EditParametersCommand { get; }

        /// <summary>
        /// Determine if the input filled out is valid
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Alias) && !_aliases.Contains(Alias, StringComparer.InvariantCultureIgnoreCase) && Regex.IsMatch(Alias, @"^[^\s]+(\s+[^\s]+)*$");
    }
}
