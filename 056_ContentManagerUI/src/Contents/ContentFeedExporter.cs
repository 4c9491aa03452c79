/*
 * Exports the live data of several feed contexts into one CSV file and reports its stages and
 * progress through events. Start subscribes to each feed that has neither items nor an error yet
 * and asks it to retrieve its data. Each answer counts one step, and the answer that empties the
 * pending set runs ExportData inside that same callback. ExportData merges every feed's items into
 * one list of rows that begins with player, template, region and content columns, lets
 * RetrievalComplete handlers decide whether to go on, and then SaveFile writes the rows. One lock
 * guards the pending set, the step counter and the stopped flag, which the callbacks and Stop both
 * touch.
 */
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentManager.UI.Contents
{
    /// <summary>
    /// Carries a percentage that OnReportProgress computes as completed steps over total steps,
    /// truncated to an integer.
    /// </summary>
    internal class ExportProgressEventArgs : EventArgs
    {
        public ExportProgressEventArgs(int percent)
        {
            Progress = percent;
        }

        public int Progress { get; private set; }
    }

    /// <summary>
    /// Raised after all feeds are merged. HasError is true when at least one feed ended with an
    /// exception. A handler can set ContinueOperation, which starts as true, to false; the exporter
    /// then raises Cancel instead of saving.
    /// </summary>
    internal class RetrievalCompleteEventArgs : EventArgs
    {
        public RetrievalCompleteEventArgs(bool hasError)
        {
            HasError = hasError;
            ContinueOperation = true;
        }

        public bool HasError { get; private set; }
        public bool ContinueOperation { get; set; }
    }

    /// <summary>
    /// Wraps the exception caught while writing the CSV file; it is logged before handlers receive
    /// it.
    /// </summary>
    internal class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception ex)
        {
            Exception = ex;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Each instance serves one export. The renamed standard column names and the step counter are
    /// kept on the instance, and Start does not reset either of them.
    /// </summary>
    internal class ContentFeedExporter
    {
        #region Constructors

        /// <summary>
        /// The collection is copied into an array, so later changes to the caller's collection do
        /// not affect the export; the feed objects themselves are shared.
        /// </summary>
        public ContentFeedExporter(ICollection<FeedContext> feedContexts, string filePath)
        {
            _feedContexts = feedContexts.ToArray();
            _filePath = filePath;
        }

        #endregion

        #region Fields

        private FeedContext[] _feedContexts;
        /// <summary>
        /// Total number of progress steps: two per feed (one merge step in ExportData and one
        /// feed's share of the file-writing progress), plus one per feed that is still awaiting
        /// data.
        /// </summary>
        private int _stepCount;
        /// <summary>
        /// A double because SaveFile adds a fractional share of a step for each row it writes.
        /// </summary>
        private double _currentStep;
        private string _filePath;
        /// <summary>
        /// Names of the four standard columns. ExportData prefixes them with underscores until none
        /// of them clashes with a feed field, and the renamed values stay on the instance.
        /// </summary>
        private string PlayerFieldName = "Player";
        private string ContentFieldName = "Content";
        private string TemplateFieldName = "Template";
        private string RegionFieldName = "Region";

        /// <summary>
        /// Feeds whose answer is still awaited; the callback that removes the last one starts the
        /// export.
        /// </summary>
        private HashSet<FeedContext> _incompleteFeedContexts = new HashSet<FeedContext>();
        private readonly object _lock = new object();
        /// <summary>
        /// Set by Stop. Once it is set, no further export is started and no file is saved.
        /// </summary>
        private bool _stopped;

        #endregion

        #region Events

        public event EventHandler GatheringData;
        public event EventHandler SavingFile;
        public event EventHandler Complete;
        public event EventHandler Cancel;
        public event EventHandler<ExportProgressEventArgs> ReportProgress;
        public event EventHandler<RetrievalCompleteEventArgs> RetrievalComplete;
        public event EventHandler<ErrorEventArgs> Error;

        #endregion

        #region Methods

        /// <summary>
        /// Starts the export. Feeds that already hold items or an exception are not retrieved
        /// again, but they are still exported. If every feed is already finished, the export runs
        /// at once on the caller's thread.
        /// </summary>
        public void Start()
        {
            // Create list of Feed Contexts that are not complete
            // (in case all of them are complete and no need to do any data retreval)
            var feedContextsToProcess = _feedContexts
               .Where(feedContext => !feedContext.RetrievalCompleted())
               .ToArray();

            lock (_lock)
            {
                _incompleteFeedContexts = new HashSet<FeedContext>(feedContextsToProcess);
                // Example: three feeds, two of which still need data, give 3 * 2 + 2 = 8 steps.
                _stepCount = (_feedContexts.Length * 2) + feedContextsToProcess.Count();                
            }

            // With nothing to retrieve, GatheringData is never raised and the whole export runs
            // synchronously.
            if (feedContextsToProcess.Count() == 0)
            {
                ExportData();
                return;
            }

            OnGatheringData();

            foreach (FeedContext feedContext in feedContextsToProcess)
            {
                // The handler is subscribed before the request, so an answer raised during
                // RetrieveAsync itself is still counted.
                feedContext.DataChanged += FeedContext_DataChanged;

                feedContext.Assets.RetrieveAsync(null, null);
            }
        }

        /// <summary>
        /// Handles a feed's single answer, whether data or an error. The feed has already stored
        /// its items and exception before it raises this event.
        /// </summary>
        private void FeedContext_DataChanged(object sender, DataChangedArgs e)
        {
            var feedContext = (FeedContext)sender;
            // Unsubscribing here makes each feed count only once, so later updates from the same
            // feed add no steps and start no second export.
            feedContext.DataChanged -= FeedContext_DataChanged;
            // On an error answer the event carries no items, so Items becomes null here.
            feedContext.Items = e.Items;

            bool isNull = false;
            lock (_lock)
            {
                _currentStep += 1;
                // Remove returns false for a feed that was already removed. Only the callback that
                // empties the set, and only while the export is not stopped, makes isNull true and
                // so runs ExportData.
                isNull = _incompleteFeedContexts.Remove(feedContext)
                    && _incompleteFeedContexts.Count == 0 && !_stopped;
            }

            OnReportProgress();

            if (isNull)
            {
                // ExportData runs on the thread that delivered the last answer, so every later
                // event of this export is raised on that thread.
                ExportData();
            }
        }

        /// <summary>
        /// Stops the export, as when its dialog is cancelled: a feed that answers afterwards starts
        /// no export, and nothing is written once stopped.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
            }
        }

        /// <summary>
        /// Example: with 8 total steps and 5 done, 5 * 100 / 8 = 62.5 is truncated to 62. A zero
        /// total reports 100.
        /// </summary>
        private void OnReportProgress()
        {
            var handler = ReportProgress;
            if (handler != null)
            {
                int progressPercent = 0;
                lock (_lock)
                {
                    progressPercent = _stepCount == 0
                       ? 100
                       : (int)((_currentStep * 100) / _stepCount);
                }

                handler(this, new ExportProgressEventArgs(progressPercent));
            }
        }

        /// <summary>
        /// Merges all feeds into one list of rows, reports a step per feed, and then either saves
        /// the rows or raises Cancel.
        /// </summary>
        private void ExportData()
        {
            // Each pass scans the items until one has a field with the same name as a current
            // standard column. That column gets one more leading underscore, and the scan restarts
            // from the first feed, so the loop ends only after a full pass finds no clash.
            // Example: if an item has both Player and _Player fields, the column becomes _Player
            // and then __Player.
            var fieldNameChange = false;
            while (!fieldNameChange)
            {
                fieldNameChange = true;
                for (int k = 0; fieldNameChange && k < _feedContexts.Length; k++)
                {
                    var feedContext = _feedContexts[k];
                    // Feeds without items, such as those that ended in an error, take no part in
                    // the clash check.
                    if (feedContext.Items == null)
                    {
                        continue;
                    }

                    for (int i = 0; fieldNameChange && i < feedContext.Items.Count(); i++)
                    {
                        var item = feedContext.Items.ElementAt(i);

                        if (item.HasFieldName(PlayerFieldName))
                        {
                            PlayerFieldName = "_" + PlayerFieldName;
                            fieldNameChange = false;
                            break;
                        }
                        else if (item.HasFieldName(TemplateFieldName))
                        {
                            TemplateFieldName = "_" + TemplateFieldName;
                            fieldNameChange = false;
                            break;
                        }
                        else if (item.HasFieldName(RegionFieldName))
                        {
                            RegionFieldName = "_" + RegionFieldName;
                            fieldNameChange = false;
                            break;
                        }
                        else if (item.HasFieldName(ContentFieldName))
                        {
                            ContentFieldName = "_" + ContentFieldName;
                            fieldNameChange = false;
                            break;
                        }
                    }
                }
            }

            var hasError = false;
            var combinedItems = new List<Event>();

            foreach (var feedContext in _feedContexts)
            {
                // A failed feed contributes no rows, but it marks the export as having an error
                // and still counts its step.
                if (feedContext.Exception != null)
                {
                    hasError = true;
                }
                else
                {
                    // The standard column values follow the feed's scheduling chain: the content's
                    // parent region, that region's parent template, and the channel of the feed's
                    // player context.
                    var scheduledContent = feedContext.ScheduledContent;
                    var schRegion = scheduledContent.FindParentRegion();
                    var schTemplate = schRegion.FindParentTemplate();
                    var channel = feedContext.PlayerContext.Channel;

                    foreach (Event feedItem in feedContext.Items)
                    {
                        // Only the first row so far is checked for missing fields. Every new field
                        // is back-filled onto all earlier rows, so the first row collects every
                        // field name seen so far, and its names later become the CSV header.
                        var combinedItem = combinedItems.FirstOrDefault();
                        Event newEvent = new Event();
                        // The standard columns are added first, so they lead each row and the
                        // header.
                        PopulateStandardFields(newEvent, channel, schTemplate, schRegion,scheduledContent);

                        foreach (string fieldName in feedItem.FieldNames)
                        {
                            newEvent.AddValue(fieldName, feedItem.Value(fieldName));

                            // If any fields from this feed are not existing on all the
                            // previous items, then need to add empty fields on the
                            // previous items.
                            if (combinedItem != null && !combinedItem.HasFieldName(fieldName))
                            {
                                foreach (var item in combinedItems)
                                {
                                    item.AddValue(fieldName, string.Empty);
                                }
                            }
                        }

                        combinedItems.Add(newEvent);
                    }
                }

                // One step per feed, whether it succeeded or failed.
                lock (_lock)
                {
                    _currentStep += 1;
                }
                OnReportProgress();
            }

            var eventArgs = new RetrievalCompleteEventArgs(hasError);
            // Handlers see HasError here and may set ContinueOperation to false.
            OnRetrievalComplete(eventArgs);
            lock (_lock)
            {
                // A stop that arrives during gathering or inside a RetrievalComplete handler ends
                // the export here, without saving and without raising Cancel or Complete.
                if (_stopped)
                {
                    return;
                }
            }
            if (eventArgs.ContinueOperation)
            {
                // SaveFile handles its own exceptions, so Complete follows it even after Error has
                // been raised.
                SaveFile(_filePath, combinedItems);
                OnComplete();
            }
            else
            {
                OnCancel();
            }
        }

        /// <summary>
        /// Writes the four standard values into a new row under the column names chosen in
        /// ExportData, which may carry underscore prefixes.
        /// </summary>
        private void PopulateStandardFields(Event item, Channel channel, ScheduledFormatTemplate schTemplate, ScheduledFormatTemplateRegion schRegion,ScheduledContent schContent)
        {
            item.AddValue(PlayerFieldName, channel.Name);
            item.AddValue(TemplateFieldName, schTemplate.Template.Name);
            item.AddValue(RegionFieldName, schRegion.Region.Name);
            item.AddValue(ContentFieldName, schContent.Content.Name);
        }

        /// <summary>
        /// Writes a header row from the first row's field names, then one line per row with its
        /// values in the header's order.
        /// </summary>
        private void SaveFile(string filePath, IList<Event> combinedItems)
        {
            OnSavingFile();
            TextWriter writer = null;

            try
            {
                // StreamWriter creates or overwrites the file. With no rows the file stays empty
                // and has no header.
                writer = new StreamWriter(_filePath);

                var fieldExample = combinedItems.FirstOrDefault();
                if (fieldExample != null)
                {
                    var fieldNames = fieldExample.FieldNames.ToArray();

                    // Write Header row
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        ExportToCsvUtils.WriteValue(fieldNames[i], writer);
                        // No separator follows the last column.
                        if (i < fieldExample.FieldNames.Count - 1)
                        {
                            ExportToCsvUtils.WriteSeparator(writer);
                        }
                    }
                    writer.WriteLine();

                    // Write content rows
                    var stepPercent = (double)_feedContexts.Length / combinedItems.Count;
                    // Each row adds the feed count divided by the row count to the step counter,
                    // so all rows together add one step per feed. For example, 3 feeds and 6 rows
                    // add 0.5 per row.
                    foreach (var item in combinedItems)
                    {
                        for (int i = 0; i < fieldNames.Length; i++)
                        {
                            var key = fieldNames[i];
                            var value = string.Empty;
                            // A row that lacks one of the header's columns gets an empty cell.
                            // This happens when its feed has fewer fields than an earlier feed,
                            // because later rows are not back-filled.
                            if (!item.TryGetValue(key, out value))
                            {
                                value = string.Empty;
                            }

                            ExportToCsvUtils.WriteValue(value, writer);
                            if (i < fieldExample.FieldNames.Count - 1)
                            {
                                ExportToCsvUtils.WriteSeparator(writer);
                            }
                        }
                        writer.WriteLine();
                        _currentStep += stepPercent;
                        OnReportProgress();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and passed to Error handlers; it does not reach
                // ExportData.
                Logger.Error("Unexpected error while saving exported content feed.", ex);

                OnError(ex);
            }
            finally
            {
                // The writer is disposed on both the success and the failure path, which flushes
                // and closes the file.
                if (writer != null)
                {
                    writer.Dispose();
                }
            }
        }

        /// <summary>
        /// Each On method copies its event into a local before the null check, so a handler removed
        /// between the check and the call cannot cause a null invocation.
        /// </summary>
        private void OnGatheringData()
        {
            var handler = GatheringData;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnError(Exception ex)
        {
            var handler = Error;
            if (handler != null)
            {
                handler(this, new ErrorEventArgs(ex));
            }
        }

        private void OnComplete()
        {
            var handler = Complete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnCancel()
        {
            var handler = Cancel;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnRetrievalComplete(RetrievalCompleteEventArgs retrievalCompleteEventArgs)
        {
            var handler = RetrievalComplete;
            if (handler != null)
            {
                handler(this, retrievalCompleteEventArgs);
            }
        }
        private void OnSavingFile()
        {
            var handler = SavingFile;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        #endregion
    }
}
