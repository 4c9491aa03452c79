using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Reporting.HybridReport;

namespace ZalvaTro.Reporting
{
    public class BookedInventoryReportDataContext
    {
		#region -- Private Consts ---------------------------

		private const string CONTEXT_DS_NAME = "BookedInventoryReportDataContext";
		private const string DATA_PROVIDER_PARAM_NAME = "DataProvider";
		#endregion

		#region -- Public Keys for Global Dictionary --------

		public const string ColumnKeyCategoryName = "category.name";
		public const string ColumnKeyCategoryPercentage = "category.percentage";

		public const string ColumnKeyPlayerName = "player.name";
		public const string ColumnKeyTemplateName = "template.name";
		public const string ColumnKeyTemplateId = "template.id";
		public const string ColumnKeyContentName = "name";
		public const string ColumnKeyContentId = "id";
		public const string ColumnKeyRegionName = "region.name";
		public const string ColumnKeyRegionId = "region.id";
		public const string ColumnKeyContentDuration = "content.duration";
		public const string ColumnKeyContentCategory = "content.category";
        #endregion

        #region -- Private Member Variables -----------------

        private IDataLookupHelper _dataProvider;
		private Dictionary<ScheduledContent, int> _contentPlays = new Dictionary<ScheduledContent, int>();
		private Dictionary<string, TimeSpan> _categoryPlaytime = new Dictionary<string, TimeSpan>();
		private ILiveDataService _liveDataService;
        #endregion

        #region -- Ctor -------------------------------------

        public BookedInventoryReportDataContext(IDataLookupHelper DataProvider, ILiveDataService liveDataService)
        {
	        this._dataProvider = DataProvider;

			_liveDataService = liveDataService ?? throw new ArgumentNullException(nameof(liveDataService));
        }
		#endregion

		#region -- DataProvider Call Handler ----------------

		public DataSet GetReportData(ReportInfo reportInfo, Dictionary<string, string> queryParameters)
		{
			DataSet ret = new DataSet("LocalContentData");

			// Iterate Through Defined Data Sets In Report
			foreach (ReportDataSetInfo dsn in reportInfo.ReportDataSetInfoCollection)
			{
				// Find Datasets With DataContext as DataSource
				if (String.Equals(dsn.DataSourceName, BookedInventoryReportDataContext.CONTEXT_DS_NAME, StringComparison.InvariantCultureIgnoreCase))
				{
					// Check If Method Exists On this Context
					MethodInfo method = this.GetType().GetMethod(dsn.Name);
					// The data set name in the report must match a public method on this class
					// exactly, including case. Any other data source name is skipped.
					if (method != null)
					{
						// Map Method Parameters
						object[] parameters = MapParameters(method, queryParameters);

						// Execute Method
						DataTable results = (DataTable)method.Invoke(this, parameters);

						// Append A Clone To The Report Dataset
						ret.Tables.Add(results);
					}
					else
					{
						// Method Not Found In Context
						throw new ApplicationException("Content Manager Data Context Method not found: " + dsn.Name);
					}
				}
			}

			return ret;
		}

		// Find the actual paramter for a given query parameter by name
		private object[] MapParameters(MethodBase method, IDictionary<string, string> namedParameters)
		{
			// Parameters are matched by name only, in the method's declared order. Every query
			// value arrives as a string, so the methods called here take strings and parse them
			// themselves.
			var descriptors = method.GetParameters().Select(p => p.Name).ToArray();
			var finalParameters = new object[descriptors.Length];

			int idx = 0;
			foreach (string paramName in descriptors)
			{
				// Check Special "DataProvider" Hook
				if (String.Equals(paramName, DATA_PROVIDER_PARAM_NAME, StringComparison.InvariantCultureIgnoreCase))
				{
					// A parameter named DataProvider, matched in any case, always gets the
					// injected lookup helper and never a query value.
					finalParameters[idx] = _dataProvider;
				}
					// Check For Named Param
				else if (namedParameters.ContainsKey(paramName))
				{
					finalParameters[idx] = namedParameters[paramName];
				}
					// Explicit Null
				else
				{
					// A parameter with no matching query key gets null. The called method has to
					// cope with null, as DailySchedule does for the times and Iterations.
					finalParameters[idx] = null;
				}

				idx++;
			}

