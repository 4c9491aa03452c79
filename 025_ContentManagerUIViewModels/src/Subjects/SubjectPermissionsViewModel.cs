/*
 * Builds a report of every access control entry that names one subject and lets the user export it
 * to CSV or navigate to a listed item. Find goes through all access control lists, groups the
 * subject's entries by level id, and resolves each level once. It drops entries on companies other
 * than the current one and adds one row per entry. The view takes part through events:
 * NameLinkClicked for navigation, Closing, and ShowFileDialogRequested, whose handler is expected
 * to set ExportFilePath before returning, then ExportCompleted. StatusTextKey holds resource keys
 * rather than display text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using static Logging;
using System.Collections.ObjectModel;

namespace ContentManager.UI.ViewModels.Subjects
{
    /// <summary>
    /// Use an instance of this class as the view model for a subject permissions report and user interface.
    /// </summary>
    public class SubjectPermissionsViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
    {
        private string _statusTextKey;

        private readonly IDataLookupHelper _dataHelper;
        private readonly Subject _subject;

        private IRelayCommand _navigateCommand;
        private IRelayCommand _closeCommand;
        private IRelayCommand _exportCommand;

        /// <summary>
        /// Exposed through Results; it is cleared and refilled by Find, never replaced, so bindings
        /// to it stay valid.
        /// </summary>
        private readonly ObservableCollection<ItemPermissionViewModel> _results = new ObservableCollection<ItemPermissionViewModel>();

        public SubjectPermissionsViewModel(IDataLookupHelper dataHelper, Subject subject)
        {
            _dataHelper = dataHelper ?? throw new ArgumentNullException("dataHelper");
            _subject = subject;
        }

        public string StatusTextKey
        {
            get { return _statusTextKey; }
            set { SetProperty(ref _statusTextKey, value); }
        }
 
        public ObservableCollection<ItemPermissionViewModel> Results
        {
            get { return _results; }
        }

        public IRelayCommand NavigateCommand
        {
            get { return _navigateCommand ?? (_navigateCommand = new RelayCommand<ILevel>(Navigate)); }
        }

        public IRelayCommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(Close)); }
        }
    
        public IRelayCommand ExportCommand
        {
            // CanExport reads the result count, so ExportCommand has to be told to re-query after
            // results change.
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(Export, CanExport)); }
        }

        public string ExportFilePath { get; set; }

        public event EventHandler<LevelEventArgs> NameLinkClicked;

        private void OnNameLinkClicked(ILevel level)
        {
            if (NameLinkClicked != null)
            {
                LevelEventArgs e = new LevelEventArgs(level);
                NameLinkClicked(this, e);
            }
        }

        public event EventHandler<EventArgs> ShowFileDialogRequested;

        private void OnShowFileDialogRequested()
        {
            ShowFileDialogRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ExportCompleted;

        private void OnExportCompleted()
        {
            ExportCompleted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Closing;

        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        public void Find()
        {
            // Rows from an earlier search are removed before searching again.
            _results.Clear();
            FindInternal();
        }

        private void FindInternal()
        {
            try
            {
                StatusTextKey = "subjectpermission-aclsearch";

                // Several lists for the same level merge into one entry here, so each level is
                // looked up only once below.
                Dictionary<Guid, List<AccessControlEntry>> levelAceDictionary = new Dictionary<Guid, List<AccessControlEntry>>();

                if (_dataHelper.AccessControlLists != null)
                {
                    foreach (var acl in _dataHelper.AccessControlLists)
                    {
                        var entries = acl.Entries;
                        // Lists with no entries, or with null entries, are skipped.
                        if (entries != null && entries.Count() > 0)
                        {
                            foreach (var ace in entries)
                            {
                                if (_subject.UniqueId == ace.SubjectId)
                                {
                                    List<AccessControlEntry> levelAces;

                                    if (!levelAceDictionary.TryGetValue(acl.LevelId, out levelAces))
                                    {
                                        levelAces = new List<AccessControlEntry>();
                                        levelAceDictionary[acl.LevelId] = levelAces;
                                    }

                                    levelAces.Add(ace);
                                }
                            }
                        }
                    }
                }

                StatusTextKey = "subjectpermission-entitysearch";

                foreach (var levelAcePair in levelAceDictionary)
                {
                    var level = _dataHelper.Find(levelAcePair.Key);

                    // Entries whose level no longer resolves are dropped.
                    if (level != null && IsNotDifferentCompany(level))
                    {
                        foreach (var ace in levelAcePair.Value)
                        {
                            ItemPermissionViewModel permission = new ItemPermissionViewModel(ace, level, _dataHelper);
                            _results.Add(permission);
                        }
                    }
                }

                // Raised after the results are filled so that an export button becomes enabled
                // once rows exist.
                ExportCommand.NotifyCanExecuteChanged();
                // Skipped when an exception is logged below, so the last progress key stays shown.
                StatusTextKey = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception in FindAsync.", ex);
            }

        }

        /// <summary>
        /// Levels that are not companies always pass. A company passes only when its id equals the
        /// current company's id, so entries on other companies are left out.
        /// </summary>
        private bool IsNotDifferentCompany(ILevel level)
        {
            bool isNotDifferentCompany = true;

            var company = level as Company;

            if (company != null)
            {
                isNotDifferentCompany = company.UniqueId == _dataHelper.Company.UniqueId;
            }

            return isNotDifferentCompany;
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
        /// The path is cleared before the dialog request, so a handler that cancels or sets nothing
        /// leaves it empty and nothing is written. The file gets a header row, then one line per
        /// result with the five columns in the same order, and null values written as empty
        /// strings.
        /// </summary>
        private void Export()
        {
            ExportFilePath = string.Empty;
            OnShowFileDialogRequested();

            if (!String.IsNullOrEmpty(ExportFilePath))
            {
                TextWriter csv = null;

                try
                {
                    csv = new StreamWriter(ExportFilePath);

                    ExportToCsv.WriteRow(
                        new string[]
                        {
                            "Item",
                            "Type",
                            "Location",
                            "Permission",
                            "Allow/Deny"
                        }
                        , csv);

                    foreach (ItemPermissionViewModel command in _results)
                    {
                        ExportToCsv.WriteValue(command.Item ?? String.Empty, csv);
                        ExportToCsv.WriteSeparator(csv);

                        ExportToCsv.WriteValue(command.Type ?? String.Empty, csv);
                        ExportToCsv.WriteSeparator(csv);

                        ExportToCsv.WriteValue(command.Location ?? String.Empty, csv);
                        ExportToCsv.WriteSeparator(csv);

                        ExportToCsv.WriteValue(command.Permission ?? String.Empty, csv);
                        ExportToCsv.WriteSeparator(csv);

                        // The last column has no separator after it; WriteLine ends the row.
                        ExportToCsv.WriteValue(command.AllowOrDenyLocalized ?? String.Empty, csv);

                        csv.WriteLine();
                    }

                    // Raised only when every row was written without an exception.
                    OnExportCompleted();
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error while saving exported search results.", ex);
                }
                finally
                {
                    // The writer is disposed even after a failure, which releases the file.
                    if (csv != null)
                    {
                        csv.Dispose();
                    }
                }
            }
        }

        private bool CanExport()
        {
            return _results.Count > 0;
        }
    }

}
