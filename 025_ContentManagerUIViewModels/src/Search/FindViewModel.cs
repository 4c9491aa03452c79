/*
 * Shared base for search screens: a subclass implements Find, and this class supplies the result
 * list, lazily created commands and the events a view handles to navigate, close or export.
 * Results are added only after a permission check and are marshalled onto the UI thread, so a
 * search running on another thread can add results one by one. Exporting relies on a
 * ShowFileDialogRequested handler setting ExportFilePath synchronously before ExportRequested is
 * raised. The export command is enabled only while results exist.
 */
using System;
using System.Collections.ObjectModel;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;

namespace ContentManager.UI.ViewModels.Search
{
    public abstract class FindViewModel : MvvmViewModelBase
    {
        private string _statusText;
        private IRelayCommand _findCommand;
        private IRelayCommand _navigateCommand;
        private IRelayCommand _closeCommand;
        private IRelayCommand _exportCommand;

        /// <summary>
        /// Readonly, so bindings to Results keep pointing at the same collection; it is changed
        /// only through the dispatcher helpers below.
        /// </summary>
        private readonly ObservableCollection<SearchResultViewModel> _results = new ObservableCollection<SearchResultViewModel>();

        public FindViewModel(IDataLookupHelper dataHelper)
        {
            DataHelper = dataHelper;
        }

        public IDataLookupHelper DataHelper { get; private set; }

        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                SetProperty(ref _statusText, value);
            }
        }

        public ObservableCollection<SearchResultViewModel> Results
        {
            get
            {
                return _results;
            }
        }

        public IRelayCommand FindCommand
        {
            get
            {
                // Created on first access and then reused, so every binding shares one command
                // instance. Find is the subclass's search.
                if (_findCommand == null)
                {
                    _findCommand = new RelayCommand(Find);
                }
                return _findCommand;
            }
        }

        public IRelayCommand NavigateCommand
        {
            get
            {
                if (_navigateCommand == null)
                {
                    // RelayCommand<ILevel> expects the command parameter bound in the view to be
                    // an ILevel.
                    _navigateCommand = new RelayCommand<ILevel>(Navigate);
                }
                return _navigateCommand;
            }
        }

        public IRelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(Close);
                }
                return _closeCommand;
            }
        }

        public IRelayCommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    // CanExport is re-queried only when NotifyCanExecuteChanged is called, which
                    // happens after each change to the results.
                    _exportCommand = new RelayCommand(Export, CanExport);
                }
                return _exportCommand;
            }
        }

        /// <summary>
        /// Set by the file dialog handler during Export; an empty value means no file was chosen.
        /// </summary>
        public string ExportFilePath { get; set; }

        public event EventHandler<LevelEventArgs> NameLinkClicked;
        private void OnNameLinkClicked(ILevel level)
        {
            // Copying the handler to a local guards against the last subscriber detaching between
            // the null check and the call.
            EventHandler<LevelEventArgs> handler = NameLinkClicked;
            if (handler != null)
            {
                LevelEventArgs args = new LevelEventArgs(level);
                handler(this, args);
            }
        }

        public event EventHandler<EventArgs> Closing;
        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ShowFileDialogRequested;
        private void OnShowFileDialogRequested()
        {
            ShowFileDialogRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ExportRequested;
        private void OnExportRequested()
        {
            ExportRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void CheckAccessAndCreateSearchResult(ILevel searchResult)
        {
            // Don't leak the existence or naming of content/channels the user is not allowed to view.
            if (DataHelper.IsAdministrator || PermissionsManager.CanViewLevel(DataHelper.User, searchResult, DataHelper))
            {
                // Administrators skip the per-level permission check.
                SearchResultViewModel result = SearchResultViewModel.CreateInstance(searchResult, DataHelper);

                // result may be null, e.g. for scheduled content whose content is missing.
                if (result != null)
                {
                    // CheckBeginInvokeOnUI runs the add at once on the UI thread and queues it
                    // from any other thread, so the collection and the command state are touched
                    // only on the UI thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => CreateSearchResult(result));
                }
            }
        }

        private void CreateSearchResult(SearchResultViewModel searchResultViewModel)
        {
            _results.Add(searchResultViewModel);
            ExportCommand.NotifyCanExecuteChanged();
        }

        protected void ClearResults()
        {
            // Clearing goes through the same dispatcher queue as additions, so a clear queued
            // before a new search's results is carried out before they are added.
            DispatcherHelper.CheckBeginInvokeOnUI(() => ClearResultsInternal());
        }

        private void ClearResultsInternal()
        {
            _results.Clear();
            ExportCommand.NotifyCanExecuteChanged();
        }

        private void Navigate(ILevel target)
        {
            if (target != null)
            {
                OnNameLinkClicked(target);
            }
        }

        private void Close()
        {
            OnClosing();
        }

        private void Export()
        {
            // Reset first so a path left over from an earlier export is not reused when the dialog
            // is cancelled.
            ExportFilePath = string.Empty;
            OnShowFileDialogRequested();

            // If no handler set a path, nothing is exported.
            if (!string.IsNullOrEmpty(ExportFilePath))
            {
                OnExportRequested();
            }
        }

        private bool CanExport()
        {
            // For example, zero results disables the export command.
            return _results.Count > 0;
        }

        protected abstract void Find();
    }
}