			// Return Result
			return finalParameters;
		}
		#endregion

		#region -- Data Context Methods\Datasets ------------

		public DataTable Players(IDataLookupHelper DataProvider)
        {
			return DataContextUtils.Players(DataProvider);
        }

		private ScheduledContent GetSequenceRegion(ScheduledFormatTemplate sft)
		{
			ScheduledContent sequenceRegion = null;

			var template = sft.Template;
			// Regions are chosen in this order: the region whose id is the template's sequence
			// region id, then the first region with "Main" in its name (case-sensitive), then the
			// first region of any kind. The result is null only when the template has no regions.
			sequenceRegion = sft
				.ScheduledContents
				.OfType<ScheduledFormatTemplateRegion>()
				.FirstOrDefault(sr => sr.Region.UniqueId == template.SequenceRegionId);
			if (sequenceRegion == null)
			{
				// Sequence region id is defaulted to "". Assume a region with Main in it instead.
				// If we can't find any region with "Main" in the name
				// assume any region.
				sequenceRegion = sft.ScheduledContents
					.OfType<ScheduledFormatTemplateRegion>()
					.FirstOrDefault(sr =>
						sr.Region.Name.Contains("Main")
					);
			}
			if (sequenceRegion == null && sft.ScheduledContents.OfType<ScheduledFormatTemplateRegion>().Any())
			{
				sequenceRegion = sft.ScheduledContents.OfType<ScheduledFormatTemplateRegion>().First();
			}


			return sequenceRegion;
		}

		/// <summary>
		/// Clamps to TimeSpan.MaxValue instead of throwing. Durations of MaxValue mean "plays
		/// forever", so sums involving them would otherwise overflow.
		/// </summary>
		private void AddToTimeSpan(ref TimeSpan timeSpan, TimeSpan timeToAdd)
		{
			try
			{
				timeSpan = timeSpan + timeToAdd;
			}
			catch (OverflowException)
			{
				timeSpan = TimeSpan.MaxValue;
			}
		}

		/// <summary>
		/// Saturates at DateTime.MaxValue, so advancing the simulated clock by an infinite duration
		/// cannot throw.
		/// </summary>
		private void AddToDateTime(ref DateTime dateTime, TimeSpan timeToAdd)
		{
			try
			{
				dateTime = dateTime.Add(timeToAdd);
			}
			catch (ArgumentOutOfRangeException)
			{
				dateTime = DateTime.MaxValue;
			}
		}

		/// <summary>
		/// This reads the category totals left behind by DailySchedule. It only has data if
		/// DailySchedule ran first on this same instance, and it reflects the player processed
		/// last, because the totals are cleared for each player.
		/// </summary>
		public DataTable ChartData()
		{
			var dt = new DataTable("ChartData");

			dt.Columns.Add(ColumnKeyCategoryName, typeof(string));
			dt.Columns.Add(ColumnKeyCategoryPercentage, typeof(double));

			// The total is clamped, so one infinite category makes the sum MaxValue.
			TimeSpan sum = TimeSpan.Zero;
			foreach (var kvp in this._categoryPlaytime)
			{
				AddToTimeSpan(ref sum, kvp.Value);
			}

			foreach (var kvp in this._categoryPlaytime)
			{
				DataRow row = dt.NewRow();
				double dSum = sum.Ticks;
				double dItem = kvp.Value.Ticks;
				// Each value is a fraction from 0 to 1, not a percent. For example, 30 min and 90
				// min give 0.25 and 0.75. An empty total gives 0 instead of dividing by zero.
				double percent = dSum == 0 ? 0 : dItem / dSum;
				row[ColumnKeyCategoryName] = kvp.Key;
				row[ColumnKeyCategoryPercentage] = percent;
				dt.Rows.Add(row);
			}

			return dt;
		}

