/*
 * Builds report data sets for content-manager reports by reflection. GetReportData takes each
 * report data set bound to the context data source, finds a public method on this class with the
 * same name, fills its arguments from the query parameters by parameter name and adds the returned
 * table. DailySchedule is the main such method. It parses a date and time range and picks players
 * by id or by name pattern. For each player it assembles the playlist and fills in variables and
 * resource data, then walks the range one calendar day at a time, adding one row per scheduled
 * content occurrence. Effective conditions are evaluated through the live data service given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using ZalvaTro.Reporting.HybridReport;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using System.Text.RegularExpressions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download;

namespace ZalvaTro.Reporting
{
	public class ContentManagerDataContext
	{
		/// <summary>
		/// Only report data sets whose data source name equals this, ignoring case, are served by
		/// GetReportData; all others are skipped.
		/// </summary>
		private const string CONTEXT_DS_NAME = "ContentManagerContext";
		/// <summary>
		/// A method parameter with this name, in any case, gets _dataProvider instead of a query
		/// value.
		/// </summary>
		private const string DATA_PROVIDER_PARAM_NAME = "DataProvider";

		/// <summary>
		/// Not null-checked by the constructor, unlike the live data service; Players tolerates
		/// null but DailySchedule dereferences it.
		/// </summary>
		private ContentManager.DataModel.IDataLookupHelper _dataProvider;

        private readonly ILiveDataService _liveDataService;

        //NOTE: KEYS used by rdlc column expressions/definitions
        public const string ColumnKeyPlayerName = "player.name";

        public const string ColumnKeyTemplateName = "template.name";
        public const string ColumnKeyTemplateId = "template.id";

        public const string ColumnKeyContentName = "name";
        public const string ColumnKeyContentId = "id";
        
        public const string ColumnKeyRegionName = "region.name";
        public const string ColumnKeyRegionId = "region.id";

        public const string ColumnKeyContentStartTime = "startTime";
        public const string ColumnKeyContentEndTime = "endTime";

        public const string ColumnKeyTemplateStartTime = "template.startTime";
        public const string ColumnKeyTemplateEndTime = "template.endTime";

        /// <summary>
        /// Holds the start of the day window a row was produced for, not a content time.
        /// </summary>
        public const string ColumnKeyStartPoint = "start";

		public ContentManagerDataContext(ContentManager.DataModel.IDataLookupHelper DataProvider, ILiveDataService liveDataService)
		{
			this._dataProvider = DataProvider;
            this._liveDataService = liveDataService ?? throw new ArgumentNullException(nameof(liveDataService));
        }


		/// <summary>
		/// The data set name must match a public method exactly, and its result is cast to
		/// DataTable, so a method returning anything else fails here. DataSet rejects a second
		/// table with the same name, so each method can back only one data set per report.
		/// </summary>
		public DataSet GetReportData(ZalvaTro.Reporting.HybridReport.ReportInfo reportInfo, Dictionary<string, string> queryParameters)
		{
			DataSet ds = new DataSet("LocalContentData");

			foreach (ZalvaTro.Reporting.HybridReport.ReportDataSetInfo dsi in reportInfo.ReportDataSetInfoCollection)
			{
				if (string.Equals(dsi.DataSourceName, CONTEXT_DS_NAME, StringComparison.InvariantCultureIgnoreCase))
				{
					MethodInfo mi = GetType().GetMethod(dsi.Name);

					if (mi != null)
					{
						DataTable tbl = (DataTable)mi.Invoke(this, MapParameters(mi, queryParameters));
						ds.Tables.Add(tbl);
					}

					else
					{
						// A misnamed data set fails the whole report instead of being skipped.
						throw new ApplicationException("Content Manager Data Context Method not found: " + dsi.Name);
					}
				}
			}

			return ds;
		}


		/// <summary>
		/// Builds the positional argument array in declaration order. The DataProvider parameter
		/// always gets the provider, other names are looked up in the query dictionary using its
		/// own comparer, and missing ones become null. Values are strings, so target methods must
		/// take strings apart from the provider. For example, DailySchedule with only PlayerID
		/// supplied gets the provider, nulls for the dates and times, the id and a null search
		/// string; the null start date then fails in DateTime.Parse.
		/// </summary>
		private object[] MapParameters(MethodBase method, IDictionary<string, string> namedParameters)
		{
			string[] paramNames = method.GetParameters().Select(p => p.Name).ToArray();
			object[] mappedParams = new object[paramNames.Length];
			int idx = 0;

			foreach (string paramName in paramNames)
			{
				if (string.Equals(paramName, DATA_PROVIDER_PARAM_NAME, StringComparison.InvariantCultureIgnoreCase))
				{
					mappedParams[idx] = _dataProvider;
				}
				else if (namedParameters.ContainsKey(paramName))
				{
					mappedParams[idx] = namedParameters[paramName];
				}
				else
				{
					mappedParams[idx] = null;
				}

				idx += 1;
			}

			return mappedParams;
		}


        /// <summary>
        /// Exposed so GetReportData can find it by name; the provider comes from MapParameters.
        /// </summary>
        public DataTable Players(IDataLookupHelper DataProvider)
        {
            return DataContextUtils.Players(DataProvider);
        }


        /// <summary>
        /// Dates are required. Times are optional, and with no end time the end date is treated as
        /// inclusive.
        /// </summary>
        public DataTable DailySchedule(IDataLookupHelper DataProvider, string ZalvaTro_ReportStartDate, string ZalvaTro_ReportEndDate, string PlayerID, string PlayerSearchString, string ZalvaTro_ReportEndTime, string ZalvaTro_ReportStartTime)
        {
            DateTime startDate;
            DateTime endDate;

            {
                // Parsed with the current culture outside the try below, so a bad date throws
                // FormatException rather than the wrapped ApplicationException. ToLocalTime treats
                // an unspecified kind as UTC, and only the local calendar date is kept.
                DateTime tempDate = DateTime.Parse(ZalvaTro_ReportStartDate);

				tempDate = tempDate.ToLocalTime();

				startDate = tempDate.Date;

                tempDate = DateTime.Parse(ZalvaTro_ReportEndDate);

				tempDate = tempDate.ToLocalTime();

				endDate = tempDate.Date;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(ZalvaTro_ReportStartTime))
                {
                    // Only the time of day from the time string is used; any date part in it is
                    // ignored.
                    startDate = startDate.Add(DateTime.Parse(ZalvaTro_ReportStartTime).TimeOfDay);
                }
                if (!string.IsNullOrWhiteSpace(ZalvaTro_ReportEndTime))
                {
                    endDate = endDate.Add(DateTime.Parse(ZalvaTro_ReportEndTime).TimeOfDay);
                }
                else
                {
                    // With end date D and no end time the range ends at midnight after D, so a
                    // single day D runs from D 00:00 to D+1 00:00.
                    endDate = endDate.AddDays(1);
                }
            }
            catch (Exception localEx)
            {
                throw new ApplicationException("Invalid value specified for date or time range.", localEx);
            }
            if (startDate > endDate)
            {
                throw new ApplicationException("The start and end dates and times do not define a valid timespan.");
            }

            // Every column is typed as string; report expressions refer to them by the keys above.
            DataTable dailySchedule = new DataTable("DailySchedule");

            dailySchedule.Columns.Add(ColumnKeyPlayerName, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyTemplateName, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyRegionName, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyContentName, typeof(string));

            dailySchedule.Columns.Add(ColumnKeyTemplateId, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyRegionId, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyContentId, typeof(string));

            dailySchedule.Columns.Add(ColumnKeyContentStartTime, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyContentEndTime, typeof(string));

            dailySchedule.Columns.Add(ColumnKeyTemplateStartTime, typeof(string));
            dailySchedule.Columns.Add(ColumnKeyTemplateEndTime, typeof(string));

            dailySchedule.Columns.Add(ColumnKeyStartPoint, typeof(string));

            foreach (Machine machine in PlayersFromInputParameters(DataProvider, PlayerID, PlayerSearchString))
	        {
                // Playlist, variables and resources below are set on the channel returned by Clone
                // and held by the context, not on the machine from the provider.
                PlayerContext context = new PlayerContext((Channel)machine.Clone(), DataProvider, null);

                context.Channel.Playlist = Playlist.Assemble(context.Channel);

                // Keys use Event.Comparer; only each variable's string value is copied to the
                // channel, overwriting any earlier value under the same key.
                IDictionary<string, Tuple<ILevel, string>> varLevel = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);

                context.Channel.CollectAllVariables(varLevel, DataProvider.Settings);

                foreach (KeyValuePair<string, Tuple<ILevel, string>> kvp in varLevel)
                {
                    context.Channel.Variables[kvp.Key] = kvp.Value.Item2;
                }

                List<ResourceDataSource> resources = new List<ResourceDataSource>();

                context.Channel.CollectAllResourceDataSources(resources, DataProvider.Settings);

                context.Channel.Resources = resources;

                // Done before the day loop, so CheckEffectiveCondition evaluates conditions
                // against a context whose variables and resources are already filled in. The index
                // passed to UpdateResources follows the order in which the retriever yields each
                // resource's events.
                using(ResourceVariableRetriever retriever = new ResourceVariableRetriever(context, this._liveDataService))
                {
                    {
                        IEnumerable<IEnumerable<ContentManager.DataModel.Event>> variables = retriever.Retrieve();

                        if (variables != null)
                        {
                            int i = 0;
                            foreach (IEnumerable<ContentManager.DataModel.Event> resourceEvents in variables)
                            {
                                context.UpdateResources(resourceEvents, i++);
                            }
                        }
                    }
                }


                // Splits the range into day windows, clipping the first and last. For example, D
                // 08:00 to D+1 17:00 gives D 08:00 to D+1 00:00, then D+1 00:00 to D+1 17:00. When
                // the range ends at midnight the loop stops before that day, because currentDate
                // is no longer less than endDate.
                DateTime currentDate = startDate.Date;
                while (currentDate < endDate)
                {
                    DateTime currentStartTime = currentDate;
                    DateTime currentEndTime = currentDate.AddDays(1);
                    if (currentDate == startDate.Date)
                    {
                        currentStartTime = startDate;
                    }
                    if (currentDate == endDate.Date)
                    {
                        currentEndTime = endDate;
                    }

                    // A template is skipped for a window if its condition fails or it has nothing
                    // scheduled in that window; its contents are then checked the same way.
                    foreach (ScheduledFormatTemplate sft in context.Channel.Playlist.ScheduledFormatTemplates)
                    {
                        if (CheckEffectiveCondition(context, sft) && DataContextUtils.IsScheduledBetween(sft, currentStartTime, currentEndTime))
                        {
                            foreach (ScheduledContent sc in sft.ScheduledContents)
                            {
                                if (CheckEffectiveCondition(context, sc))
                                {
                                    // one-time item schedule recurring items with no recurrence is invalid
                                    if (sc.Recurrences.Count() == 0 || DataContextUtils.IsScheduledBetween(sc, currentStartTime, currentEndTime))
                                    {
                                            // sc serves as both the parent whose children become
                                            // rows and the region reported on them, while sft is
                                            // the template; sc itself gets no row.
                                            AddContentItemRows(dailySchedule, context, sc, sft, sc, currentStartTime, currentEndTime);
                                    }
                                }
                            }
                        }
                    }

                    currentDate = currentDate.AddDays(1);
                }
            }

            return dailySchedule;
        }

        /// <summary>
        /// A valid GUID id takes precedence and the search string is then ignored. An unknown GUID
        /// yields an empty list with no fallback, and an id that is not a GUID falls through to the
        /// search.
        /// </summary>
        private IEnumerable<Machine> PlayersFromInputParameters(IDataLookupHelper dataProvider, string playerId, string searchString)
        {
            List<Machine> players = new List<Machine>();

            Guid machineId;

            if (!string.IsNullOrWhiteSpace(playerId) && Guid.TryParse(playerId, out machineId))
            {
                Machine machine = dataProvider.FindMachine(machineId);

                if (machine != null)
                {
                    players.Add(machine);
                }
            }
            else if (!string.IsNullOrWhiteSpace(searchString))
            {
                // The search string is used as a case-insensitive regular expression matched
                // anywhere in the name. An invalid pattern throws ArgumentException and a match
                // over one second throws RegexMatchTimeoutException; with neither input the result
                // is empty.
                Regex containsTextRegex = new Regex(searchString, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));

                players.AddRange(dataProvider.Company.DescendantMachines.Where(m => containsTextRegex.IsMatch(m.Name)));
            }

            return players;
        }


        /// <summary>
        /// Adds rows for each child of parentContent that passes its condition and is scheduled in
        /// the window. ScheduledCategory children are also recursed into with the same template and
        /// region, so nested contents are flattened under one region.
        /// </summary>
        private void AddContentItemRows(DataTable dailySchedule, IPlayerContext context, ScheduledContent parentContent, ScheduledContent item/*template*/, ScheduledContent region, DateTime startPoint, DateTime endPoint)
        {
            foreach (ScheduledContent content in parentContent.ScheduledContents)
            {
                if (CheckEffectiveCondition(context, content) && DataContextUtils.IsScheduledBetween(content, startPoint, endPoint))
                {
                    //NOTE: Scheduled content recurrences are based on template, however there
                    //is no need to contain specific content item scheduled (template)
                    //within the parent hierarchy so the following is valid

                    DateTime? firstScheduledOccurance = FirstScheduledOccuranceBetween(item, startPoint, endPoint);
                    // Template bounds stay null when the template has no non-all-day occurrence in
                    // the window.
                    DateTime? lastScheduledOccurance = LastScheduledOccuranceBetween(item, startPoint, endPoint);

                    bool hasRecurrences = false;
                    
                    List<Tuple<DateTime?, DateTime?>> recurrenceTimes = new List<Tuple<DateTime?, DateTime?>>();

                    foreach (Recurrence recurrence in content.Recurrences)
                    {
                        // Uses the same 1 ms inset of the window as the other range helpers, so
                        // all of them agree on which occurrences fall inside it.
                        recurrence.IterateDates(startPoint.AddMilliseconds(1), endPoint.AddMilliseconds(-1), delegate(DateTime recurrenceStartTime, DateTime recurrenceEndTime)
                        {
                            // All-day occurrences are kept as a null pair, giving a row with empty
                            // content times.
                            recurrenceTimes.Add(new Tuple<DateTime?, DateTime?>(recurrence.IsAllDay ? null : (DateTime?)recurrenceStartTime, recurrence.IsAllDay ? null : (DateTime?)recurrenceEndTime));
                            hasRecurrences = true;
                        });
                    }

                    // A child can pass IsScheduledBetween through an interruption alone; it then
                    // gets one row whose content bounds come from the same recurrence search and
                    // may be null.
                    if (!hasRecurrences)
                    {
                        //Add row for parent item/contents (region) not template
                        DateTime? firstContentScheduleOccurance = FirstScheduledOccuranceBetween(content, startPoint, endPoint);
                        DateTime? lastContentScheduledOccurance = LastScheduledOccuranceBetween(content, startPoint, endPoint);

                        AddContentItemRow(dailySchedule, context, content, item, region, startPoint, firstContentScheduleOccurance, lastContentScheduledOccurance, firstScheduledOccurance, lastScheduledOccurance);
                    }
                    else
                    {
                        // Nullable ordering puts null starts first, so all-day rows precede timed
                        // ones.
                        foreach (var recurrenceTime in recurrenceTimes.OrderBy(x => x.Item1))
                        {
                            DateTime? recStartTime = null;
                            DateTime? recEndTime = null;

                            if (recurrenceTime.Item1.HasValue)
                            {
                                // Clipped to the window; an occurrence from 23:00 to 01:00 in the
                                // window D 00:00 to D+1 00:00 ends at D+1 00:00 in its row.
                                recStartTime = recurrenceTime.Item1.Value < startPoint ? startPoint : recurrenceTime.Item1;
                            }

                            if (recurrenceTime.Item2.HasValue)
                            {
                                recEndTime = recurrenceTime.Item2.Value > endPoint ? endPoint : recurrenceTime.Item2;
                            }

                            AddContentItemRow(dailySchedule, context, content, item, region, startPoint, recStartTime, recEndTime, firstScheduledOccurance, lastScheduledOccurance);
                        }
                    }

                    if (content is ScheduledCategory)
                    {
                        AddContentItemRows(dailySchedule, context, content, item, region, startPoint, endPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row: the player from the context channel, template columns from item, region
        /// columns from region and the content's own name and id.
        /// </summary>
        private void AddContentItemRow(DataTable dailySchedule, IPlayerContext context, ScheduledContent content, ScheduledContent item, ScheduledContent region, DateTime startPoint, DateTime? contentStartPoint, DateTime? contentEndPoint, DateTime? templateStartPoint, DateTime? templateEndPoint)
        {
            DataRow dataRow = dailySchedule.NewRow();

            dataRow[ColumnKeyPlayerName] = context.Channel.Name ;

            dataRow[ColumnKeyTemplateName] = item.Name;
            dataRow[ColumnKeyTemplateId] = item.UniqueId;

            dataRow[ColumnKeyContentName] = content.Name;
            dataRow[ColumnKeyContentId] = content.UniqueId;

            dataRow[ColumnKeyRegionName] = region.Name;
            dataRow[ColumnKeyRegionId] = region.UniqueId;

            dataRow[ColumnKeyContentStartTime] = contentStartPoint;
            dataRow[ColumnKeyContentEndTime] = contentEndPoint;

            dataRow[ColumnKeyTemplateStartTime] = templateStartPoint;
            dataRow[ColumnKeyTemplateEndTime] = templateEndPoint;

            dataRow[ColumnKeyStartPoint] = startPoint;

            dailySchedule.Rows.Add(dataRow);
        }

        /// <summary>
        /// Content with no effective condition always counts as in effect; otherwise a new live
        /// data container is built for this context and content on each call.
        /// </summary>
        private bool CheckEffectiveCondition(IPlayerContext context, IScheduled content)
        {
            BooleanValue effectiveCondition = content.EffectiveCondition;
            bool conditionIsMet = true;
            if (effectiveCondition != null)
            {
                LiveDataContainer liveData = new LiveDataContainer(new ScheduledContentContext(context, content));
                conditionIsMet = this._liveDataService.LiveDataEvaluator.BooleanResult(effectiveCondition, liveData); 
            }

            return conditionIsMet;
        }

        /// <summary>
        /// Earliest start among non-all-day occurrences in the window, or null if there are none.
        /// </summary>
        private DateTime? FirstScheduledOccuranceBetween(IScheduled content, DateTime StartTime, DateTime EndTime)
        {
            DateTime? firstOccuranceScheduled = null;

            foreach (Recurrence recurrence in content.Recurrences)
            {
                recurrence.IterateDates(StartTime.AddMilliseconds(1), EndTime.AddMilliseconds(-1), delegate(DateTime recurrenceStartTime, DateTime recurrenceEndTime)
                {
                    if (!recurrence.IsAllDay && (!firstOccuranceScheduled.HasValue || firstOccuranceScheduled > recurrenceStartTime))
                    {
                        firstOccuranceScheduled = recurrenceStartTime;
                    }
                });
            }

            return firstOccuranceScheduled;
        }

        /// <summary>
        /// Latest end among non-all-day occurrences in the window, or null if there are none.
        /// </summary>
        private DateTime? LastScheduledOccuranceBetween(IScheduled content, DateTime StartTime, DateTime EndTime)
        {
            DateTime? lastOccuranceScheduled = null;

            foreach (Recurrence recurrence in content.Recurrences)
            {
                recurrence.IterateDates(StartTime.AddMilliseconds(1), EndTime.AddMilliseconds(-1), delegate(DateTime recurrenceStartTime, DateTime recurrenceEndTime)
                {
                    if (!recurrence.IsAllDay && (!lastOccuranceScheduled.HasValue || lastOccuranceScheduled < recurrenceEndTime))
                    {
                        lastOccuranceScheduled = recurrenceEndTime;
                    }
                });
            }

            return lastOccuranceScheduled;
        }

        
    }

    
}
