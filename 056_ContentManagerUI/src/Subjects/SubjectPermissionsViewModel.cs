/*
 * Finds every access control entry that names one subject and shows each one as a row with its
 * item, type, location, permission and allow or deny text; these rows can be exported to CSV. Find
 * clears the rows and runs the search on a worker thread. The search scans all access control
 * lists for entries with the subject's identifier, groups them by level, looks up each level,
 * skips other companies, and posts each row to the UI thread. Export asks the view for a path
 * through ShowFileDialogRequested and writes the rows, while Closing and NameLinkClicked pass
 * close and navigation requests out to the view.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Search;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using static Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ContentManager.UI.ViewModels.Search;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// One permission row. Its item, type and location come from a search result for the level, and
    /// its access and operation come from a single entry.
    /// </summary>
    public class ItemPermissionViewModel : ViewModelBase
    {
        /// <summary>
        /// These are resource keys, not display text; AllowOrDenyLocalized looks them up in the
        /// application's resources.
        /// </summary>
        private const string AllowPermission = @"subjectpermission-Allow";
        private const string DenyPermission = @"subjectpermission-Deny";

        public ItemPermissionViewModel(AccessControlEntry ace, ILevel level, IDataLookupHelper dataHelper)
           : base()
        {
            _searchResult = SearchResultViewModel.CreateInstance(level, dataHelper);
            // Every access value other than Deny is shown as allow.
            AllowOrDeny = ace.Access == OperationAccess.Deny ? DenyPermission : AllowPermission;
            Permission = OperationDescriptor.Text(ace.Operation);
        }

        private SearchResultViewModel _searchResult;

        public string Permission { get; private set; }

        public string AllowOrDeny { get; private set; }
        public string AllowOrDenyLocalized
        {
            get
            {
                // TryFindResource returns null when the key is missing, so this text can be null;
                // Export writes an empty cell in that case.
                return string.IsNullOrWhiteSpace(AllowOrDeny)
                   ? string.Empty
                   : (string)System.Windows.Application.Current.TryFindResource(AllowOrDeny);
            }
        }

        public string Item
        {
            get
            {
                return _searchResult.Item;
            }
        }

        public string Type
        {
            get
            {
                return _searchResult.Type;
            }
        }

        public string Location
        {
            get
            {
                return _searchResult.Location;
            }
        }
        public ILevel Level
        {
            get
            {
                return _searchResult.Level;
            }
        }
    }

    public class SubjectPermissionsViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// A null data helper throws at once. The subject is not checked here and is first used
        /// during the search.
        /// </summary>
        public SubjectPermissionsViewModel(IDataLookupHelper dataHelper, Subject subject)
           : base()
        {
            if (dataHelper == null)
            {
                throw new ArgumentNullException(@"dataHelper");
            }

            _dataHelper = dataHelper;
            _subject = subject;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Must match the StatusTextKey property's name, because this is the name raised to
        /// bindings.
        /// </summary>
        private const string StatusTextPropertyName = "StatusTextKey";

        private string _statusTextKey;
        private ICommand _navigateCommand;
        private ICommand _closeCommand;
        private ICommand _exportCommand;

        private readonly IDataLookupHelper _dataHelper;
        private readonly Subject _subject;
        private readonly ObservableCollection<ItemPermissionViewModel> _results = new ObservableCollection<ItemPermissionViewModel>();

        #endregion

        #region Properties

        /// <summary>
        /// Holds a resource key for the current search stage. It is set from the worker thread and
        /// becomes empty after a search that succeeds.
        /// </summary>
        public string StatusTextKey
        {
            get
            {
                return _statusTextKey;
            }

            set
            {
                if (value != _statusTextKey)
                {
                    _statusTextKey = value;
                    RaisePropertyChanged(StatusTextPropertyName);
                }
            }
        }

        public ObservableCollection<ItemPermissionViewModel> Results
        {
            get
            {
                return _results;
            }
        }

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand NavigateCommand
        {
            get
            {
                if (_navigateCommand == null)
                {
                    // The command parameter is the level to navigate to; a null parameter does
                    // nothing.
                    _navigateCommand = new RelayCommand<ILevel>(Navigate);
                }

                return _navigateCommand;
            }
        }

        public ICommand CloseCommand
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

        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    _exportCommand = new RelayCommand(Export, CanExport);
                }
                return _exportCommand;
            }
        }
        /// <summary>
        /// Set by the view while ShowFileDialogRequested is being handled. Export clears it before
        /// asking, so an earlier path is never reused.
        /// </summary>
        public string ExportFilePath { get; set; }

        #endregion

        #region Events

        public event EventHandler<LevelEventArgs> NameLinkClicked;

        private void OnNameLinkClicked(ILevel level)
        {
            if (NameLinkClicked != null)
            {
                var args = new LevelEventArgs(level);
                NameLinkClicked(this, args);
            }
        }

        public event EventHandler<EventArgs> ShowFileDialogRequested;

        private void OnShowFileDialogRequested()
        {
            if (ShowFileDialogRequested != null)
            {
                ShowFileDialogRequested(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ExportCompleted;

        private void OnExportCompleted()
        {
            if (ExportCompleted != null)
            {
                ExportCompleted(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> Closing;

        private void OnClosing()
        {
            if (Closing != null)
            {
                Closing(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the rows on the calling thread and returns at once; the search itself runs on the
        /// thread pool.
        /// </summary>
        public void Find()
        {
            _results.Clear();
            Task.Run(() => { FindAsync(); });
        }
        private void FindAsync()
        {
            try
            {
                StatusTextKey = @"subjectpermission-aclsearch";

                // Maps each level identifier to the subject's entries on that level. Several
                // entries on the same level share one list, kept in the order they were found.
                var foundAclEntries = new Dictionary<Guid, List<AccessControlEntry>>();
                // find the primitive data
                if (_dataHelper.AccessControlLists != null)
                {

                    foreach (var acl in _dataHelper.AccessControlLists)
                    {
                        var aces = acl.Entries;
                        if (aces != null && aces.Count() > 0)
                        {

                            foreach (var ace in aces)
                            {
                                if (_subject.UniqueId == ace.SubjectId)
                                {
                                    List<AccessControlEntry> list;
                                    if (!foundAclEntries.TryGetValue(acl.LevelId, out list))
                                    {
                                        list = new List<AccessControlEntry>();
                                        foundAclEntries[acl.LevelId] = list;
                                    }

                                    list.Add(ace);
                                }
                            }


                        }
                    }
                }

                StatusTextKey = @"subjectpermission-entitysearch";
                foreach (var kvp in foundAclEntries)
                {
                    // Levels that the helper can no longer find are skipped together with their
                    // entries.
                    var level = _dataHelper.Find(kvp.Key);
                    if (level != null)
                    {
                        if (IsNotDifferentCompany(level))
                        {
                            foreach (var ace in kvp.Value)
                            {
                                ItemPermissionViewModel itemViewModel = new ItemPermissionViewModel(ace, level, _dataHelper);

                                // Rows are built on the worker thread but added through the
                                // dispatcher, so the observable collection only changes on the UI
                                // thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => { _results.Add(itemViewModel); });
                            }
                        }
                    }
                }

                StatusTextKey = string.Empty;

            }
            catch (System.Exception ex)
            {
                // On failure the exception is only logged. Rows already posted remain, and
                // StatusTextKey keeps the last stage key it was given.
                Logger.Error(@"Unexpected exception in FindAsync.", ex);
            }
        }

        /// <summary>
        /// Only Company levels are compared with the helper's current company, so a row for another
        /// company is dropped. Any other kind of level is always kept.
        /// </summary>
        private bool IsNotDifferentCompany(ILevel level)
        {
            bool fromCurrentCompany = true;

            var company = level as Company;
            if (company != null)
            {
                fromCurrentCompany = company.UniqueId == _dataHelper.Company.UniqueId;
            }

            return fromCurrentCompany;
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

        /// <summary>
        /// The file dialog handler runs synchronously inside OnShowFileDialogRequested, so
        /// ExportFilePath can be read right afterwards. An empty path, such as after a cancelled
        /// dialog, writes nothing.
        /// </summary>
        private void Export()
        {
            ExportFilePath = string.Empty;
            OnShowFileDialogRequested();
            if (!string.IsNullOrEmpty(ExportFilePath))
            {
                TextWriter writer = null;

                try
                {
                    writer = new StreamWriter(ExportFilePath);
                    // The header labels are fixed English text, while the values in the last
                    // column are localized.
                    ExportToCsvUtils.WriteRow(new[]{
                        "Item",
                        "Type",
                        "Location",
                        "Permission",
                        "Allow/Deny"
                    }, writer);
                    // Each row writes five values with four separators between them, turning
                    // missing values into empty cells, and then ends the line.
                    foreach (var item in _results)
                    {
                        ExportToCsvUtils.WriteValue(item.Item ?? string.Empty, writer);
                        ExportToCsvUtils.WriteSeparator(writer);

                        ExportToCsvUtils.WriteValue(item.Type ?? string.Empty, writer);
                        ExportToCsvUtils.WriteSeparator(writer);

                        ExportToCsvUtils.WriteValue(item.Location ?? string.Empty, writer);
                        ExportToCsvUtils.WriteSeparator(writer);

                        ExportToCsvUtils.WriteValue(item.Permission ?? string.Empty, writer);
                        ExportToCsvUtils.WriteSeparator(writer);

                        ExportToCsvUtils.WriteValue(item.AllowOrDenyLocalized ?? string.Empty, writer);
                        writer.WriteLine();
                    }

                    // ExportCompleted is raised only after every row has been written. An
                    // exception is logged instead, and no event follows.
                    OnExportCompleted();
                }
                catch (Exception ex)
                {
                    Logger.Error(@"Unexpected error while saving exported search results.", ex);
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Export is enabled only once the search has produced at least one row.
        /// </summary>
        private bool CanExport()
        {
            return _results.Count > 0;
        }

        #endregion
    }
}