		public DataTable DailySchedule(
            IDataLookupHelper DataProvider
            ,string ZalvaTro_ReportStartDate
            , string ZalvaTro_ReportEndDate
            , string PlayerID
            , string ZalvaTro_ReportEndTime
            , string ZalvaTro_ReportStartTime
            , string Iterations
        )
        {
			DateTime startPoint;
			DateTime endPoint;
			// Optional
			int iterations;

			// Parse input parameters
			startPoint = DateTime.Parse(ZalvaTro_ReportStartDate).ToLocalTime().Date;
			endPoint = DateTime.Parse(ZalvaTro_ReportEndDate).ToLocalTime().Date;
			// A missing, non-numeric or below-1 Iterations value falls back to a single pass.
			if (!int.TryParse(Iterations, out iterations) || iterations < 1)
			{
				iterations = 1;
			}

			// Parse Start/End Times
			try
			{
				if (!string.IsNullOrWhiteSpace(ZalvaTro_ReportStartTime))
				{
					// Append Timespan to Date
					startPoint = startPoint.Add(DateTime.Parse(ZalvaTro_ReportStartTime).TimeOfDay);
				}

				if (!string.IsNullOrWhiteSpace(ZalvaTro_ReportEndTime))
				{
					// Append Timespan to Date
					endPoint = endPoint.Add(DateTime.Parse(ZalvaTro_ReportEndTime).TimeOfDay);
				}
				else
				{
					// No End Time - Force Add 24Hrs To Start Time
					endPoint = endPoint.AddDays(1.0);
				}
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Invalid value specified for date or time range.",  ex);
			}
			// Equal start and end are accepted and give a zero-length window.
			if (startPoint > endPoint)
			{
				throw new ApplicationException("The start and end dates and times do not define a valid timespan.");
			}

			// Create Results Table
			DataTable dailySchedule = new DataTable("DailySchedule");
			dailySchedule.Columns.Add(ColumnKeyPlayerName, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyTemplateName, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyRegionName, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyContentName, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyContentDuration, typeof(TimeSpan));
			dailySchedule.Columns.Add(ColumnKeyTemplateId, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyRegionId, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyContentId, typeof(string));
			dailySchedule.Columns.Add(ColumnKeyContentCategory, typeof(string));

			// Iterate Each Player
			var reportLength = endPoint - startPoint;
			foreach (Machine player in PlayersFromInputParameters(DataProvider, PlayerID))
			{
				// Create Player Context
				PlayerContext playerContext = new PlayerContext((Channel)player.Clone(), DataProvider);

				playerContext.Channel.Playlist = Playlist.Assemble(playerContext.Channel);
				// Keys use Event.Comparer, so variable names that compare equal under it collapse
				// into one entry. The last value written wins.
				IDictionary<string, Tuple<ILevel, string>> data = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);
				playerContext.Channel.CollectAllVariables(data, DataProvider.Settings);
				foreach (KeyValuePair<string, Tuple<ILevel, string>> variableData in data)
				{
					playerContext.Channel.Variables[variableData.Key] = variableData.Value.Item2;
				}

				List<ResourceDataSource> liveDataSources = new List<ResourceDataSource>();
				playerContext.Channel.CollectAllResourceDataSources(liveDataSources, DataProvider.Settings);
				playerContext.Channel.Resources = liveDataSources;

				using (ResourceVariableRetriever resourceVariableRetriever = new ResourceVariableRetriever(playerContext, _liveDataService))
				{
					var resourceEvents = resourceVariableRetriever.Retrieve();
					if (resourceEvents != null)
					{
						int resouceIdx = 0;
						foreach (IEnumerable<Event> resourceEvent in resourceEvents)
						{
							// Update resources with 1 watched variable, one after another
							playerContext.UpdateResources(resourceEvent, resouceIdx++);
						}
					}
				}

				// Play counts and category totals are per player. They are reset before each
				// player's templates are walked.
				_contentPlays.Clear();
				_categoryPlaytime.Clear();

				// For Each Template In Schedule
				IteratePlaylistTemplates(
					playerContext.Channel.Playlist,
					playerContext,
					reportLength,
					startPoint,	
					endPoint,
					iterations,
					dailySchedule
				);
			}

			return dailySchedule;
		}

