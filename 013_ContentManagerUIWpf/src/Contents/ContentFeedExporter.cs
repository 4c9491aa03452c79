/*
 * Exports the items of several feeds into one CSV file, with each row prefixed by the player,
 * template, region and content it belongs to. Start asks every feed whose retrieval is unfinished
 * to retrieve asynchronously and waits for their DataChanged events. Once the last event arrives,
 * or at once if none were pending, ExportData renames clashing standard columns, merges all rows
 * and raises RetrievalComplete, then writes the file unless stopped or declined by a handler.
 * Progress runs over two steps per feed plus one per pending feed, and _lock guards the counters,
 * the pending set and the stopped flag, which DataChanged handlers and the caller both touch.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Reporting;
using static Logging;
using Signage;
using Signage.Assets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Contents
{
    internal class ContentFeedExporter
    {
        private FeedContext[] _feedContexts;
        /// <summary>
        /// Total progress steps: one per feed while merging in ExportData, one per feed spread over
        /// the rows in SaveFile, and one per pending feed; for example, 3 feeds with 1 pending
        /// gives 3*2+1 = 7.
        /// </summary>
        private int _stepCount;
        /// <summary>
        /// A double so that SaveFile can add fractional steps per row.
        /// </summary>
        private double _currentStep;
        private string _filePath;
        /// <summary>
        /// Column names for the standard fields, which ExportData prefixes with underscores until
        /// no feed item uses them.
        /// </summary>
        private string PlayerFieldName = "Player";
        private string ContentFieldName = "Content";
        private string TemplateFieldName = "Template";
        private string RegionFieldName = "Region";
        /// <summary>
        /// Feeds still awaited; a feed counts only when it is removed from this set, so a repeated
        /// DataChanged does not advance progress twice.
        /// </summary>
        private HashSet<FeedContext> _incompleteFeedContexts = new HashSet<FeedContext>();
        private readonly object _lock = new object();
        private bool _stopped;

        public event EventHandler GatheringData;
        public event EventHandler SavingFile;
        public event EventHandler Complete;
        public event EventHandler Cancel;

        public event EventHandler<ExportProgressEventArgs> ReportProgress;
        public event EventHandler<RetrievalCompleteEventArgs> RetrievalComplete;

        public event EventHandler<ErrorEventArgs> Error;

        public ContentFeedExporter(ICollection<FeedContext> feedContexts, string filePath)
        {
            // ToArray copies the collection, so later changes to it do not affect the export.
            _feedContexts = feedContexts.ToArray();
            _filePath = filePath;
        }

        public void Start()
        {
            //Find all incomplete feedContexts
            IEnumerable<FeedContext> incompleteFeedContexts = _feedContexts.Where(feedContext => !feedContext.RetrievalCompleted());

            lock (_lock)
            {
                _incompleteFeedContexts = new HashSet<FeedContext>(incompleteFeedContexts);
                // Example: 4 feeds with 2 pending gives 4*2+2 = 10 steps.
                _stepCount = _feedContexts.Length * 2 + incompleteFeedContexts.Count();
            }

            //If all are done, no need to wait
            if (incompleteFeedContexts.Count() == 0)
            {
                // Runs at once on the caller's thread, and GatheringData is not raised.
                ExportData();
                return;
            }
            else
            {
                OnGatheringData();
                foreach (FeedContext feedContext in incompleteFeedContexts)
                {
                    // The handler is attached before retrieval starts, so a quick response is not
                    // missed.
                    feedContext.DataChanged += new EventHandler<DataChangedArgs>(FeedContext_DataChanged);
                    LiveDataAssets liveDataAssets = feedContext.Assets;
                    liveDataAssets.RetrieveAsync(null, null);
                }
            }
        }

        /// <summary>
        /// Stops the export, as when its dialog is cancelled: a feed that answers afterwards starts
        /// no export, and nothing is written once stopped.
        /// </summary>
        public void Stop()
        {
            // Only the flag is set: retrievals keep running, and an export already under way
            // continues through RetrievalComplete before it returns without saving.
            lock (_lock)
            {
                _stopped = true;
            }
        }

        private void FeedContext_DataChanged(object sender, DataChangedArgs e)
        {
            FeedContext feedContext = (FeedContext)sender;
            // Items is stored outside the lock; each event writes only the Items of its own
            // sender.
            feedContext.Items = e.Items;
            bool done = false;
            lock (_lock)
            {
                // Remove gives false for a feed already handled or never pending, so such an event
                // neither counts nor starts a second export.
                if (_incompleteFeedContexts.Remove(feedContext))
                {
                    _currentStep++;
                    // Only the event that empties the set starts the export, and not once Stop has
                    // been called.
                    done = (_incompleteFeedContexts.Count == 0 && !_stopped);
                }
            }

            // Progress is raised for every event, repeats included.
            OnReportProgress();

            if (done)
            {
                // ExportData then runs on whichever thread raised the last DataChanged.
                ExportData();
            }
        }

        private void OnReportProgress()
        {
            if (ReportProgress != null)
            {
                int percentage = 0;
                lock (_lock)
                {
                    // Example: 5 of 10 steps gives (5*100)/10 = 50, truncated toward zero; a zero
                    // step count reports 100.
                    percentage = (_stepCount == 0 ? 100 : (int)((_currentStep * 100) / _stepCount));
                }

                this.ReportProgress(this, new ExportProgressEventArgs(percentage));
            }
        }

        private void ExportData()
        {
            // Despite its name, renamingNeedsCheck becomes true only after a full pass finds no
            // item using any standard name. Each clash adds an underscore and restarts the scan,
            // since the new name may clash too; for example, Player becomes _Player, and if some
            // item also has _Player it becomes __Player.
            bool renamingNeedsCheck = false;
            while (!renamingNeedsCheck)
            {
                renamingNeedsCheck = true;

                for (int i = 0; renamingNeedsCheck && i < _feedContexts.Length; i++)
                {
                    FeedContext feedContext = _feedContexts[i];
                    if (feedContext.Items != null)
                    {
                        for (int j = 0; renamingNeedsCheck && j < feedContext.Items.Count(); j++)
                        {
                            Event item = feedContext.Items.ElementAt(j);

                            if (item.HasFieldName(PlayerFieldName))
                            {
                                PlayerFieldName = "_" + PlayerFieldName;
                                renamingNeedsCheck = false;
                            }
                            else if (item.HasFieldName(TemplateFieldName))
                            {
                                TemplateFieldName = "_" + TemplateFieldName;
                                renamingNeedsCheck = false;
                            }
                            else if (item.HasFieldName(RegionFieldName))
                            {
                                RegionFieldName = "_" + RegionFieldName;
                                renamingNeedsCheck = false;
                            }
                            else if (item.HasFieldName(ContentFieldName))
                            {
                                ContentFieldName = "_" + ContentFieldName;
                                renamingNeedsCheck = false;
                            }
                        }
                    }
                }
            }

            bool hasError = false;
            List<Event> combinedEvents = new List<Event>();
            // A feed whose retrieval failed adds no rows, but it still takes its progress step and
            // marks the result as having an error.
            foreach (FeedContext feedContext in _feedContexts)
            {
                if (feedContext.Exception != null)
                {
                    hasError = true;
                }
                else
                {
                    ScheduledContent schContent = feedContext.ScheduledContent;
                    ScheduledFormatTemplateRegion schRegion = schContent.FindParentRegion();
                    ScheduledFormatTemplate schTemplate = schRegion.FindParentTemplate();
                    Channel channel = feedContext.PlayerContext.Channel;

                    foreach (Event item in feedContext.Items)
                    {
                        // The first merged row is kept holding every column seen so far, so it
                        // later supplies the CSV header.
                        Event keyEvent = combinedEvents.FirstOrDefault();

                        Event realEvent = new Event();
                        // Standard fields are added first, so they lead the first row and
                        // therefore the header.
                        PopulateStandardFields(realEvent, channel, schTemplate, schRegion, schContent);
                        foreach (string fieldName in item.FieldNames)
                        {
                            realEvent.AddValue(fieldName, item.Value(fieldName));

                            //If the key event doesn't have a field name, add an empty value for it to all of the other fields
                            //so the number of columns stay in sync as we write to the file
                            if (keyEvent?.HasFieldName(fieldName)==false)
                            {
                                foreach(Event evt in combinedEvents)
                                {
                                    evt.AddValue(fieldName, string.Empty);
                                }
                            }
                        }
                        
                        combinedEvents.Add(realEvent);
                    }
                }

                lock (_lock)
                {
                    // This is each feed's first progress step, taken during the merge.
                    _currentStep++;
                }

                OnReportProgress();
            }

            RetrievalCompleteEventArgs e = new RetrievalCompleteEventArgs(hasError);
            OnRetrievalComplete(e);
            // A Stop that came during the merge or while RetrievalComplete handlers ran suppresses
            // the file and both the Complete and Cancel events.
            lock (_lock)
            {
                if (_stopped)
                {
                    return;
                }
            }
            // A handler decides through ContinueOperation whether the file is saved or the export
            // cancelled.
            if (e.ContinueOperation)
            {
                SaveFile(_filePath, combinedEvents);
                // Complete is raised even when SaveFile has reported a failure through Error.
                OnComplete();
            }
            else
            {
                OnCancel();
            }
        }

        private void PopulateStandardFields(Event item, Channel channel, ScheduledFormatTemplate schTemplate, ScheduledFormatTemplateRegion schRegion, ScheduledContent schContent)
        {
            // Uses the column names chosen in ExportData, which may carry underscore prefixes.
            item.AddValue(PlayerFieldName, channel.Name);
            item.AddValue(TemplateFieldName, schTemplate.Template.Name);
            item.AddValue(RegionFieldName, schRegion.Region.Name);
            item.AddValue(ContentFieldName, schContent.Content.Name);
        }

        private void SaveFile(string filePath, IList<Event> combinedItems)
        {
            OnSavingFile();

            TextWriter output = null;
            try
            {
                // Opening the writer creates or overwrites the file, so with no rows an empty file
                // is left behind.
                output = new StreamWriter(_filePath);

                var firstCombinedItem = combinedItems.FirstOrDefault();
                if (firstCombinedItem != null)
                {
                    // The header comes from the first row, which ExportData padded to hold every
                    // column.
                    string[] fieldNames = firstCombinedItem.FieldNames.ToArray();
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        ExportToCsv.WriteValue(fieldNames[i], output);

                        // A separator goes between values but not after the last one.
                        if (i < firstCombinedItem.FieldNames.Count - 1)
                        {
                            ExportToCsv.WriteSeparator(output);
                        }
                    }
                    output.WriteLine();

                    // Spreads one step per feed across the rows; for example, 2 feeds and 8 rows
                    // add 0.25 per row, 2 steps in total.
                    double currentStepMultiplier = (double)_feedContexts.Length / combinedItems.Count;
                    foreach (Event combinedItem in combinedItems)
                    {
                        for (int i = 0; i < fieldNames.Length; i++)
                        {
                            string currentFieldName = fieldNames[i];
                            string value = string.Empty;

                            // A field the row lacks becomes an empty cell, so every line has as
                            // many columns as the header.
                            if (!combinedItem.TryGetValue(currentFieldName, out value))
                            {
                                value = string.Empty;
                            }

                            ExportToCsv.WriteValue(value, output);

                            if (i < firstCombinedItem.FieldNames.Count - 1)
                            {
                                ExportToCsv.WriteSeparator(output);
                            }
                        }
                        output.WriteLine();

                        _currentStep += currentStepMultiplier;
                        OnReportProgress();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and reported through Error instead of being thrown, so
                // ExportData goes on to raise Complete.
                Logger.Error("Unexpected error while saving exported content feed.", e);
                OnError(e);
            }
            finally
            {
                if (output != null)
                {
                    output.Dispose();
                }
            }
        }

        private void OnGatheringData()
        {
            if (GatheringData!=null)
            {
                GatheringData(this, EventArgs.Empty);
            }
        }

        private void OnError(Exception ex)
        {
            if (Error != null)
            {
                Error(this, new ErrorEventArgs(ex));
            }
        }

        private void OnComplete()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot cause a null call.
            EventHandler handler = Complete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnCancel()
        {
            EventHandler handler = Cancel;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnRetrievalComplete(RetrievalCompleteEventArgs retrievalCompleteEventArgs)
        {
            EventHandler<RetrievalCompleteEventArgs> handler = RetrievalComplete;
            if (handler != null)
            {
                handler(this, retrievalCompleteEventArgs);
            }
        }

        private void OnSavingFile()
        {
            EventHandler handler = SavingFile;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
