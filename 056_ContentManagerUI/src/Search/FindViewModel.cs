using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ContentManager.UI.Search
{
    /// <summary>
    /// A base view model for the find dialog to have common attributes for search results.
    /// </summary>
    public abstract class FindViewModel : ViewModelBase
    {
        private const string StatusTextPropertyName = "StatusText";
		private string _statusText;
		private ICommand _findCommand;
		private ICommand _navigateCommand;
		private ICommand _closeCommand;
		private ICommand _exportCommand;
		/// <summary>
		/// Invokes the search to occur.
		/// </summary>
		protected abstract void Find();

		/// <summary>
		/// Determines if the search can occur.
		/// </summary>
		/// <returns><c>true</c> if the search can occur, otherwise <c>false</c>.</returns>
		protected abstract bool CanFind();

        /// <summary>
        /// Fires when a search result item's name link is clicked.
        /// </summary>
        public event EventHandler<ViewModels.LevelEventArgs> NameLinkClicked;

        /// <summary>
        /// Fires when a search result is close requested.
        /// </summary>
        public event EventHandler<EventArgs> Closing;

		/// <summary>
		/// Fires when the file dialog needs to be shown.
		/// </summary>
		public event EventHandler<EventArgs> ShowFileDialogRequested;

		/// <summary>
		/// Fires when a search result export is requested to be saved.
		/// </summary>
		public event EventHandler<EventArgs> ExportRequested;

		/// <summary>
		/// Only modified on the UI thread through the dispatcher, since the grid binds to it.
		/// </summary>
		private readonly ObservableCollection<SearchResultViewModel> _results = new ObservableCollection<SearchResultViewModel>();

        /// <summary>
        /// Constructs a new instance of this view model.
        /// </summary>
        /// <param name="dataHelper"></param>
        public FindViewModel(ContentManager.DataModel.IDataLookupHelper dataHelper) {
            DataHelper = dataHelper;
        }

        /// <summary>
        /// Gets a reference to the data helper in scope.
        /// </summary>
        public ContentManager.DataModel.IDataLookupHelper DataHelper { get; private set; }
        
		public string ExportFilePath { get; set; }

		/// <summary>
		/// Gets the status text for the progress / operation in progress.
		/// </summary>
		public string StatusText {
			get { return _statusText; }
			set {
				if (value != _statusText) {
					_statusText = value;
					RaisePropertyChanged(StatusTextPropertyName);
				}
			}
		}

        /// <summary>
        /// Gets the observable / bindable results.
        /// </summary>
        public ObservableCollection<SearchResultViewModel> Results {
            get { return _results; }
        }

		/// <summary>
		/// Gets an <see cref="ICommand"/> which can be used to signal the find to occur.
		/// </summary>
		public ICommand FindCommand {
			get {
				if (_findCommand == null) {
					// RelayCommand re-evaluates CanFind when WPF requeries commands, enabling the
					// Find button.
					_findCommand = new RelayCommand(() => Find(), () => CanFind());
				}
				return _findCommand;
			}
		}

		/// <summary>
		/// Gets an <see cref="ICommand"/> which can be used to signal the navigation in the main UI view to occur.
		/// </summary>
		public ICommand NavigateCommand {
			get {
				if (_navigateCommand == null) {
					_navigateCommand = new RelayCommand<ContentManager.DataModel.ILevel>((target) => Navigate(target));
				}
				return _navigateCommand;
			}
		}

		/// <summary>
		/// Gets an <see cref="ICommand"/> which can be used to close the search dialog.
		/// </summary>
		public ICommand CloseCommand {
			get {
				if (_closeCommand == null) {
					_closeCommand = new RelayCommand(() => Close());
				}
				return _closeCommand;
			}
		}


		/// <summary>
		/// Gets an <see cref="ICommand"/> which can be used to export the search results.
		/// </summary>
		public ICommand ExportCommand {
			get {
				if (_exportCommand == null) {
					_exportCommand = new RelayCommand(() => Export(), () => CanExport());
				}
				return _exportCommand;
			}
		}

		/// <summary>
		/// Occurs when a search result item's name link is clicked.
		/// </summary>
		/// <param name="level"></param>
		void OnNameLinkClicked(ContentManager.DataModel.ILevel level) {
            if (NameLinkClicked != null) {
                ViewModels.LevelEventArgs args = new ViewModels.LevelEventArgs(level);
                NameLinkClicked(this, args);
            }
        }

		/// <summary>
		/// Occurs when the search is closed.
		/// </summary>
		void OnClosing() {
            Closing?.Invoke(this, EventArgs.Empty);
        }

		/// <summary>
		/// Occurs when the file dialog for the export should be shown.
		/// </summary>
		void OnShowFileDialogRequested() {
			ShowFileDialogRequested?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when the search results should be exported to a file.
		/// </summary>
		void OnExportRequested() {
			ExportRequested?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Method which checks the access for the current user before adding the search result to the collection in the UI.
		/// </summary>
		/// <param name="searchResult">The <see cref="ContentManager.DataModel.ILevel"/> to check access and then add to the results.</param>
		protected void CheckAccessAndCreateSearchResult(ContentManager.DataModel.ILevel searchResult) {
			SearchResultViewModel searchResultViewModel;
			if (DataHelper.IsAdministrator || ContentManager.DataModel.Security.PermissionsManager.CanViewLevel(DataHelper.User, searchResult, DataHelper)) {
				searchResultViewModel = SearchResultViewModel.CreateInstance(searchResult, DataHelper);

				if (searchResultViewModel != null) {
					// Worker threads must not touch the bound collection, so the add is sent to
					// the UI thread.
					DispatcherHelper.CheckBeginInvokeOnUI(
						() => {
							_results.Add(searchResultViewModel);
						});
				}
			}
		}

		protected void ClearResults() {
			// Queued on the UI thread, so the clear may run after the search task has started;
			// later adds are queued after it.
			DispatcherHelper.CheckBeginInvokeOnUI(
				() => {
					_results.Clear();
				});

		}

		/// <summary>
		/// Method which navigates to and opens the selected target in the UI.
		/// </summary>
		/// <param name="target"></param>
		void Navigate(ContentManager.DataModel.ILevel target) {
			if (target != null) {
				OnNameLinkClicked(target);
			}
		}

		/// <summary>
		/// Method which closes the search dialog.
		/// </summary>
		void Close() {
			OnClosing();
		}

		/// <summary>
		/// Method which initiates exporting the search results to a csv file.
		/// </summary>
		void Export() {
			// Cleared first so a cancelled file dialog leaves it empty and skips the export; this
			// relies on the handler running synchronously.
			this.ExportFilePath = string.Empty;
			OnShowFileDialogRequested();
			if (!string.IsNullOrEmpty(this.ExportFilePath)) {
				OnExportRequested();
			}
		}

		/// <summary>
		/// Method which confirms whether or not the search results can be exported since there will be no header without at least one result.
		/// </summary>
		/// <returns></returns>
		bool CanExport() {
			// Export needs at least one result because the CSV header comes from the results.
			return this._results.Count > 0;
		}

    }
}