		// Iterate over Templates in a Playlist, calculating plays for Content within each
		private void IteratePlaylistTemplates(
			Playlist playlist,
			PlayerContext context,
			TimeSpan reportLength,
			DateTime startPoint,
			DateTime endPoint,
            int iterations,
            DataTable dailySchedule
        )
		{
			// A sequence region limit is applied only when the playlist holds more than one
			// template. A single template may fill the whole window.
			bool hasSequenceTemplates = playlist.ScheduledFormatTemplates.Count() > 1;
			foreach (ScheduledFormatTemplate scheduledTemplate in playlist.ScheduledFormatTemplates)
			{
				// Initialize to full report length.
				// This accounts for Events, before they're scheduled,
				// and templates without any volatile regions.
				TimeSpan templateMaxPlayTime = reportLength;

				// Before Doing Any other calculations, we need to ensure
				// local rules to ensure this template is intended to be played today
				if (CheckEffectiveCondition(context, scheduledTemplate))
				{
					if (DataContextUtils.IsScheduledBetween(scheduledTemplate, startPoint, endPoint))
					{
						// If a multi-template playlist, determine maximum play time for this template.
						// The maximum duration will be driven by Sequence Regions,
						// where they exist.
						if (hasSequenceTemplates)
						{
							// Determine Sequence Region
							ScheduledContent sequenceRegion = GetSequenceRegion(scheduledTemplate);

							// Length of Sequence Region
							// override maxPlayTime with sequenceLength, iff less than 
							// any known regions. Template can't play any longer.
							TimeSpan sequenceLength = GetRegionLength(sequenceRegion, context);
							// The template's limit is the smaller of the window and its sequence
							// region's summed content length. An infinite item keeps the window as
							// the limit.
							templateMaxPlayTime = sequenceLength < templateMaxPlayTime ? sequenceLength : templateMaxPlayTime;
						}

						IterateTemplateRegions(
							scheduledTemplate,
							context,
							reportLength,
							templateMaxPlayTime,
							startPoint,
							endPoint,
							iterations,
							dailySchedule
						);
					}
				}
			}
		}

