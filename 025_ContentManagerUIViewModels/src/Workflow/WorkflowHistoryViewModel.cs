/*
 * Pages one item's workflow audit history into an observable list for a WPF view. GetNextCommand
 * appends the next PageSize events, and GetAllCommand replaces the list with the whole history.
 * Both commands run FetchHistoryInternal on a worker task, which queries the data helper and then
 * passes the results to LoadHistoryData on the UI thread. An interlocked flag allows only one
 * fetch to be pending at a time. LoadHistoryData alone updates _moreDataExists and _startIndex,
 * which decide whether the commands are enabled and where the next page starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using GalaSoft.MvvmLight.Threading;

using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowHistoryViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
    {
        /// <summary>
        /// Page size sent to FindWorkflowHistory; a page shorter than this is taken as the end of
        /// the history.
        /// </summary>
        private const int PageSize = 25;

        private readonly IDataProviderHelper _dataHelper;
        private readonly Guid _itemId;
        private readonly System.Collections.ObjectModel.ObservableCollection<WorkflowEventViewModel> _workflowEvents = new System.Collections.ObjectModel.ObservableCollection<WorkflowEventViewModel>();

        private string _statusText;
        /// <summary>
        /// Offset of the next page; it advances by PageSize only after a full page loads.
        /// </summary>
        private int _startIndex;
        private IRelayCommand _getNextCommand;
        private IRelayCommand _getAllCommand;
        /// <summary>
        /// Starts true so both commands are enabled before the first fetch, since CanGetMoreData
        /// returns it for both.
        /// </summary>
        private bool _moreDataExists = true;
        /// <summary>
        /// 1 while a fetch is running or its results are still waiting to be loaded.
        /// </summary>
        private int _fetchInProgress;

        public WorkflowHistoryViewModel(IDataProviderHelper dataHelper, Guid itemId)
        {
            if (dataHelper == null)
                throw new ArgumentNullException("dataHelper");

            _dataHelper = dataHelper;
            _itemId = itemId;
        }

        public System.Collections.ObjectModel.ObservableCollection<WorkflowEventViewModel> WorkflowEvents
        {
            get { return _workflowEvents; }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                base.SetProperty(ref _statusText, value);
            }
        }

        public IRelayCommand GetNextCommand
        {
            get
            {
                if (_getNextCommand == null)
                {
                    _getNextCommand = new RelayCommand(FetchHistory, CanGetMoreData);
                }
                
                return _getNextCommand;
            }
        }

        public IRelayCommand GetAllCommand
        {
            get
            {
                if (_getAllCommand == null)
                {
                    _getAllCommand = new RelayCommand(FetchAllHistory, CanGetMoreData);
                }

                return _getAllCommand;
            }
        }

        public void FetchHistory()
        {
            // Returns at once; the query runs on a worker task and the load runs later on the UI
            // thread.
            Task.Factory.StartNew(() => FetchHistoryInternal());
        }

        private void FetchAllHistory()
        {
            Task.Factory.StartNew(() => FetchHistoryInternal(fetchNextPage: false));
        }

        private void FetchHistoryInternal(bool fetchNextPage = true)
        {
            // Atomically claims the flag; if a fetch is already pending, this request is dropped
            // rather than queued.
            if (System.Threading.Interlocked.CompareExchange(ref _fetchInProgress, 1, 0) != 0)
                return;

            try
            {
                this.StatusText = "Fetching history.";

                var results = fetchNextPage
                    ? _dataHelper.FindWorkflowHistory(_itemId, _startIndex, PageSize)
                    : _dataHelper.FindAllWorkflowHistory(_itemId);

                // The flag is cleared only after LoadHistoryData has run, so a second page request
                // cannot read _startIndex before the previous page has advanced it.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        LoadHistoryData(results, fetchedNextPage: fetchNextPage);
                    }
                    finally
                    {
                        System.Threading.Interlocked.Exchange(ref _fetchInProgress, 0);
                    }
                });
                // Runs right after the load is handed to the dispatcher, so the status may clear
                // before the events appear.
                this.StatusText = String.Empty;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error fetching workflow history data.", ex);
                // Resets the flag so a failed query does not block later fetches.
                System.Threading.Interlocked.Exchange(ref _fetchInProgress, 0);
            }
        }

        private bool CanGetMoreData()
        {
            return _moreDataExists;
        }

        private void LoadHistoryData(IEnumerable<WorkflowAuditEvent> historyData, bool fetchedNextPage)
        {
            // A null result leaves the list, _startIndex and _moreDataExists unchanged.
            if (historyData != null)
            {
                if (!fetchedNextPage)
                {
                    _workflowEvents.Clear();
                }

                // A full fetch always ends paging. For pages: at offset 0, 25 events keep paging
                // on and move the offset to 25; a following page of 10 ends paging and leaves the
                // offset at 25. If exactly 25 events remain, a further request returning zero is
                // needed to disable the commands.
                _moreDataExists = (fetchedNextPage && historyData.Count() == PageSize);
                this.GetAllCommand.NotifyCanExecuteChanged();
                this.GetNextCommand.NotifyCanExecuteChanged();

                if (_moreDataExists)
                {
                    _startIndex += PageSize;
                }

                foreach (var ev in historyData)
                {
                    var workflowEvent = ev.Event;

                    var wfEvent = new WorkflowEventViewModel(workflowEvent.EventCode, workflowEvent.UserName, workflowEvent.UserDescription, workflowEvent.WhenUtc, workflowEvent.Comments);

                    _workflowEvents.Add(wfEvent);
                }
            }
        }
    }
}
