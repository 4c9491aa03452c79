/*
 * View model for creating a web sign. It offers the given players, selects the first one by
 * default, and checks the alias against existing aliases without regard to case. When exactly one
 * player is given, it proposes that player's name as the alias and appends underscores until the
 * name is unused. Editing parameters is handed to whatever handles ShowVariablesDialogRequested,
 * and the edited values are kept only when that handler reports success.
 */
using ContentManager.DataModel;
using ContentManager.UI.Variables;
using ZalvaTro.Download.Context;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace ContentManager.UI.WebSigns {
	public class CreateWebSignDialogViewModel : ViewModelBase {
		private string _alias;
		private IEnumerable<Channel> _players;
		private Channel _selectedPlayer;
		private readonly IEnumerable<string> _aliases;
		private IDictionary<string, string> _parameters = new Dictionary<string, string>();

		public CreateWebSignDialogViewModel(IEnumerable<Channel> players, IEnumerable<string> aliases, IDataLookupHelper dataHelper) {
			Players = players;
			SelectedPlayer = Players.FirstOrDefault();
			_aliases = aliases;
			DataHelper = dataHelper;
			EditParametersCommand = new RelayCommand(EditParameters);
			AliasLostFocusCommand = new RelayCommand<string>(AliasLostFocusExecute);
			if (Players.Count() == 1) {
				var newAlias = Players.First().Name;
				// The comparison ignores case, so with existing aliases "lobby" and "Lobby_" a
				// player named "Lobby" gets "Lobby__".
				while (_aliases.Contains(newAlias, StringComparer.InvariantCultureIgnoreCase)) {
					// e.g. "my_alias" --> "my_alias_"
					newAlias += "_";
				}
				Alias = newAlias;
				// The Alias setter raises only IsValid, so Alias itself is raised here for the
				// view to show the proposed name.
				RaisePropertyChanged(nameof(Alias));
			}
		}

		private IDataLookupHelper DataHelper { get; }

		public string Alias {
			get { return _alias; }
			set {
				_alias = value;
				RaisePropertyChanged(nameof(IsValid));
			}
		}

		public string AnalyticsID { get; set; }

		public IDictionary<string, string> Parameters {
			get { return _parameters; }
			set { Set(() => Parameters, ref _parameters, value); }
		}

		public IEnumerable<Channel> Players {
			get { return _players; }
			private set {
				Set(() => Players, ref _players, value);
			}
		}

		public Channel SelectedPlayer {
			get { return _selectedPlayer; }
			set { Set(() => SelectedPlayer, ref _selectedPlayer, value); }
		}

		private string _status = "";
		public string StatusLabel {
			get { return _status; }
			set {
				if (_status != value) {
					_status = value;
					RaisePropertyChanged(() => StatusLabel);
				}
			}
		}

		public ICommand AliasLostFocusCommand { get; }

		private void AliasLostFocusExecute(string obj) {
			if (_aliases.Contains(Alias, StringComparer.InvariantCultureIgnoreCase)) {
				StatusLabel = $"The alias \"{Alias}\" is already used.";
			}
		}

		private void EditParameters() {
			var aLevel = PlayerContext.FromEntity(SelectedPlayer, DataHelper);
			var args = new ShowVariablesDialogEventArgs($"Parameters for '{Alias}'", Parameters, aLevel);
			OnShowVariablesDialogRequested(args);
			// Parameters is replaced only when the handler has set Result to true on the same
			// args.
			if (args.Result) {
				Parameters = args.Variables;
			}
		}

		public event EventHandler<ShowVariablesDialogEventArgs> ShowVariablesDialogRequested;

		private void OnShowVariablesDialogRequested(ShowVariablesDialogEventArgs args) {
			ShowVariablesDialogRequested?.Invoke(this, args);
		}

		public ICommand EditParametersCommand { get; }

		public bool IsValid {
			get {
				// The alias is invalid when it is empty, already taken in any casing, or does not
				// match runs of non-space characters separated by whitespace. For example, "Main
				// sign" passes, while " Main" and "Main " fail. The empty check runs first, so the
				// regex never sees null.
				return !((string.IsNullOrEmpty(Alias))
					|| (_aliases.Contains(Alias, StringComparer.InvariantCultureIgnoreCase))
					|| (!Regex.IsMatch(Alias, @"^[^\s]+(\s+[^\s]+)*$")));
			}
		}
	}
}