		// Iterate Scheduled Content within each region, calculating plays for Content
		private void IterateTemplateRegions(
			ScheduledFormatTemplate scheduledTemplate,
			IPlayerContext context,
			TimeSpan reportLength,
			TimeSpan templateMaxPlayTime,
			DateTime startPoint,
			DateTime endPoint,
            int iterations,
            DataTable dailySchedule
        )
		{
			// Regions Play Concurrently - Calculate Durations Individually
			foreach (ScheduledContent regionScheduledContent in scheduledTemplate.ScheduledContents)
			{
				// Init
				TimeSpan elapsedRegionPlayTime = TimeSpan.Zero;

				// Because regions can have scheduling logic, we walk through each
				// calculating a time which is currently indicative at that time.
				// We must do this in conjunction with a date variable per region.
				DateTime currentTime = startPoint;

				// Iterate Contained Content For Duration
				for (int repeat = 0; elapsedRegionPlayTime < reportLength && repeat < iterations; repeat++)
				{
					// Check Region Effective Condition
					var regionHasBeenScheduledToPlayToday =
						CheckEffectiveCondition(context, regionScheduledContent);
					// The condition is evaluated on every pass, not once per region.
					if (regionHasBeenScheduledToPlayToday == false)
					{
						continue;
					}

					// Check If Region Content Scheduled For ANY Day In Period
					// Check If Region Scheduled Today
					if (regionScheduledContent.Recurrences.Count() > 0)
					{
						// Recurrence rules are only checked when the region has any. A region with
						// none is treated as always scheduled.
						if (!
						    DataContextUtils.IsScheduledBetween(regionScheduledContent, startPoint,
							    endPoint))
						{
							continue;
						}
					}

					// Content Plays All The Time
					{
						// The region is passed both as the parent and as the region. Its items are
						// walked and its rows are labelled with its own name.
						CalculateRegionContentPlays(
							dailySchedule,
							context,
							regionScheduledContent,
							scheduledTemplate,
							regionScheduledContent,
							startPoint,
							endPoint,
							templateMaxPlayTime,
							ref elapsedRegionPlayTime,
							ref currentTime
						);
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty list when the id is blank, is not a GUID or matches no machine. The
		/// report then has no schedule rows.
		/// </summary>
		private IEnumerable<Machine> PlayersFromInputParameters(IDataLookupHelper dataProvider, string playerId)
        {
            List<Machine> ret = new List<Machine>();

			// Single Player
			if (!String.IsNullOrWhiteSpace(playerId))
			{
				Guid playerGuid;
				if(Guid.TryParse(playerId, out playerGuid))
				{
					Machine player = dataProvider.FindMachine(playerGuid);
					if (player != null)
					{
						ret.Add(player);
					}
				}
			}

            return ret;
        }

        #endregion

        #region -- Duration Calculation\Play Count ----------

		private TimeSpan GetVideoDuration(VideoContent vc)
		{
			TimeSpan ret = TimeSpan.Zero;

			// Account For Duplicate Playback Of Media
			if (vc.Duration != TimeSpan.Zero && vc.LoopTimes != 0)
			{
				// The duration is added once per loop. For example, 30 s with LoopTimes 3 gives 90
				// s. Repeated addition can throw OverflowException, which only the category walk
				// catches.
				for (int iDex = 0; iDex < vc.LoopTimes; iDex++)
				{
					ret += vc.Duration;
				}
			}
				// Account For Play Count Infinity
			else if (vc.LoopTimes == 0)
			{
				// LoopTimes 0 means endless looping. A negative LoopTimes skips both branches and
				// leaves zero.
				ret = TimeSpan.MaxValue;
			}
			// The metadata duration is used only when nothing above produced a length, including
			// the case of a zero Duration with a non-zero loop count.
			if (ret == TimeSpan.Zero && vc.Metadata != null)
			{
				ret = vc.Metadata.Duration;
			}

			return ret;
		}

		private TimeSpan GetPowerPointDuration(PowerPointContent ppc)
		{
			TimeSpan ret = TimeSpan.Zero;

			// Account For Duplicate Playback
			if (ppc.Duration != TimeSpan.Zero && ppc.LoopTimes != 0)
			{
				for (int iDex = 0; iDex < ppc.LoopTimes; iDex++)
				{
					ret += ppc.Duration;
				}
			}
				// Account For Play Count == Infinity
			else if (ppc.LoopTimes == 0)
			{
				ret = TimeSpan.MaxValue;
			}

			return ret;
		}

		private TimeSpan GetPdfDuration(PdfContent pdf)
		{
			TimeSpan ret = TimeSpan.Zero;

			// Set Duration To Overall
			if (pdf.UseExactDuration == true && pdf.Duration != TimeSpan.Zero)
			{
				ret = pdf.Duration;
			}
				// Set To Forever If Multi Page With No Durations
			else if (pdf.Duration == TimeSpan.Zero && pdf.UsePageDuration == false)
			{
				ret = TimeSpan.MaxValue;
			}
				// Set To Forever If Multi Page With No Durations
			else if (pdf.Duration == TimeSpan.Zero
			         && pdf.UsePageDuration == true
			         && pdf.PageDuration == TimeSpan.Zero)
			{
				ret = TimeSpan.MaxValue;
			}

			return ret;
		}

		private TimeSpan GetLiveDataDuration(EventListContent elc)
		{
			TimeSpan ret = TimeSpan.Zero;

			// Set Duration To Overall
			if (elc.UseExactDuration == true && elc.Duration != TimeSpan.Zero)
			{
				ret = elc.Duration;
			}
				// Set tTo Forever If Multi Page With No Durations
			else if (elc.Duration == TimeSpan.Zero && elc.UsePageDuration == false)
			{
				ret = TimeSpan.MaxValue;
			}
				// Set To Forever If Multi Page With No Durations
			else if (elc.Duration == TimeSpan.Zero
			         && elc.UsePageDuration == true
			         && elc.PageDuration == TimeSpan.Zero)
			{
				ret = TimeSpan.MaxValue;
			}

			return ret;
		}

		private TimeSpan GetContentCategoryDuration(ContentCategory cc)
		{
			TimeSpan ret = TimeSpan.Zero;

			// Wrap For Exceptions; Some Nested Media Has Infinity Counts.
			try
			{
				foreach (ILevel lvl in cc.Nodes)
				{
					Content c = (Content)lvl;
					ret += GetContentDuration(c);
				}
			}
				// Set Duration To MaxValue If Infinity Count Culprit
			catch
			{
				ret = TimeSpan.MaxValue;
			}

			return ret;
		}

		private TimeSpan GetContentDuration(Content content)
		{
			TimeSpan ret = TimeSpan.Zero;

			// Video Duration Is Calculated As:
			// Content Duration * Loop Times
			if (content is VideoContent)
			{
				ret = GetVideoDuration(content as VideoContent);
			}
				// Live Data Duration = User Specified 
			else if (content is EventListContent && !(content is ControlPanelContent))
			{
				ret = GetLiveDataDuration(content as EventListContent);
			}
				// Powerpoint Content Duration Is Calculated As:
				// Content Duration * Loop Times
			else if (content is PowerPointContent)
			{
				ret = GetPowerPointDuration(content as PowerPointContent);
			}
				// PDF Content Duration Is Calculated As:
				// Content Duration * Loop Times
			else if (content is PdfContent)
			{
				ret = GetPdfDuration(content as PdfContent);
			}
			else if (content is ContentCategory)
			{
				ret = GetContentCategoryDuration(content as ContentCategory);
			}
				// Unknown Content Type - Use Normal Duration
			else if (content.Duration != TimeSpan.Zero)
			{
				ret = content.Duration;
			}
				// Unknown Content Type With No Duration = Assume Infinite
			else
			{
				ret = TimeSpan.MaxValue;
			}

			return ret;
		}

		private TimeSpan GetRegionLength(ScheduledContent region, IPlayerContext context)
		{
			TimeSpan ret = TimeSpan.Zero;

			if (region is ScheduledFormatTemplateRegion)
			{
				// Only items whose effective condition holds count toward the sequence length. A
				// region of another type has a length of zero.
				foreach (ScheduledContent item in region.ScheduledContents)
				{
					var regionScheduledContentPlaysToday = CheckEffectiveCondition(context, item);
					if (regionScheduledContentPlaysToday)
					{
						AddToTimeSpan(ref ret, GetContentDuration(item.Content));
					}
				}
			}

			return ret;
		}

		private void CalculateRegionContentPlays(
			DataTable dailySchedule,
			IPlayerContext context,
			ScheduledContent parentContent,
			ScheduledContent item,
			ScheduledContent region,
			DateTime startPoint,
			DateTime endPoint,
			TimeSpan sequenceRegionLength,
			ref TimeSpan reportElapsedTime,
			ref DateTime currentTime
		)
		{
			TimeSpan regionPlayTime = TimeSpan.Zero;

			// Feature MediaSearch Hack - Work out how much play time the current region has
				// Iterate Through Scheduled Items Within Region
				foreach (ScheduledContent sc in parentContent.ScheduledContents)
				{
					// Calculate The Overall Play Duration
					// Iterate Specified Media Loops
					CalculateContentPlays(
						dailySchedule,
						context,
						sc,
						parentContent,
						ref regionPlayTime,
						ref currentTime
					);

					// FEATURE HACK #MediaSearch Feature Break Playlist at sequence region limit
					if (regionPlayTime >= sequenceRegionLength)
					{
						// Hit Max Play Time Of Parent Sequence Region - Break Number Of Media Item Plays
						break;
					}
				}

			// Add Region Duration To Overall Template Duration
			AddToTimeSpan(ref reportElapsedTime, regionPlayTime);
		}

		private void CalculateContentPlays(
			DataTable dailySchedule,
			IPlayerContext context,
			ScheduledContent scheduledContent,
			ScheduledContent parentContent,
			ref TimeSpan elapsedTime,
			ref DateTime currentTime
		)
		{
			// Both the condition and the schedule are checked against the simulated clock. It
			// advances by each item's duration, so later items are tested at the time they would
			// start.
			if (CheckEffectiveCondition(context, scheduledContent))
			{
				// Check If Content Is Scheduled To Today
				if (DataContextUtils.IsScheduledAt(scheduledContent, currentTime))
				{
					/// Content Category Need To Dissect All Its Nodes - Same level as RegionContent
					if (scheduledContent.Content is ContentCategory)
					{
						// Category children are expanded in place and share the parent region's
						// elapsed time and clock. The category itself adds no row or duration.
						foreach (ILevel lvl in scheduledContent.Nodes)
						{
							ScheduledContent sc = (ScheduledContent)lvl;

							CalculateContentPlays(
								dailySchedule,
								context,
								sc,
								parentContent,
								ref elapsedTime,
								ref currentTime
							);
						}
					}
					else
					{
						{
							var duration = GetContentDuration(scheduledContent.Content);

							// Add Content Item To Listing
							AddContentPlay(scheduledContent, duration);

							// Add Results To Invdividual RowSet 
							AddContentItemRow(dailySchedule, context, scheduledContent, parentContent, duration);

							// Calculate Duration Of Actual Item For Overall Report
							AddToTimeSpan(ref elapsedTime, duration);
							// An infinite item pushes the clock to DateTime.MaxValue, so later
							// schedule checks in this region are made at that time.
							AddToDateTime(ref currentTime, duration);
						}
					}
				}
			}
		}

		/// <summary>
		/// Play counts are keyed by the scheduled item instance. The same item met in later passes
		/// increments its count.
		/// </summary>
		private void AddContentPlay(ScheduledContent sc, TimeSpan length)
		{
			// Count Content Loop Times
			if (_contentPlays.ContainsKey(sc))
			{
				_contentPlays[sc]++;
			}
			else
			{
				_contentPlays.Add(sc, 1);
			}

			// Count Content Category Time
			string category = string.IsNullOrEmpty(sc.Content.CategoryTag) ? "Unknown" : sc.Content.CategoryTag;
			if (_categoryPlaytime.ContainsKey(category))
			{
				try
				{
					// The += operator can throw when the value reaches MaxValue, so overflow
					// clamps the total the same way AddToTimeSpan does.
					_categoryPlaytime[category] += length;
				}
				catch (OverflowException)
				{
					_categoryPlaytime[category] = TimeSpan.MaxValue;
				}
			}
			else
			{
				_categoryPlaytime.Add(category, length);
			}
		}

		private bool CheckEffectiveCondition(IPlayerContext context, IScheduled content)
		{
			// Content with no effective condition always counts as active.
			bool matched = true;

			// Check If Channel Replacement Condition Is Met
			var effectiveCondition = content.EffectiveCondition;
			if (effectiveCondition != null)
			{
				LiveDataContainer liveDataContainer = new LiveDataContainer(new ScheduledContentContext(context, content));
				matched = _liveDataService.LiveDataEvaluator.BooleanResult(effectiveCondition, liveDataContainer);
			}

			return matched;
		}

		private void AddContentItemRow(DataTable dailySchedule, IPlayerContext context, ScheduledContent content, ScheduledContent region, TimeSpan duration)
		{
			// Create New Row
			DataRow dataRow = dailySchedule.NewRow();
			dataRow[BookedInventoryReportDataContext.ColumnKeyPlayerName] = context.Channel.Name;
			// The template name and id are taken from the region's parent.
			dataRow[BookedInventoryReportDataContext.ColumnKeyTemplateName] = region.Parent.Name;
			dataRow[BookedInventoryReportDataContext.ColumnKeyTemplateId] = region.Parent.UniqueId;
			dataRow[BookedInventoryReportDataContext.ColumnKeyContentName] = content.Name;
			dataRow[BookedInventoryReportDataContext.ColumnKeyContentId] = content.UniqueId;
			dataRow[BookedInventoryReportDataContext.ColumnKeyContentDuration] = duration;
			dataRow[BookedInventoryReportDataContext.ColumnKeyContentCategory] = content.Content.CategoryTag;
			dataRow[BookedInventoryReportDataContext.ColumnKeyRegionName] = region.Name;
			dataRow[BookedInventoryReportDataContext.ColumnKeyRegionId] = region.UniqueId;
			// Add To Schedule
			dailySchedule.Rows.Add(dataRow);
		}
		#endregion
	}
}
