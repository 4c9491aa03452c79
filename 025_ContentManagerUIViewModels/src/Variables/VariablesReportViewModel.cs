/*
 * Loads the resource and variable definitions for one channel for display in a report.
 * FetchResourcesAndVariables starts the lookup on a background task and returns at once. Each
 * definition found is wrapped in a VariablesReportItem and added to ReportItems on the UI thread,
 * and StatusText shows progress while the work runs. An optional callback is invoked when the work
 * ends, whether it succeeded or failed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Conditions;
using GalaSoft.MvvmLight.Threading;
using static Logging;
using Signage;
using System.Collections.ObjectModel;

namespace ContentManager.UI.ViewModels.Variables
{
    /// <summary>
    /// Provides methods and properites for supporting the Resources and Variables Report.
    /// </summary>
    public class VariablesReportViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
    {
        private readonly Channel _channel;
        private readonly IDataLookupHelper _dataHelper;

        private string _statusText;

        /// <summary>
        /// Items are only ever appended, so each fetch adds to whatever the collection already
        /// holds.
        /// </summary>
        public ObservableCollection<VariablesReportItem> ReportItems { get; } =
            new ObservableCollection<VariablesReportItem>();

        /// <summary>
        /// Constructor for VariablesReportViewModel.
        /// </summary>
        public VariablesReportViewModel(IDataLookupHelper dataHelper, Channel channel)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
            _dataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
        }

        public void FetchResourcesAndVariables(Action callback = null)
        {
            // The lookup runs off the UI thread, so the caller is not blocked while definitions
            // are fetched.
            Task.Factory.StartNew(() =>
            {
                FetchVariables(_dataHelper, _channel, callback);
            });
        }

        public string StatusText 
        { 
            get { return _statusText; } 
            set { SetProperty(ref _statusText, value); } 
        }

        private void FetchVariables(IDataLookupHelper dataHelper, Channel channel, Action callback)
        {            
            try
            {
                StatusText = "Fetching variables and resources.";
                var variableDefinitions = ZALVATRO.ContentManagerShared.Conditions.ResourcesAndVariablesHelper.FetchResourcesAndVariablesForChannel(dataHelper, channel, Signage.Settings.DownloadService);
                foreach (var definition in variableDefinitions)
                {
                    // ObservableCollection changes bound to the UI must happen on the dispatcher
                    // thread; from a background thread CheckBeginInvokeOnUI queues the add and
                    // returns before it has run.
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        ReportItems.Add(new VariablesReportItem(definition));
                    });
                }

                StatusText = String.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error fetching variables for variables report.", ex);
            }
            finally
            {
                // Runs on the background thread even after an error, and can run before the queued
                // UI adds have finished.
                callback?.Invoke();
            }
        }
    }
}
