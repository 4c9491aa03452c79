/*
 * Loads the audit history of one workflow item into WorkflowEvents, either a page of 25 at a time
 * or all at once. Both commands start a background task that calls FetchHistoryInternal, which
 * queries the data helper and then hands the results to the UI thread for LoadHistoryData.
 * _fetchInProgress lets only one fetch run at a time, while _startIndex and _moreDataExists track
 * the paging position between calls.
 */
namespace ContentManager.UI.Workflow {
  using ContentManager.Services;
  using ContentManager.DataModel;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows.Input;

  public class WorkflowHistoryViewModel : GalaSoft.MvvmLight.ViewModelBase {
    private const string StatusTextPropertyName = "StatusText";
    private const int PageSize = 25;

    private string _statusText;
    private readonly ObservableCollection<WorkflowEventViewModel> _workflowEvents = 
      new ObservableCollection<WorkflowEventViewModel>();
    private int _startIndex;
    private readonly IDataProviderHelper _dataHelper;
    private readonly Guid _itemId;
    private ICommand _getNextCommand;
    private ICommand _getAllCommand;
    /// <summary>
    /// Starts true so the first page can be fetched. LoadHistoryData sets it false after a short
    /// page or a full fetch, which disables both commands.
    /// </summary>
    private bool _moreDataExists = true;
    /// <summary>
    /// 1 while a fetch is running or its results are still waiting to be loaded.
    /// </summary>
    private int _fetchInProgress;

    public WorkflowHistoryViewModel(IDataProviderHelper dataHelper, Guid itemId) {
      if (dataHelper == null) {
        throw new ArgumentNullException("dataHelper");
      }
      this._dataHelper = dataHelper;
      this._itemId = itemId;
    }

    public ObservableCollection<WorkflowEventViewModel> WorkflowEvents {
      get { return this._workflowEvents; }
    }

    public string StatusText {
      get { return this._statusText; }
      set {
        if (value != this._statusText) {
          this._statusText = value;
          this.RaisePropertyChanged(StatusTextPropertyName);
        }
      }
    }

    public ICommand GetNextCommand {
      get {
        if (this._getNextCommand == null) {
          this._getNextCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.FetchHistory, this.CanGetMoreData, false);
        }
        return this._getNextCommand;
      }
    }

    public ICommand GetAllCommand {
      get {
        if (this._getAllCommand == null) {
          this._getAllCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.FetchAllHistory, this.CanGetMoreData, false);
        }
        return this._getAllCommand;
      }
    }

    /// <summary>
    /// Returns at once; the results are added later on the UI thread.
    /// </summary>
    public void FetchHistory() {
      Task.Factory.StartNew(() => {
        this.FetchHistoryInternal();
      });
    }

    private void FetchAllHistory() {
      Task.Factory.StartNew(() => {
        this.FetchHistoryInternal(false);
      });
    }

    private void FetchHistoryInternal(bool fetchNextPage = true) {
      IList<WorkflowAuditEvent> results;
      // Atomically claims the flag; a second call while it is 1 returns without querying.
      if (System.Threading.Interlocked.CompareExchange(ref this._fetchInProgress, 1, 0) != 0) {
        return;
      }
      try {
        this.StatusText = "Fetching history.";
        // A page query reads PageSize rows starting at _startIndex, while a full query ignores the
        // paging position.
        results = fetchNextPage ?
          this._dataHelper.FindWorkflowHistory(this._itemId, this._startIndex, PageSize) :
          this._dataHelper.FindAllWorkflowHistory(this._itemId);
        // The flag is cleared only after loading, so a new fetch cannot read _startIndex before
        // LoadHistoryData has advanced it.
        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => {
          try {
            this.LoadHistoryData(results, fetchNextPage);
          }
          finally {
            System.Threading.Interlocked.Exchange(ref this._fetchInProgress, 0);
          }
        });
        this.StatusText = string.Empty;
      }
      catch (Exception ex) {
        Logging.Logger.Error("Unexpected error fetching workflow history data.", ex);
        // After a query error nothing is scheduled on the UI thread, so the flag must be cleared
        // here.
        System.Threading.Interlocked.Exchange(ref this._fetchInProgress, 0);
      }
    }

    private bool CanGetMoreData() {
      return this._moreDataExists;
    }

    private void LoadHistoryData(IEnumerable<WorkflowAuditEvent> historyData, bool fetchedNextPage) {
      // A null result changes nothing, though the caller still clears the fetch flag.
      if (historyData != null) {
        // A full fetch replaces the list, since its results include the events already paged in.
        if (!fetchedNextPage) {
          this._workflowEvents.Clear();
        }
        // From index 0, a page of 25 returned rows moves _startIndex to 25 and keeps paging on,
        // while 10 rows mean the end was reached. A full fetch always ends paging.
        this._moreDataExists = fetchedNextPage && historyData.Count() == PageSize;
        if (this._moreDataExists) {
          this._startIndex += PageSize;
        }
        foreach (var auditEvent in historyData) {
          var wfEvent = auditEvent.Event;
          var eventVm = new WorkflowEventViewModel(
            wfEvent.EventCode, wfEvent.UserName, wfEvent.UserDescription, wfEvent.WhenUtc, wfEvent.Comments);
          this._workflowEvents.Add(eventVm);
        }
      }
    }
  }
}
