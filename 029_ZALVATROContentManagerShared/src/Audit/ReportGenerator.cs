/*
 * Builds an audit summary report file from scheduling data and device play logs.
 * InitializeReportData turns the state's company, advertisers and content into the report model
 * kept in _report, with one campaign per advertiser record and an ActiveContent lookup by content
 * ID. PostPlayLogData then reads each machine's play logs and counts good and bad plays onto that
 * content. SummarizeReportData computes billing amounts, rolls totals up to campaigns and
 * advertisers, and prunes empty ones. BuildReport runs these steps in that order and writes the
 * model as XML or through an embedded XSLT for Html and Word, reporting progress, errors and
 * cancellable warnings through events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using ZALVATRO.ContentManagerShared.Audit.Report;
using Advertiser = ZALVATRO.ContentManagerShared.Audit.Report.Advertiser;
using Campaign = ZALVATRO.ContentManagerShared.Audit.Report.Campaign;
using Content = ZALVATRO.ContentManagerShared.Audit.Report.Content;
using PlayLogItem = ZALVATRO.ContentManagerShared.Audit.Report.PlayLogItem;

namespace ZALVATRO.ContentManagerShared.Audit
{
    public class ReportGenerator
    {
        /// <summary>
        /// Report model rebuilt by each InitializeReportData call and then changed in place by
        /// PostPlayLogData and SummarizeReportData, so those two must not run before it, and two
        /// builds on one instance share it.
        /// </summary>
        private AuditSummaryReport _report;

        /// <summary>
        /// Unanchored and matched against the full path: the greedy prefix makes the groups capture
        /// the last run of eight digits anywhere in it, read as four year, two month and two day
        /// digits.
        /// </summary>
        private const string PlayLogFileNameRegEx = @".+(\d{4})(\d{2})(\d{2})";

        private static readonly Regex _playLogFileMatcher = new Regex(PlayLogFileNameRegEx, RegexOptions.Compiled);

        /// <summary>
        /// Word and any unlisted type get ".doc".
        /// </summary>
        private string GetFileExtension(DocumentType docType)
        {
            switch (docType) {
                case DocumentType.Html:
                    return ".html";

                case DocumentType.Xml:
                    return ".xml";

                default:
                    return ".doc";
            }
        }

        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// Handlers may set Cancel on the args; OnWarn returns it and BuildReport then stops with
        /// null.
        /// </summary>
        public event EventHandler<WarnEventArgs> Warn;
        /// <summary>
        /// Reports 10 after initialization, per-machine steps up to 80 while reading logs, and 100
        /// once the file is written.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// Returns the full path of the written file, or null when a warning is cancelled, the
        /// stylesheet resource is missing, or writing the XML form fails. Other exceptions, such as
        /// from loading the stylesheet or running the transform, leave this method uncaught.
        /// </summary>
        public string BuildReport(AuditSummaryState state, string documentFolder)
        {
            DocumentType documentType = state.DocumentType;

            // Must come first: both later steps read and change the model it creates.
            InitializeReportData(state);
            OnProgress(10);

            // The same folder is the root of the per-machine play log folders and the output
            // folder.
            if (String.IsNullOrEmpty(documentFolder)) {
                documentFolder = Paths.UserAppDataPath;
            }

            // False means at least one included log held malformed or orphaned data.
            bool isValid = PostPlayLogData(state, documentFolder);

            // Runs before the warning check, so if the handler cancels, this work is discarded.
            SummarizeReportData(state);

            // With no Warn subscriber OnWarn returns false, so invalid data only blocks the report
            // when a handler sets Cancel.
            if (!isValid && OnWarn(
                new Exception("The play logs contain invalid data, which may affect the accuracy of the report. Consult the log file for more information."))) {
                return null;
            }

            bool useCustomXslt = false;
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            // Disables the XSLT document() function and enables embedded script blocks in the
            // stylesheet.
            XsltSettings settings = new XsltSettings(false, true);

            string xsltLocation = null;

            if (!String.IsNullOrEmpty(xsltLocation)) {
                try {
                    xslTransform.Load(xsltLocation, settings, null);
                    useCustomXslt = true;
                } catch (Exception xsltEx) {
                    Logging.Logger.Error("Error while transforming XML document using custom style sheet: " + xsltLocation, xsltEx);
                    OnError(new Exception("Error while transforming XML document using custom style sheet: " + xsltLocation, xsltEx));

                    return null;
                }
            }

            if (!useCustomXslt) {
                // The Xml type loads no stylesheet; its output is the serialized model itself.
                if (documentType == DocumentType.Word || documentType == DocumentType.Html) {
                    // Resource names are the assembly's simple name plus "Audit.Html.xslt" or
                    // "Audit.Word.xslt", so the stylesheets must be embedded under that root.
                    Assembly thisAssembly = Assembly.GetExecutingAssembly();
                    string defaultNamespace = thisAssembly.GetName().Name;

                    Stream reportStylesheet =
                        thisAssembly.GetManifestResourceStream(defaultNamespace + "." + (documentType == DocumentType.Html ? "Audit.Html.xslt" : "Audit.Word.xslt"));

                    if (reportStylesheet == null) {
                        OnError(new Exception("Unable to find stylesheet for report in assembly."));
                        return null;
                    }

                    xslTransform.Load(new XmlTextReader(reportStylesheet), settings, null);
                }
            }

            // Local time to the second; two builds in the same second into the same folder produce
            // the same file name, and the later write replaces the earlier file.
            string baseName = DateTime.Now.ToString("'AuditSummaryReport-'yyyyMMdd-HHmmss");

            string reportFileName = Path.Combine(documentFolder, baseName + GetFileExtension(documentType));

            XmlSerializer<AuditSummaryReport> serializer = new XmlSerializer<AuditSummaryReport>();

            // The model is serialized to text, parsed into an XmlDocument as the transform input,
            // and transformed straight into the output file; includePlaybackTimes goes in as a
            // stylesheet parameter in no namespace.
            if (documentType == DocumentType.Word || documentType == DocumentType.Html) {
                using (StringWriter swriter = new StringWriter()) {
                    serializer.ToTextWriter(_report, swriter);

                    string xml = swriter.ToString();

                    XmlDocument tempDoc = new XmlDocument();
                    tempDoc.LoadXml(xml);

                    XsltArgumentList arguments = new XsltArgumentList();

                    arguments.AddParam("includePlaybackTimes", "", state.IncludePlaybackTimes);

                    // XmlWriter.Create creates or overwrites the file; failures here are not
                    // caught and leave BuildReport as exceptions.
                    using (XmlWriter writer = XmlWriter.Create(reportFileName)) {
                        xslTransform.Transform(tempDoc, arguments, writer);
                    }
                }
            }

            // Among the output writes, only this branch catches failures, reporting them through
            // Error and returning null.
            if (documentType == DocumentType.Xml) {
                try {
                    FileStream outStream = File.Open(reportFileName, FileMode.Create);

                    outStream.Position = 0;
                    outStream.SetLength(0);
                    outStream.Flush();

                    serializer.ToStream(_report, outStream);

                    outStream.Flush();
                    outStream.Close();
                } catch (Exception ex) {
                    Logging.Logger.Error("Error while generating output file.", ex);
                    OnError(new Exception("Error while generating output file.", ex));
                    return null;
                }
            }

            OnProgress(100);

            return reportFileName;
        }

        /// <summary>
        /// Returns false when any parsed log held malformed or orphaned data. Progress climbs from
        /// 10 toward 80 in equal steps per machine: with 4 machines the step is 70/4 = 17.5 and the
        /// reported values are 27, 45, 62 and 80 after truncation to int; with one machine it jumps
        /// to 80, and with none only the final 80 is reported.
        /// </summary>
        protected bool PostPlayLogData(AuditSummaryState state, string documentFolder)
        {
            const Single minProgress = 10;
            const Single maxProgress = 70;

            Single progress = minProgress;
            Single step = maxProgress;

            if (state.Machines.Count > 1) {
                step /= state.Machines.Count;
            }

            bool isValid = true;

            // Holds started transactions of the current file only; it is cleared after every file,
            // so a start and its end must lie in the same file to count as a good play.
            Dictionary<long, PlayLogItem> items = new Dictionary<long, PlayLogItem>();

            foreach (Machine machine in state.Machines) {
                // Each machine's logs live in a subfolder named by its UniqueId; a machine without
                // one contributes nothing but still advances progress.
                string deviceFolder = Path.Combine(documentFolder, machine.UniqueId.ToString());

                if (Directory.Exists(deviceFolder)) {
                    string[] playLogFiles = Directory.GetFiles(deviceFolder, "play*.log");

                    // Collects every start ID seen on this machine, in range or not, across all
                    // its files, so an end whose start was dropped by date or read from an earlier
                    // file is not treated as orphaned.
                    HashSet<long> allIdsOnMachine = new HashSet<long>();

                    foreach (string logFile in playLogFiles) {
                        Match fileNameMatch = _playLogFileMatcher.Match(logFile);

                        bool includeFile = true;

                        // A file is read only when its name date lies from one day before
                        // StartDate to one day after EndDate; entries inside are still filtered by
                        // their own date in ProcessPlayLog.
                        if (fileNameMatch.Success) {
                            TimeSpan timeAllowance = TimeSpan.FromDays(1);
                            DateTime dateTimePlayed = DateTime.Parse(fileNameMatch.Groups[1]?.ToString() + "-" + fileNameMatch.Groups[2] + "-" + fileNameMatch.Groups[3]);

                            if ((dateTimePlayed >= (state.StartDate.Subtract(timeAllowance)) && dateTimePlayed <= (state.EndDate.Add(timeAllowance))) == false) {
                                includeFile = false;
                            }
                        } else {
                            Logging.Logger.Warn("File \"" + logFile + "\" appears to be a play log file, but its name is not on standard form.");
                        }

                        if (includeFile) {
                            // The &= keeps the result false once any file fails.
                            isValid &= ProcessPlayLog(state, logFile, items, allIdsOnMachine);

                            Dictionary<long, PlayLogItem> openItems = new Dictionary<long, PlayLogItem>();

                            // Completed transactions whose SignStatus is "On" add one good play
                            // and one impression to their content; completed ones with any other
                            // status count as neither good nor bad, and content missing from
                            // ActiveContent is skipped.
                            foreach (PlayLogItem item in items.Values) {
                                if (item.Completed) {
                                    if (_report.ActiveContent.ContainsKey(item.ContentId)) {
                                        Content c = _report.ActiveContent[item.ContentId];
                                        if (item.SignStatus.Equals("On")) {
                                            c.GoodPlays++;
                                            c.Impressions++;

                                            c.AddSuccessfulPlay(item.TimePlayed);
                                        }
                                    }
                                } else {
                                    openItems.Add(item.TransactionId, item);
                                }
                            }

                            // What remains in items are starts that had no end in this file.
                            items = openItems;
                        } else {
                            Logging.Logger.Debug("Play log file \"" + logFile + "\" excluded, since it's outside the chosen range.");
                        }

                        // Each still-open transaction counts as a bad play; for an excluded file
                        // items is already empty, so nothing is counted.
                        foreach (PlayLogItem item in items.Values) {
                            if (_report.ActiveContent.ContainsKey(item.ContentId)) {
                                _report.ActiveContent[item.ContentId].BadPlays++;
                            }
                        }

                        // Clearing here is why open transactions never carry into the next file.
                        items.Clear();
                    }
                }

                progress += step;
                OnProgress((int)progress);
            }

            OnProgress(80);

            return isValid;
        }

        /// <summary>
        /// The file is a sequence of elements without a single root, so its text is wrapped in a
        /// PlayLog element before parsing. The reader walks it as a stream: a PlayLogItem or
        /// PlayLogItemEnd start tag begins a fresh item, text is held in value, and each closing
        /// field tag copies value into that item. Returns false on an orphaned end or on any parse
        /// or conversion error, which stops reading the file; items added before the error stay in
        /// the dictionary.
        /// </summary>
        protected bool ProcessPlayLog(AuditSummaryState state, string logFile, Dictionary<long, PlayLogItem> items, ISet<long> allIds)
        {
            bool returnCode = true;

            string thisElement;
            string value = String.Empty;

            PlayLogItem item = null;

            try {
                StringBuilder sb = new StringBuilder("<PlayLog>");

                using (StreamReader readInData = File.OpenText(logFile)) {
                    sb.Append(readInData.ReadToEnd());
                }

                sb.Append("</PlayLog>");

                XmlTextReader reader = new XmlTextReader(new StringReader(sb.ToString()));

                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            thisElement = reader.Name;
                            if (thisElement.Equals("PlayLogItem") || thisElement.Equals("PlayLogItemEnd")) {
                                item = new PlayLogItem();
                                item.Completed = false;
                            }
                            // Reset so an empty element does not inherit the previous element's
                            // text.
                            value = String.Empty;
                            break;
                        case XmlNodeType.Text:
                            value = reader.Value;
                            break;
                        case XmlNodeType.EndElement:
                            thisElement = reader.Name;
                            if (thisElement.Equals("TransactionId")) {
                                // A missing or non-numeric ID throws here and ends parsing of the
                                // file through the catch.
                                item.TransactionId = XmlConvert.ToInt64(value);
                            } else if (thisElement.Equals("AdvertiserId")) {
                                item.AdvertiserId = new Guid(value);
                            } else if (thisElement.Equals("ContentId")) {
                                item.ContentId = new Guid(value);
                            } else if (thisElement.Equals("When")) {
                                DateTime timePlayed = DateTime.Parse(value);

                                item.TimePlayed = timePlayed;
                            } else if (thisElement.Equals("SignStatus")) {
                                item.SignStatus = value;
                            } else if (thisElement.Equals("PlayLogItem")) {
                                allIds.Add(item.TransactionId);

                                // Drops the time of day so the range test is by calendar date; a
                                // play at any hour on EndDate's day is included when EndDate
                                // itself is at midnight.
                                DateTime datePlayed = new DateTime(item.TimePlayed.Year, item.TimePlayed.Month, item.TimePlayed.Day);

                                if (datePlayed >= state.StartDate && datePlayed <= state.EndDate) {
                                    // A repeated start ID within the file makes Add throw, which
                                    // ends parsing of this file and returns false.
                                    items.Add(item.TransactionId, item);
                                } else {
                                    Logging.Logger.Debug("Transaction with ID " + item.TransactionId + " for content " + item.ContentId +
                                        " has been excluded. Date played " + datePlayed.Date.ToShortDateString() + " is outside of chosen range "
                                            + state.StartDate.ToShortDateString() + " - " + state.EndDate.ToShortDateString() + ".");
                                }
                            } else if (thisElement.Equals("PlayLogItemEnd")) {
                                // An end marks the matching open start as completed; it is only an
                                // error when its ID was never started on this machine.
                                PlayLogItem startItem;

                                if (items.TryGetValue(item.TransactionId, out startItem)) {
                                    startItem.Completed = true;
                                } else if (!allIds.Contains(item.TransactionId)) {
                                    Logging.Logger.Warn("Unable to find transaction start element for transaction ID " + item.TransactionId + ".");
                                    returnCode = false;
                                }
                            }
                            break;
                    }
                }
            } catch (Exception ex) {
                Logging.Logger.Error("Error while parsing play log file at \"" + logFile + "\".", ex);
                returnCode = false;
            }

            return returnCode;
        }

        /// <summary>
        /// Turns play counts into billing figures per content, sums them into each campaign and
        /// advertiser, then drops campaigns and advertisers that do not belong in the report.
        /// Content with scheduled plays is billed per impression; content without scheduled plays
        /// is billed by its campaign's pricing unit, prorated to the campaign days inside the
        /// report window.
        /// </summary>
        protected void SummarizeReportData(AuditSummaryState state)
        {
            decimal GrossRoundingMargin = 5.00m;
            // A 5% margin gives 0.95: content that reached at least 95% of its scheduled plays is
            // billed for all of them. With 100 scheduled, 96 impressions give 0.96 and bill 100 ×
            // CostPerImpression; 90 give 0.90 and bill 90 × CostPerImpression.
            decimal FullPlayMargin = 1.0m - GrossRoundingMargin / 100.0m;

            foreach (Advertiser advertiser in _report.Company.Advertisers) {
                foreach(Campaign campaign in advertiser.Campaigns) {
                    // Items with no good plays do not share in unit-priced amounts: a campaign
                    // with three items, one never played, splits among two.
                    int activeContentItemCount = campaign.OriginalContentItemCount;
                    foreach (Content content in campaign.ContentItems) {
                        if (content.GoodPlays == 0) {
                            activeContentItemCount--;
                        }
                    }

                    decimal campaignGrossAmount = 0;
                    foreach (Content content in campaign.ContentItems) {
                        // Scheduled plays that did not become good plays, never below zero.
                        content.NoPlays = content.ScheduledPlays > content.GoodPlays ? content.ScheduledPlays - content.GoodPlays : 0;

                        if (content.ScheduledPlays > 0) {
                            content.PlayedPercent = Math.Round(Convert.ToDecimal(content.Impressions) / Convert.ToDecimal(content.ScheduledPlays), 4);

                            if (content.PlayedPercent < FullPlayMargin) {
                                content.GrossAmount = Math.Round(Convert.ToDecimal(content.Impressions) * content.CostPerImpression, 2);
                            } else {
                                content.GrossAmount = Math.Round(Convert.ToDecimal(content.ScheduledPlays) * content.CostPerImpression, 2);
                            }
                        } else {
                            // Both spans count inclusive days; when campaign and report window do
                            // not overlap the active span is negative and is clamped to zero days.
                            TimeSpan campaignSpan = campaign.EndDate - campaign.StartDate;
                            int campaignDurationInDays = campaignSpan.Days + 1;

                            DateTime activeStart = campaign.StartDate.CompareTo(state.StartDate) > 0 ? campaign.StartDate : state.StartDate;
                            DateTime activeEnd = campaign.EndDate.CompareTo(state.EndDate) > 0 ? state.EndDate : campaign.EndDate;

                            TimeSpan activeSpan = activeEnd - activeStart;
                            int activeDurationInDays = activeSpan.Days + 1;
                            if (activeDurationInDays < 0) {
                                activeDurationInDays = 0;
                            }

                            content.PlayedPercent = 0;

                            // Each unit-priced case bills only content with good plays and divides
                            // the prorated unit cost among active items. Week example: 14 active
                            // days give 14/7 = 2 units; at CostPerUnit 100 with two active items
                            // each gets 200/2 = 100. Full Campaign uses the share of campaign days
                            // inside the window, so 15 of 30 days bills half. Any other unit
                            // leaves GrossAmount unchanged.
                            switch (campaign.PricingUnit) {
                                case "Play":
                                    content.GrossAmount = Math.Round(Convert.ToDecimal(content.GoodPlays) * content.CostPerImpression, 2);
                                    break;

                                case "Week":
                                    decimal unitsFactor = Convert.ToDecimal(activeDurationInDays) / Convert.ToDecimal(7.0);
                                    decimal activeUnitsAmount = content.GoodPlays > 0 ? campaign.CostPerUnit * unitsFactor : 0;
                                    content.GrossAmount = (activeContentItemCount == 0) ? 0 : Math.Round(activeUnitsAmount / Convert.ToDecimal(activeContentItemCount), 2);
                                    break;

                                case "Calendar Month":
                                    unitsFactor = GetCalendarMonthActiveUnits(activeStart, activeEnd);
                                    activeUnitsAmount = content.GoodPlays > 0 ? campaign.CostPerUnit * unitsFactor : 0;
                                    content.GrossAmount = (activeContentItemCount == 0) ? 0 : Math.Round(activeUnitsAmount / Convert.ToDecimal(activeContentItemCount), 2);
                                    break;

                                case "Full Campaign":
                                    unitsFactor = Convert.ToDecimal(activeDurationInDays) / Convert.ToDecimal(campaignDurationInDays);
                                    activeUnitsAmount = content.GoodPlays > 0 ? campaign.CostPerUnit * unitsFactor : 0;
                                    content.GrossAmount = (activeContentItemCount == 0) ? 0 : Math.Round(activeUnitsAmount / Convert.ToDecimal(activeContentItemCount), 2);
                                    break;
                            }

                            // For unit pricing the per-impression cost is derived back from the
                            // gross, rounded to six places, and is zero without impressions.
                            if (!campaign.PricingUnit.Equals("Play")) {
                                if (content.Impressions > 0) {
                                    content.CostPerImpression = Math.Round(content.GrossAmount / content.Impressions, 6);
                                } else {
                                    content.CostPerImpression = 0;
                                }
                            }
                        }

                        // The added 0.001 sends an exact half cent upward, which the default
                        // round-half-to-even of Math.Round would otherwise send to the even cent:
                        // a 10% discount on 10.05 is 1.005, becoming 1.006 and rounding to 1.01
                        // instead of 1.00.
                        content.DiscountAmount = Math.Round((content.GrossAmount * campaign.Discount) / 100 + 0.001m, 2);
                        content.BillableAmount = (content.GrossAmount - content.DiscountAmount);

                        campaign.GoodPlays += content.GoodPlays;
                        campaign.BadPlays += content.BadPlays;
                        campaign.Impressions += content.Impressions;
                        campaignGrossAmount += content.GrossAmount;
                        campaign.DiscountAmount += content.DiscountAmount;
                    }

                    // Campaign no-plays compare its summed impressions with its own ScheduledPlays
                    // rather than summing content no-plays.
                    campaign.NoPlays = campaign.ScheduledPlays > campaign.Impressions ?
                        campaign.ScheduledPlays - campaign.Impressions : 0;

                    campaign.PlayedPercent = (campaign.ScheduledPlays == 0) ? 0.0m :
                        Math.Round(Convert.ToDecimal(campaign.Impressions) / Convert.ToDecimal(campaign.ScheduledPlays), 4);

                    campaign.GrossAmount = campaignGrossAmount;
                    campaign.BillableAmount = campaign.GrossAmount - campaign.DiscountAmount;

                    // Play campaigns keep their unit cost as impression cost; otherwise a single
                    // item's own figure is reused and several items get the campaign average,
                    // while zero impressions leave the value set in InitializeReportData.
                    if (campaign.PricingUnit.Equals("Play")) {
                        campaign.CostPerImpression = campaign.CostPerUnit;
                    } else if (campaign.Impressions > 0) {
                        if (campaign.ContentItems.Count == 1) {
                            campaign.CostPerImpression = campaign.ContentItems[0].CostPerImpression;
                        } else {
                            campaign.CostPerImpression = Math.Round(campaign.GrossAmount / Convert.ToDecimal(campaign.Impressions), 6);
                        }
                    }

                    // Totals are added before the pruning below, so advertiser totals still
                    // include campaigns removed later.
                    advertiser.GoodPlays += campaign.GoodPlays;
                    advertiser.BadPlays += campaign.BadPlays;
                    advertiser.NoPlays += campaign.NoPlays;
                    advertiser.Impressions += campaign.Impressions;
                    advertiser.GrossAmount += campaign.GrossAmount;
                    advertiser.DiscountAmount += campaign.DiscountAmount;
                    advertiser.BillableAmount += campaign.BillableAmount;
                }
            }

            //Remove campaigns outside the chosen time window, unless the campaign has impressions (maintained for invoicing purposes).

            foreach (Advertiser advertiser in _report.Company.Advertisers) {

                List<Campaign> campaigns = new List<Campaign>();

                // A campaign stays if its dates overlap the report window, boundaries inclusive,
                // or if it recorded any good or bad plays.
                foreach (Campaign campaign in advertiser.Campaigns) {
                    bool include = false;

                    if(campaign.StartDate <= state.EndDate && campaign.EndDate >= state.StartDate) {
                        include = true;
                    } else if(campaign.GoodPlays > 0 || campaign.BadPlays > 0) {
                        include = true;
                    }

                    if (include) {
                        campaigns.Add(campaign);
                    }
                }

                advertiser.Campaigns = campaigns;
            }

            //Remove advertisers that have no remaining campaigns.

            List<Advertiser> advertisers = new List<Advertiser>();

            foreach (var advertiser in _report.Company.Advertisers) {
                if(advertiser.Campaigns.Count > 0) {
                    advertisers.Add(advertiser);
                }
            }

            _report.Company.Advertisers = advertisers;
        }

        /// <summary>
        /// Each data-model advertiser yields both a report advertiser and one campaign built from
        /// its campaign fields; campaigns attach to the first report advertiser with the same name.
        /// Scheduled plays and per-impression cost are prorated to the report window here, and each
        /// content item is attached to the first campaign with its advertiser ID and registered in
        /// ActiveContent, which PostPlayLogData looks up by content ID. Content with no matching
        /// campaign is left out, so its plays are never counted.
        /// </summary>
        protected void InitializeReportData(AuditSummaryState state)
        {
            _report = new AuditSummaryReport();

            _report.Selections = new SelectionCriteria();
            _report.Selections.DateGenerated = DateTime.Now;
            _report.Selections.ReportStartDate = state.StartDate;
            _report.Selections.ReportEndDate = state.EndDate;

            _report.Company = new ZALVATRO.ContentManagerShared.Audit.Report.Company();

            ContentManager.DataModel.Company company = state.Company;

            _report.Company.UniqueId = company.UniqueId.ToString();
            _report.Company.Name = company.Name;
            _report.Company.Street1 = company.Street1;
            _report.Company.Street2 = company.Street2;
            _report.Company.Street3 = company.Street3;
            _report.Company.City = company.City;
            _report.Company.State = company.State;
            _report.Company.ZIP = company.ZIP;
            _report.Company.Phone = company.Phone;
            _report.Company.FAX = company.FAX;

            _report.Company.Advertisers = new List<Advertiser>();

            _report.ActiveContent = new Dictionary<Guid, Content>();

            foreach (ContentManager.DataModel.Advertiser advertiser in state.Advertisers) {
                Advertiser newAdvertiser = new Advertiser();

                newAdvertiser.AdvertiserName = advertiser.Name;

                newAdvertiser.Address1 = advertiser.Street1;
                newAdvertiser.Address2 = advertiser.Street2;

                newAdvertiser.City = advertiser.City;
                newAdvertiser.State = advertiser.State;
                newAdvertiser.ZipCode = advertiser.ZIP;

                newAdvertiser.SalesRep = advertiser.SalesRep;

                newAdvertiser.BillingPeriod = advertiser.BillingPeriod;

                newAdvertiser.ScheduledPlays = 0;
                newAdvertiser.GoodPlays = 0;
                newAdvertiser.BadPlays = 0;
                newAdvertiser.NoPlays = 0;
                newAdvertiser.Impressions = 0;
                newAdvertiser.PlayedPercent = 0;
                newAdvertiser.CostPerImpression = 0;
                newAdvertiser.GrossAmount = 0;
                newAdvertiser.DiscountAmount = 0;
                newAdvertiser.BillableAmount = 0;

                newAdvertiser.Campaigns = new List<Campaign>();

                _report.Company.Advertisers.Add(newAdvertiser);
            }

            foreach (ContentManager.DataModel.Advertiser advertiser in state.Advertisers) {
                Campaign newCampaign = new Campaign();

                newCampaign.AdvertiserId = advertiser.UniqueId;

                newCampaign.CampaignName = advertiser.Campaign;
                newCampaign.CampaignCode = advertiser.CampaignCode;

                newCampaign.PricingUnit = advertiser.PricingUnit;
                newCampaign.CostPerUnit = advertiser.CostPerUnit;
                newCampaign.Discount = advertiser.Discount;

                newCampaign.QuotedPlays = advertiser.QuotedPlays;

                newCampaign.StartDate = advertiser.StartDate;
                newCampaign.EndDate = advertiser.EndDate;

                newCampaign.LastBillingDate = advertiser.LastBillingDate;

                newCampaign.ScheduledPlays = advertiser.QuotedPlays;

                newCampaign.GoodPlays = 0;
                newCampaign.BadPlays = 0;
                newCampaign.NoPlays = 0;
                newCampaign.Impressions = 0;
                newCampaign.PlayedPercent = 0;

                if (advertiser.PricingUnit.Equals("Play")) {
                    newCampaign.CostPerImpression = advertiser.CostPerUnit;
                    newCampaign.GrossAmount = 0;
                } else {
                    newCampaign.CostPerImpression = 0;
                    newCampaign.GrossAmount = advertiser.CostPerUnit;
                }

                newCampaign.DiscountAmount = 0;
                newCampaign.BillableAmount = 0;

                newCampaign.OriginalContentItemCount = 0;

                newCampaign.ContentItems = new List<Content>();

                TimeSpan campaignDuration = newCampaign.EndDate - newCampaign.StartDate;
                int campaignDurationInDays = campaignDuration.Days + 1;

                // Overlap of campaign and report window; no overlap clamps to zero days, which
                // gives zero scheduled plays below.
                DateTime activeStart = (newCampaign.StartDate.CompareTo(state.StartDate) > 0) ? newCampaign.StartDate : state.StartDate;
                DateTime activeEnd = (newCampaign.EndDate.CompareTo(state.EndDate) > 0) ? state.EndDate : newCampaign.EndDate;

                TimeSpan durationInWindow = activeEnd - activeStart;
                int durationInWindowInDays = durationInWindow.Days + 1;
                if (durationInWindowInDays < 0) {
                    durationInWindowInDays = 0;
                }

                // playCount is scheduled plays per pricing unit, so CostPerImpression is cost per
                // unit divided by plays per unit. Week example: 700 quoted plays over a 28-day
                // campaign is 175 per week, and CostPerUnit 350 gives 2. Play and any unlisted
                // unit keep playCount 1, so the unit cost is the impression cost; a zero count
                // yields zero.
                decimal playCount = 1.0m;

                if (newCampaign.PricingUnit.Equals("Week")) {
                    playCount = Convert.ToDecimal(newCampaign.ScheduledPlays) / (Convert.ToDecimal(campaignDurationInDays) / 7);
                } else if (newCampaign.PricingUnit.Equals("Calendar Month")) {
                    playCount = Convert.ToDecimal(newCampaign.ScheduledPlays) / GetCalendarMonthActiveUnits(newCampaign.StartDate, newCampaign.EndDate);
                } else if (newCampaign.PricingUnit.Equals("Full Campaign")) {
                    playCount = Convert.ToDecimal(newCampaign.ScheduledPlays);
                }

                newCampaign.CostPerImpression = (playCount == 0.0m) ? 0.0m : newCampaign.CostPerUnit / playCount;

                // Quoted plays prorated to the days inside the window: 700 plays with 14 of 28
                // days inside gives 350.
                newCampaign.ScheduledPlays = Convert.ToInt32(Math.Round(Convert.ToDecimal(newCampaign.ScheduledPlays * durationInWindowInDays) / Convert.ToDecimal(campaignDurationInDays)));

                foreach (ContentManager.DataModel.Content content in state.Items) {
                    if (content.Advertiser == newCampaign.AdvertiserId) {
                        newCampaign.OriginalContentItemCount++;
                    }
                }

                if (newCampaign.OriginalContentItemCount > 0) {
                    // Rounds down to a multiple of the content count so every item gets an equal
                    // whole share: 350 with 3 items becomes 348, then 116 each below.
                    newCampaign.ScheduledPlays -= newCampaign.ScheduledPlays % newCampaign.OriginalContentItemCount;
                }

                foreach (Advertiser a in _report.Company.Advertisers) {
                    if (a.AdvertiserName.Equals(advertiser.Name)) {
                        a.Campaigns.Add(newCampaign);
                        break;
                    }
                }
            }

            // Every content item starts with zero counts; scheduled plays and impression cost come
            // from its campaign.
            foreach (ContentManager.DataModel.Content content in state.Items) {
                Content newContent = new Content();

                newContent.ContentId = content.UniqueId;
                newContent.AdvertiserId = content.Advertiser;
                newContent.Name = content.Name;

                newContent.ScheduledPlays = 0;
                newContent.GoodPlays = 0;
                newContent.BadPlays = 0;
                newContent.NoPlays = 0;
                newContent.Impressions = 0;
                newContent.PlayedPercent = 0;
                newContent.CostPerImpression = 0;
                newContent.GrossAmount = 0;
                newContent.DiscountAmount = 0;
                newContent.BillableAmount = 0;

                foreach (Advertiser a in _report.Company.Advertisers) {
                    foreach (Campaign c in a.Campaigns) {
                        if (c.AdvertiserId == newContent.AdvertiserId) {
                            newContent.ScheduledPlays = (c.OriginalContentItemCount == 0) ? 0 :
                                Convert.ToInt32(Math.Round(Convert.ToDecimal(c.ScheduledPlays) / Convert.ToDecimal(c.OriginalContentItemCount)));
                            newContent.CostPerImpression = c.CostPerImpression;
                            c.ContentItems.Add(newContent);
                            // A content ID already present makes Add throw, ending the build.
                            _report.ActiveContent.Add(newContent.ContentId, newContent);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts calendar-month units between two dates as the sum, for each month touched, of
        /// covered days over days in that month. From the 16th of a 31-day month through the end of
        /// the following 30-day month gives 16/31 + 30/30 ≈ 1.516. The loop ends after the month
        /// containing dtActiveEnd; February counts 29 days in every year divisible by 4.
        /// </summary>
        decimal GetCalendarMonthActiveUnits(DateTime dtActiveStart, DateTime dtActiveEnd)
        {
            decimal result = 0m;
            // Index 0 is padding so month numbers 1 to 12 index directly.
            int[] monthDays = { 0, 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            int year = dtActiveStart.Year;
            int month = dtActiveStart.Month;
            while (true) {
                DateTime dtThisMonthStart = new DateTime(year, month, 1);
                if (dtThisMonthStart < dtActiveStart) {
                    dtThisMonthStart = dtActiveStart;
                }

                int nextMonthYear = year;
                int nextMonth = month + 1;
                if (nextMonth > 12) {
                    nextMonth = 1;
                    nextMonthYear++;
                }
                DateTime dtNextMonthStart = new DateTime(nextMonthYear, nextMonth, 1);

                DateTime dtThisMonthEnd = dtNextMonthStart - new TimeSpan(1, 0, 0, 0);
                if (dtThisMonthEnd > dtActiveEnd) {
                    dtThisMonthEnd = dtActiveEnd;
                }
                TimeSpan spanMonthParts = dtThisMonthEnd - dtThisMonthStart;
                int partsThisMonth = spanMonthParts.Days + 1;

                int monthLength = monthDays[month];
                if (month == 2 && ((year % 4) == 0)) {
                    monthLength = 29;
                }

                result += ((decimal)partsThisMonth / (decimal)monthLength);

                // Stops once the next month begins after the end date.
                if (dtNextMonthStart > dtActiveEnd) {
                    break;
                } else {
                    year = nextMonthYear;
                    month = nextMonth;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between check
        /// and call cannot cause a null invocation.
        /// </summary>
        private void OnError(Exception ex)
        {
            EventHandler<ErrorEventArgs> handler = Error;

            if (handler != null) {
                handler(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Returns false when no handler is attached, so a warning alone never stops a build.
        /// </summary>
        private bool OnWarn(Exception ex)
        {
            EventHandler<WarnEventArgs> handler = Warn;

            bool cancel = false;

            if (handler != null) {
                WarnEventArgs e = new WarnEventArgs(ex);

                handler(this, e);

                cancel = e.Cancel;
            }

            return cancel;
        }

        private void OnProgress(int progress)
        {
            EventHandler<ProgressEventArgs> handler = Progress;

            if (handler != null) {
                handler(this, new ProgressEventArgs(progress));
            }
        }
    }
}
