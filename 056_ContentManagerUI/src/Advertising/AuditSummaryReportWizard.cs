/*
 * Runs a six-page wizard that fills a shared AuditSummaryState with selections, then turns player
 * play logs into an audit and billing summary. The summary is transformed by XSLT into a .doc file
 * and opened in Word. When new data is requested, local player machines are copied synchronously
 * first. Remote machines are fetched by one RemotePlayLogFetcher per distinct SFTP connection, and
 * a locked counter raises AllPlayLogsSynchronized when the last fetcher ends. Report building
 * always runs InitializeReportData, PostPlayLogData and SummarizeReportData in that order, filling
 * the nested serializable Company/Advertiser/Campaign/Content classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using ContentManager.UI.Forms;
using static Logging;

namespace ContentManager.UI.Advertising
{
	/// <summary>
	/// Pages, _state lists and the fetcher counter are filled once and never reset. A second
	/// Execute on the same instance appends another full set of selection items to _state.
	/// </summary>
	public class AuditSummaryReportWizard
	{
		#region Forms

		/// <summary>
		/// Each page is built on its first visit and then reused, so moving back and forth keeps
		/// the same control instance.
		/// </summary>
		protected WizardPage _advertisersPage = null;
		protected WizardPage _campaignsPage = null;
		protected WizardPage _contentPage = null;
		protected WizardPage _dateRangePage = null;
		protected WizardPage _locationsPage = null;
		protected WizardPage _screensPage = null;

		protected WizardForm _form = null;
		/// <summary>
		/// Height of the tallest content control created so far. It only grows, so the panel always
		/// fits the largest page built.
		/// </summary>
		protected int _controlHeight;
		/// <summary>
		/// Selection model shared by every page control and by the report steps. Items start
		/// selected, and the report only reads the Selected flags.
		/// </summary>
		protected AuditSummaryState _state = new AuditSummaryState();
		protected AuditSummaryReport _report = null;
		private AdvertiserDialog _parentDialog;
		private IDataProviderHelper _provider;
		/// <summary>
		/// Guards _activeFetchersCount and _failedMachines, which fetcher callbacks touch from
		/// threads other than the one that started them.
		/// </summary>
		private object _lock = new object();
		/// <summary>
		/// Number of remote fetchers still running. The decrement that reaches zero is what
		/// triggers report building.
		/// </summary>
		private int _activeFetchersCount = 0;
		/// <summary>
		/// Machines whose play logs could not be obtained. Any entry makes
		/// CheckSynchronizationResult ask before building. A single local file that fails to copy
		/// does not add its machine here.
		/// </summary>
		private List<Machine> _failedMachines;
		/// <summary>
		/// Progress window for log copying. It is created in PrintAuditReport and closed in
		/// CheckSynchronizationResult.
		/// </summary>
		private AuditSummaryPlayLogDialog _synchronizeDialog = null;

		/// <summary>
		/// Seeds every selection list in _state before the form exists, because each page control
		/// reads _state when it is created. With OK the report is printed before returning. When
		/// remote machines must be fetched, though, building happens later from fetcher callbacks,
		/// possibly after this method has already disposed the form and returned.
		/// </summary>
		public DialogResult Execute(AdvertiserDialog parentDialog, ContentManager.DataModel.Advertiser advertiser, IDataProviderHelper provider)
		{
			_parentDialog = parentDialog;
			_provider = provider;
	
			InitializeAdvertisersAndCampaigns(advertiser, provider);
			InitializeContent(provider);
			InitializeDateRange();
			InitializeLocationsAndMachines();
			
			DialogResult result = DialogResult.Cancel;

			_form = new WizardForm();
			try
			{
				_form.Text = "Audit Summary Report Selection Criteria";
				_form.NextClicked += new EventHandler(AuditReportWizardForm_NextClicked);

				// The wizard starts on the date range page. Next then walks advertisers,
				// campaigns, content, locations and screens.
				ShowDateRangePage();

                result = _form.ShowDialog();

				if (result == DialogResult.OK)
					PrintAuditReport();
			}
			finally
			{
				// Disposal happens after PrintAuditReport, so local log copying and any immediate
				// report building finish while the form still exists.
				_form.Dispose();
			}

			return result;
		}

		/// <summary>
		/// Picks the next page from the current one. If the form holds a page reached earlier and
		/// left with Back (HaveNextStored), Forth returns to it instead of rebuilding. On the
		/// screens page no branch matches, so Next adds no page here.
		/// </summary>
		protected virtual void AuditReportWizardForm_NextClicked(object sender, EventArgs e)
		{
			WizardForm wizardForm = (WizardForm) sender;

			if (wizardForm.HaveNextStored)
			{
				wizardForm.Forth();
				return;
			}

			if (wizardForm.CurrentPage == _dateRangePage)
			{
				ShowAdvertisersPage();
				return;
			}

			if (wizardForm.CurrentPage == _advertisersPage)
			{
				ShowCampaignsPage();
				return;
			}

			if (wizardForm.CurrentPage == _campaignsPage)
			{
				ShowContentPage();
				return;
			}

			if (wizardForm.CurrentPage == _contentPage)
			{
				ShowLocationsPage();
				return;
			}

			if (wizardForm.CurrentPage == _locationsPage)
			{
				ShowScreensPage();
				return;
			}
		}

		/// <summary>
		/// All six Show methods follow one pattern. Each builds its page once, creates an
		/// EntityPropertiesControl by key ("Advertisers" here), lets it Read _state and the
		/// provider, grows the panel to the tallest control, and makes the page current.
		/// </summary>
		protected void ShowAdvertisersPage()
		{
			if (_advertisersPage == null)
			{
				//Create and initialize the page
	
				_advertisersPage = new WizardPage();
				_advertisersPage.Caption = "Audit Summary Report - Select Advertisers";
				_advertisersPage.TopDescription = "Select Advertisers to Print";
				_advertisersPage.BottomDescription = "";
	
				EntityPropertiesControl epc
					= AdvertiserEntityPropertiesControlFactory.New("Advertisers", null);
	
				epc.Read(_state, _provider);
				_advertisersPage.ContentControl = epc;
	
				// Adjust the desired height
				
				_controlHeight = _controlHeight < epc.Height ? epc.Height : _controlHeight;
				_form.ContentPanelHeight = _controlHeight;
			}
			
			//Show it
			
			_form.CurrentPage = _advertisersPage;
		}
		
		/// <summary>
		/// Same build-once pattern with the "Campaigns" control. Its list holds one item per
		/// provider advertiser record.
		/// </summary>
		protected void ShowCampaignsPage()
		{
			if (_campaignsPage == null)
			{
				//Create and initialize the page
	
				_campaignsPage = new WizardPage();
				_campaignsPage.Caption = "Audit Summary Report - Select Campaigns";
				_campaignsPage.TopDescription = "Select Campaigns to include in the Report";
				_campaignsPage.BottomDescription = "";
	
				EntityPropertiesControl epc =
					AdvertiserEntityPropertiesControlFactory.New("Campaigns", null);
	
				epc.Read(_state, _provider);
				_campaignsPage.ContentControl = epc;
	
				// Adjust the desired height
				
				_controlHeight = _controlHeight < epc.Height ? epc.Height : _controlHeight;
				_form.ContentPanelHeight = _controlHeight;
			}
			
			// Show it
			
			_form.CurrentPage = _campaignsPage;
		}

		/// <summary>
		/// Same build-once pattern with the "Content" control. Its list holds only content tied to
		/// an advertiser.
		/// </summary>
		protected void ShowContentPage()
		{
			if (_contentPage == null)
			{
				// Create and initialize the page
	
				_contentPage = new WizardPage();
				_contentPage.Caption = "Audit Summary Report - Select Content";
				_contentPage.TopDescription = "Select Content to include in the Report";
				_contentPage.BottomDescription = "";
	
				EntityPropertiesControl epc =
					AdvertiserEntityPropertiesControlFactory.New("Content", null);
	
				epc.Read(_state, _provider);
				_contentPage.ContentControl = epc;
	
				// Adjust the desired height
				
				_controlHeight = _controlHeight < epc.Height ? epc.Height : _controlHeight;
				_form.ContentPanelHeight = _controlHeight;
			}
			
			// Show it
			
			_form.CurrentPage = _contentPage;
		}

		/// <summary>
		/// Same build-once pattern with the "DateRange" control. It is the first page shown, so it
		/// sets the initial panel height.
		/// </summary>
		protected void ShowDateRangePage()
		{
			if (_dateRangePage == null)
			{
				// Create and initialize the page
	
				_dateRangePage = new WizardPage();
				_dateRangePage.Caption = "Audit Summary Report - Select Date Range";
				_dateRangePage.TopDescription = "Select Date Range to include in the Report";
				_dateRangePage.BottomDescription = "";
	
				EntityPropertiesControl epc =
					AdvertiserEntityPropertiesControlFactory.New("DateRange", null);
	
				epc.Read(_state, _provider);
				_dateRangePage.ContentControl = epc;
	
				// Adjust the desired height
				
				_controlHeight = _controlHeight < epc.Height ? epc.Height : _controlHeight;
				_form.ContentPanelHeight = _controlHeight;
			}
			
			// Show it
			
			_form.CurrentPage = _dateRangePage;
		}

		/// <summary>
		/// Same build-once pattern with the "Locations" control.
		/// </summary>
		protected void ShowLocationsPage()
		{
			if (_locationsPage == null)
			{
				// Create and initialize the page
	
				_locationsPage = new WizardPage();
				_locationsPage.Caption = "Audit Summary Report - Select Locations";
				_locationsPage.TopDescription = "Select Locations to include in the Report";
				_locationsPage.BottomDescription = "";
	
				EntityPropertiesControl epc =
					AdvertiserEntityPropertiesControlFactory.New("Locations", null);
	
				epc.Read(_state, _provider);
				_locationsPage.ContentControl = epc;
	
				// Adjust the desired height
				
				_controlHeight = _controlHeight < epc.Height ? epc.Height : _controlHeight;
				_form.ContentPanelHeight = _controlHeight;
			}
			
			// Show it
			
			_form.CurrentPage = _locationsPage;
		}

		/// <summary>
		/// Same build-once pattern with the "Screens" control. Its selections decide which machines
		/// are copied and read for plays.
		/// </summary>
		protected void ShowScreensPage()
		{
			if (_screensPage == null)
			{
				// Create and initialize the page
	
				_screensPage = new WizardPage();
				_screensPage.Caption = "Audit Summary Report - Select Screens";
				_screensPage.TopDescription = "Select Screens to include in the Report";
				_screensPage.BottomDescription = "";
	
				EntityPropertiesControl epc =
					AdvertiserEntityPropertiesControlFactory.New("Screens", null);
	
				epc.Read(_state, _provider);
				_screensPage.ContentControl = epc;
	
				// Adjust the desired height
				
				_controlHeight = _controlHeight < epc.Height ? epc.Height : _controlHeight;
				_form.ContentPanelHeight = _controlHeight;
			}
			
			// Show it
			
			_form.CurrentPage = _screensPage;
		}

		/// <summary>
		/// Each provider Advertiser record acts as one campaign, so every record goes into
		/// _state.Campaigns. _state.Advertisers gets only the first record for each distinct Name.
		/// Example: records A/x, A/y and B/z give three campaign items and two advertiser items, A
		/// and B. Names are compared with case-sensitive ordinal Equals, so "Acme" and "ACME" stay
		/// separate advertisers.
		/// </summary>
		protected void InitializeAdvertisersAndCampaigns(ContentManager.DataModel.Advertiser focusAdvertiser, IDataProviderHelper provider)
		{
			List<ContentManager.DataModel.Advertiser> distinctAdvertisers = new List<ContentManager.DataModel.Advertiser>();

			foreach (ContentManager.DataModel.Advertiser advertiser in provider.Advertisers)
			{
				AuditSummarySelectionItem selectionItem = new AuditSummarySelectionItem();
				selectionItem.Active = true;
				selectionItem.Selected = true;
				selectionItem.Entity = advertiser;
				_state.Campaigns.Add(selectionItem);

				bool unique = true;

				foreach (ContentManager.DataModel.Advertiser distinctAdvertiser in distinctAdvertisers)
				{
					if (advertiser.Name.Equals(distinctAdvertiser.Name))
					{
						unique = false;
						break;
					}
				}

				if (unique)
				{
					distinctAdvertisers.Add(advertiser);
				}
			}

			// Only these first-of-name records become advertiser rows. InitializeReportData later
			// attaches campaigns to them by matching Name.
			foreach (ContentManager.DataModel.Advertiser advertiser in distinctAdvertisers)
			{
				AuditSummarySelectionItem selectionItem = new AuditSummarySelectionItem();
				selectionItem.Active = true;
				selectionItem.Selected = true;
				selectionItem.Entity = advertiser;
				_state.Advertisers.Add(selectionItem);
			}
		}

		/// <summary>
		/// Union removes items that compare equal, so content returned by both queries appears
		/// once. Only content with a non-empty Advertiser id becomes selectable, because scheduling
		/// and billing link content to campaigns through that id.
		/// </summary>
		protected void InitializeContent(IDataProviderHelper provider)
		{
			foreach (ContentManager.DataModel.Content entity in provider.FindContentItems().Union(provider.FindContentCategoryItems()))
			{
				if (!Guid.Empty.Equals(entity.Advertiser))
				{
					AuditSummarySelectionItem selectionItem = new AuditSummarySelectionItem();
					selectionItem.Active = true;
					selectionItem.Selected = true;
					selectionItem.Entity = entity;
					_state.Content.Add(selectionItem);
				}
			}
		}

		/// <summary>
		/// The exact, case-sensitive string "Calendar" selects calendar-month bounds. Any other
		/// setting value falls back to standard month bounds.
		/// </summary>
		protected void InitializeDateRange()
		{
			if (AdvertisingSettings.Default.PreferredCalendar.Equals("Calendar"))
			{
				_state.StartDate = AdvertiserUtils.CalendarMonthStart();
				_state.EndDate = AdvertiserUtils.CalendarMonthEnd();
			}
			else
			{
				_state.StartDate = AdvertiserUtils.StandardMonthStart();
				_state.EndDate = AdvertiserUtils.StandardMonthEnd();
			}
		}

		/// <summary>
		/// Only locations with at least one machine are listed, and every machine of such a
		/// location becomes a screen item. keepGoing is set on every call, so iteration visits all
		/// locations.
		/// </summary>
		protected void InitializeLocationsAndMachines()
		{
			_provider.Company.IterateLocations(
				delegate(Location location, out bool keepGoing)
				{
					if (location.Machines.FirstOrDefault() != null)
					{
						AuditSummarySelectionItem locationSelectionItem = new AuditSummarySelectionItem();
						locationSelectionItem.Active = true;
						locationSelectionItem.Selected = true;
						locationSelectionItem.Entity = location;
						_state.Locations.Add(locationSelectionItem);

						foreach (Machine machine in location.Machines)
						{
							AuditSummarySelectionItem machineSelectionItem = new AuditSummarySelectionItem();
							machineSelectionItem.Active = true;
							machineSelectionItem.Selected = true;
							machineSelectionItem.Entity = machine;
							_state.Screens.Add(machineSelectionItem);
						}
					}
					keepGoing = true;
				}
			);
		}

		#endregion Forms
		
		#region Calculations
		
		/// <summary>
		/// Raised once all play log copying has ended. PrintAuditReport subscribes the handler that
		/// leads on to BuildReport.
		/// </summary>
		private event EventHandler AllPlayLogsSynchronized;

		private void OnAllPlayLogsSynchronized()
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			EventHandler allPlayLogsSynchronized = AllPlayLogsSynchronized;
			if (allPlayLogsSynchronized != null)
			{
				allPlayLogsSynchronized(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// CheckNewData decides whether logs are copied first. With it set, the progress dialog is
		/// shown modeless over the parent and BuildReport is reached later through
		/// AllPlayLogsSynchronized.
		/// </summary>
		protected void PrintAuditReport()
		{
			if (_state.CheckNewData == true)
			{
				AllPlayLogsSynchronized += AuditSummaryReportWizard_AllPlayLogsSynchronized;

				_synchronizeDialog = new AuditSummaryPlayLogDialog();
				_synchronizeDialog.Show(_parentDialog);

				SyncPlayLogs();
			}
			else
			{
				BuildReport();
			}
		}

		/// <summary>
		/// InitializeReportData must run first because PostPlayLogData counts plays into its
		/// ActiveContent, and SummarizeReportData derives every amount from those counts. A false
		/// result from PostPlayLogData only adds the warning box; the report is still produced.
		/// </summary>
		protected void BuildReport()
		{
			// Create initial report
			InitializeReportData();
			bool postPlayLogDataResult = PostPlayLogData();
			SummarizeReportData();

			if (!postPlayLogDataResult)
			{
				MessageBox.Show(
					string.Format("The play logs contain invalid data, which may affect the accuracy of the report. " +
								  "Consult the {0} log file for more information.", UiUtil.ContentManagerAppName),
					"Problem Analyzing Play Logs", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// Load XSLT for transforming XML into HTML

			bool customXsltLoaded = false;
			XslCompiledTransform xslt = new XslCompiledTransform();
			// The first argument disables the XSLT document() function, and the second enables
			// embedded script blocks in the style sheet.
			XsltSettings settings = new XsltSettings(false, true);

			// A configured custom style sheet is tried first. If loading fails, the error is
			// logged and the embedded sheet below is used instead.
			if (!string.IsNullOrEmpty(AdvertisingSettings.Default.CustomXsltFileName))
			{
				try
				{
					xslt.Load(AdvertisingSettings.Default.CustomXsltFileName, settings, null);
					customXsltLoaded = true;
				}
				catch (Exception exc)
				{
					Logger.Error("Error while transforming XML document using custom style sheet.", exc);
				}
			}
			if (!customXsltLoaded)
			{
				// The resource name must match the embedded style sheet's manifest name exactly,
				// including namespace and case.
				XmlTextReader reader
					= new XmlTextReader(Assembly.GetExecutingAssembly().
											GetManifestResourceStream(
												"ContentManager.UI.Advertising.AuditSummaryReport.xsl"));
				xslt.Load(reader, settings, null);
			}

			// Perform transformation and print to file

			string outputPath;
			// An empty ReportsFolder setting sends reports to the user's application data folder.
			if (string.IsNullOrEmpty(AdvertisingSettings.Default.ReportsFolder))
			{
				outputPath = Paths.UserAppDataPath;
			}
			else
			{
				outputPath = AdvertisingSettings.Default.ReportsFolder;
			}
			// Quoted text is literal in a DateTime format, so the name reads
			// AuditSummaryReport-yyyyMMdd-HHmmss. Two reports in the same second share one file
			// name, and the later one overwrites the earlier.
			string reportDateTimeText = DateTime.Now.ToString("'AuditSummaryReport-'yyyyMMdd-HHmmss");
			string fileName = Path.Combine(outputPath, reportDateTimeText + ".doc");

			XmlSerializer<AuditSummaryReport> xmlSerializer = new XmlSerializer<AuditSummaryReport>();

			using (StringWriter writer = new StringWriter())
			{
				// The report is serialized to text and reloaded as an XmlDocument so the transform
				// works on a DOM. ActiveContent is skipped by its XmlIgnore attribute.
				xmlSerializer.ToTextWriter(_report, writer);
				string xml = writer.ToString();

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);

				XsltArgumentList args = new XsltArgumentList();
				// Passed in the empty namespace, so the style sheet reads it as a plain top-level
				// parameter.
				args.AddParam("includePlaybackTimes", "", _state.IncludePlaybackTimes);

				using (var output = XmlWriter.Create(fileName))
				{
					xslt.Transform(doc, args, output);
				}
			}

			// Open the report using MS Word

			try
			{
				// COM interop needs the Word arguments as object references. Documents.Add takes
				// the report file as its template, so Word shows a new document based on it rather
				// than the file itself. The arguments are template, NewTemplate false, document
				// type 0 and Visible true.
				Microsoft.Office.Interop.Word.Application word
					= new Microsoft.Office.Interop.Word.ApplicationClass();

				object name = fileName;
				object oFalse = false;
				object oZero = 0;
				object oTrue = true;
				Microsoft.Office.Interop.Word.Document document =
					word.Documents.Add(ref name, ref oFalse, ref oZero, ref oTrue);
				word.Visible = true;
				document.Activate();

				// Write debug xml file

				if (!string.IsNullOrEmpty(AdvertisingSettings.Default.ExportsFolder))
				{
					try
					{
						FileStream fs = System.IO.File.Open(
							Path.Combine(AdvertisingSettings.Default.ExportsFolder, 
								reportDateTimeText + ".xml"), FileMode.Create);
						fs.Position = 0;
						fs.SetLength(0);
						fs.Flush();

						xmlSerializer.ToStream(_report, fs);

						fs.Flush();
						fs.Close();
					}
					catch (Exception exp)
					{
						Logger.Error("Error while generating output file.", exp);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.Error("Error while generating audit summary report.", exc);
				MessageBox.Show(
					"An error occurred while the report was being generated. " +
					"Please make sure that Microsoft Word has been installed.",
					"Error Generating Report",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Copies play logs of the selected screens into the local cache. Local player machines are
		/// handled synchronously on the calling thread; remote machines are grouped by connection
		/// and handed to asynchronous fetchers. Either way, AllPlayLogsSynchronized fires once
		/// everything is done, even when nothing was selected.
		/// </summary>
		private void SyncPlayLogs()
		{
			// create list of machines
			List<Machine> machines = new List<Machine>();
			foreach (var item in _state.Screens)
			{
				if (item.Selected == true)
				{
					Machine machine = (Machine)item.Entity;
					machines.Add(machine);
				}
			}

			_failedMachines = new List<Machine>();

			_synchronizeDialog.progressBar1.Minimum = 0;
			// The maximum is the count of selected machines. Local machines add one step each as
			// they finish, and remote steps arrive per fetcher through RemoveFetcher.
			_synchronizeDialog.progressBar1.Maximum = machines.Count;
			_synchronizeDialog.progressBar1.Step = 1;
			_synchronizeDialog.progressBar1.Value = 0;

			if (machines.Count > 0)
			{
				IO.EnsureDirectoryExists(Paths.PlayLogDirectory);
			}

			Dictionary<SftpConnectionProperties, ICollection<Machine>> connPropsToMachines
				= new Dictionary<SftpConnectionProperties, ICollection<Machine>>();

			foreach (Machine machine in machines)
			{
				// Player and PlayerUpdater deployments are read straight from their profile log
				// path. Every other deployment type goes through SFTP.
				if (machine.DeploymentType == MachineDeploymentType.Player
				    || machine.DeploymentType == MachineDeploymentType.PlayerUpdater)
				{
					// For local and UNC machines, sync directly

					string deploymentPath = Deployment.ContentPlayerProfileLogPath(machine);
					_synchronizeDialog.lblMachineName.Text = machine.Name;
					_synchronizeDialog.lblMachineName.Refresh();

					try
					{
						// Only files whose names start with "Plays", in any case, are taken.
						// Errors reaching the path, whether at enumeration or later, fall to the
						// catch below and mark the whole machine failed.
						IEnumerable<string> fileNames = from x in Directory.EnumerateFiles(deploymentPath)
							where Path.GetFileName(x).StartsWith("Plays", StringComparison.OrdinalIgnoreCase)
							select x;

						string machineCacheFolder = Path.Combine(Paths.PlayLogDirectory, machine.UniqueId.ToString());
						if (fileNames.Any())
						{
							IO.EnsureDirectoryExists(machineCacheFolder);
						}

						foreach (var fileName in fileNames)
						{
							_synchronizeDialog.lblLogFileName.Text = fileName;
							_synchronizeDialog.lblLogFileName.Refresh();
							// A single file that fails to copy only changes the label. Its machine
							// is not counted as failed, and the remaining files still copy.
							if (!SynchronizeLogFile(fileName, Path.Combine(machineCacheFolder, Path.GetFileName(fileName))))
							{
								_synchronizeDialog.lblLogFileName.Text = fileName + " - Failed!";
								_synchronizeDialog.lblLogFileName.Refresh();
							}
						}
					}
					catch (Exception exc)
					{
						_synchronizeDialog.lblLogFileName.Text = "Unable to connect to " + machine.Name;
						Logger.Error("Advertising report generator was unable to connect to the machine: " + machine, exc);
						_failedMachines.Add(machine);
						// This pause blocks the calling thread for two seconds.
						Thread.Sleep(2000);
					}
					// The bar advances for failed machines too, so it still reaches its maximum
					// once all local machines are processed.
					_synchronizeDialog.progressBar1.Value++;
					_synchronizeDialog.progressBar1.Refresh();
				}
				else
				{
					// For remote machines, gather up a grouped set of SFTP connection properties and machine lists.
					// We want to reuse each SFTP connection once it has been established.

					SftpConnectionProperties sftpConnProps
						= SftpConnectionProperties.FindRemoteConnectionProperties(machine);
					// A machine without connection properties is marked failed and never advances
					// the progress bar.
					if (sftpConnProps == null)
					{
						Logger.Error("Advertising report generator was unable to connect to the machine: " + machine +
						             ". It has no valid connection properties.");
						_failedMachines.Add(machine);
					}
					else
					{
						ICollection<Machine> machinesForConnProps = null;
						// Machines whose connection properties compare equal as dictionary keys
						// share one list, and so one fetcher.
						if (!connPropsToMachines.TryGetValue(sftpConnProps, out machinesForConnProps))
						{
							machinesForConnProps = new List<Machine>();
							connPropsToMachines[sftpConnProps] = machinesForConnProps;
						}
						machinesForConnProps.Add(machine);
					}
				}
			}

			_synchronizeDialog.lblMachineName.Text = string.Empty;
			_synchronizeDialog.lblLogFileName.Text = string.Empty;

			if (connPropsToMachines.Count > 0)
			{
				// RemoveFetcher takes the same lock. A fetcher finishing on another thread
				// therefore waits until every fetcher is started and counted, and the count cannot
				// reach zero while later fetchers are still being created.
				lock (_lock)
				{
					// Create one fetcher for each distinct set of SFTP communication properties. Start each one.

					foreach (var connPropsAndMachines in connPropsToMachines)
					{
						SftpConnectionProperties sftpConnProps = connPropsAndMachines.Key;
						ICollection<Machine> assignedMachines = connPropsAndMachines.Value;

						RemotePlayLogFetcher playLogFetcher = new RemotePlayLogFetcher(
							sftpConnProps,
							assignedMachines,
							_state.StartDate,
							_state.EndDate);
						playLogFetcher.Completed += playlogFetcher_Completed;
						playLogFetcher.FatalError += playlogFetcher_FatalError;
						// The count is raised before Start, so a fetcher that finishes quickly is
						// already counted when it decrements.
						_activeFetchersCount++;

						playLogFetcher.Start();
					}
				}
			}
			else
			{
				// With no remote work the event fires synchronously. The dialog is closed and
				// BuildReport runs before SyncPlayLogs returns.
				OnAllPlayLogsSynchronized();
			}
		}

		void AuditSummaryReportWizard_AllPlayLogsSynchronized(object sender, EventArgs e)
		{
			CheckSynchronizationResult();
		}

		/// <summary>
		/// Called from a fetcher thread or the UI thread. Invoke re-enters this method on the
		/// parent dialog's thread. Choosing Cancel on the failure warning skips the report
		/// entirely.
		/// </summary>
		private void CheckSynchronizationResult()
		{
			if (_parentDialog != null && _parentDialog.InvokeRequired)
			{
				_parentDialog.Invoke(new MethodInvoker(CheckSynchronizationResult));
				return;
			}

			CloseSynchronizationDialog();

			DialogResult result = DialogResult.OK;
			if (_failedMachines.Count > 0)
			{
				result = MessageBox.Show(_parentDialog, 
					"One or more play log files could not be retrieved. This may affect the accuracy of the report.", 
					"Synchronization Failed",
					MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
			}

			if (result == DialogResult.OK)
			{
				BuildReport();
			}
		}

		/// <summary>
		/// Invoke waits for the UI thread, so the caller blocks until the bar is updated. Example:
		/// a fetcher that served three machines adds 3.
		/// </summary>
		private void UpdateSynchronizationProgress(int machines)
		{
			if (_synchronizeDialog.InvokeRequired)
			{
				_synchronizeDialog.Invoke(new Action<int>(UpdateSynchronizationProgress), machines);
				return;
			}

			_synchronizeDialog.progressBar1.Value += machines;
			_synchronizeDialog.progressBar1.Refresh();
		}

		/// <summary>
		/// The IsDisposed check makes a repeated call do nothing once the dialog is gone.
		/// </summary>
		private void CloseSynchronizationDialog()
		{
			if (_synchronizeDialog != null && !_synchronizeDialog.IsDisposed)
			{
				if (_synchronizeDialog.InvokeRequired)
				{
					_synchronizeDialog.Invoke(new MethodInvoker(CloseSynchronizationDialog));
					return;
				}

				_synchronizeDialog.Close();
				_synchronizeDialog.Dispose();
			}
		}

		/// <summary>
		/// A fatal error marks every machine of this fetcher as failed, then counts the fetcher
		/// down like a normal completion.
		/// </summary>
		void playlogFetcher_FatalError(object sender, EventArgs e)
		{
			RemotePlayLogFetcher playLogFetcher = (RemotePlayLogFetcher) sender;
			lock (_lock)
			{
				Logger.Error("Advertising report generator was unable to connect to the remote server for the machines: "
				             + String.Join(",", playLogFetcher.Machines));
				_failedMachines.AddRange(playLogFetcher.Machines);
			}
			RemoveFetcher(playLogFetcher);
		}

		void playlogFetcher_Completed(object sender, EventArgs e)
		{
			RemoveFetcher((RemotePlayLogFetcher) sender);
		}

		/// <summary>
		/// Unsubscribing both events ensures each fetcher is counted down once. If an extraction
		/// error raises FatalError before Completed, Completed then has no handler. The zero test
		/// and the event run outside the lock, and only the decrement that reaches zero raises
		/// AllPlayLogsSynchronized.
		/// </summary>
		private void RemoveFetcher(RemotePlayLogFetcher playLogFetcher)
		{
			int fetchersCount = -1;
			lock (_lock)
			{
				playLogFetcher.Completed -= playlogFetcher_Completed;
				playLogFetcher.FatalError -= playlogFetcher_FatalError;
				UpdateSynchronizationProgress(playLogFetcher.Machines.Count);
				fetchersCount = --_activeFetchersCount;
			}

			if (fetchersCount == 0)
			{
				OnAllPlayLogsSynchronized();
			}
		}

		/// <summary>
		/// Copies only when the target is missing or differs in UTC write time or length.
		/// Afterwards it stamps the target with the source's time, so an unchanged file is skipped
		/// on the next run. A missing source returns true with nothing copied; any IO error is
		/// logged and returns false.
		/// </summary>
		private bool SynchronizeLogFile(string sourceFile, string targetFile)
		{
			FileInfo sourceFileInfo = new FileInfo(sourceFile);
			FileInfo targetFileInfo = new FileInfo(targetFile);

			try
			{
				if (sourceFileInfo.Exists)
				{
					bool copyFile = true;

					if (targetFileInfo.Exists && 
					    targetFileInfo.LastWriteTimeUtc == sourceFileInfo.LastWriteTimeUtc && 
					    targetFileInfo.Length == sourceFileInfo.Length)
					{
						copyFile = false;
					}
					if (copyFile)
					{
						sourceFileInfo.CopyTo(targetFileInfo.FullName, true);
						targetFileInfo.LastWriteTimeUtc = sourceFileInfo.LastWriteTimeUtc;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error while synchronizing playlog files. Source: \"" + sourceFile + "\". Target: \"" +
				             targetFile + "\".", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds the report tree from the selected items with every counter zeroed. Campaign and
		/// content rows get their scheduled plays and cost per impression, prorated to the overlap
		/// of each campaign with the chosen date range.
		/// </summary>
		protected void InitializeReportData()
		{
			_report = new AuditSummaryReport();

			_report.Selections = new SelectionCriteria();
			_report.Selections.DateGenerated = DateTime.Now;
			_report.Selections.ReportStartDate = _state.StartDate;
			_report.Selections.ReportEndDate = _state.EndDate;

			_report.Company = new Company();
			ContentManager.DataModel.Company company = _provider.Company;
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
			// Keyed by content id. PostPlayLogData looks up content here to count plays, so
			// content missing from this map is never counted.
			_report.ActiveContent = new Dictionary<Guid, Content>();

			// Add advertisers

			foreach (AuditSummarySelectionItem advertiserItem in _state.Advertisers)
			{
				if (advertiserItem.Selected == true)
				{
					ContentManager.DataModel.Advertiser entity =
						(ContentManager.DataModel.Advertiser) advertiserItem.Entity;
					Advertiser advertiser = new Advertiser();
					advertiser.AdvertiserName = entity.Name;
					advertiser.Address1 = entity.Street1;
					advertiser.Address2 = entity.Street2;
					advertiser.City = entity.City;
					advertiser.State = entity.State;
					advertiser.ZipCode = entity.ZIP;
					advertiser.SalesRep = entity.SalesRep;
					advertiser.BillingPeriod = entity.BillingPeriod;
					advertiser.ScheduledPlays = 0;
					advertiser.GoodPlays = 0;
					advertiser.BadPlays = 0;
					advertiser.NoPlays = 0;
					advertiser.Impressions = 0;
					advertiser.PlayedPercent = 0;
					advertiser.CostPerImpression = 0;
					advertiser.GrossAmount = 0;
					advertiser.DiscountAmount = 0;
					advertiser.BillableAmount = 0;
					advertiser.Campaigns = new List<Campaign>();
					_report.Company.Advertisers.Add(advertiser);
				}
			}

			// Add campaigns

			foreach (AuditSummarySelectionItem campaignItem in _state.Campaigns)
			{
				// Each campaign item wraps a provider Advertiser record. Its UniqueId becomes
				// AdvertiserId, which later matches content through content.Advertiser.
				if (campaignItem.Selected == true)
				{
					ContentManager.DataModel.Advertiser entity =
						(ContentManager.DataModel.Advertiser) campaignItem.Entity;
					Campaign campaign = new Campaign();
					campaign.AdvertiserId = entity.UniqueId;
					campaign.CampaignName = entity.Campaign;
					campaign.CampaignCode = entity.CampaignCode;
					campaign.PricingUnit = entity.PricingUnit;
					campaign.CostPerUnit = entity.CostPerUnit;
					campaign.Discount = entity.Discount;
					campaign.QuotedPlays = entity.QuotedPlays;
					campaign.StartDate = entity.StartDate;
					campaign.EndDate = entity.EndDate;
					campaign.LastBillingDate = entity.LastBillingDate;
					// Starts as the quoted plays for the whole campaign and is prorated to the
					// date overlap further down.
					campaign.ScheduledPlays = entity.QuotedPlays;
					campaign.GoodPlays = 0;
					campaign.BadPlays = 0;
					campaign.NoPlays = 0;
					campaign.Impressions = 0;
					campaign.PlayedPercent = 0;

					if (entity.PricingUnit.Equals("Play"))
					{
						// For a per-play billing scenario, schedules and prices are per content
						// item and the entered play count and price per play is used directly.
						campaign.CostPerImpression = entity.CostPerUnit;
						campaign.GrossAmount = 0;
					}
					else
					{
						// For all other billing scenarios, what we have are the number of plays to
						// be delivered for the campaign and the price for the campaign. These numbers
						// are further divided equally between the content items of the campaign.
						campaign.CostPerImpression = 0;
						// This GrossAmount, like the zero in the Play branch, is replaced in
						// SummarizeReportData by the sum of its content items.
						campaign.GrossAmount = entity.CostPerUnit;
					}

					campaign.DiscountAmount = 0;
					campaign.BillableAmount = 0;
					campaign.OriginalContentItemCount = 0;
					campaign.ContentItems = new List<Content>();

					TimeSpan rangePeriod = campaign.EndDate - campaign.StartDate;
					// Inclusive day count: a campaign starting and ending on the same day gives 1.
					int rangeDays = rangePeriod.Days + 1;

					// The overlap with the report range uses the later start and the earlier end.
					// Example: a 28-day campaign whose last 14 days fall in the range gives uiDays
					// 14.
					DateTime uiStart = campaign.StartDate.CompareTo(_state.StartDate) > 0
					                   	? campaign.StartDate
					                   	: _state.StartDate;
					DateTime uiEnd = campaign.EndDate.CompareTo(_state.EndDate) > 0
					                 	? _state.EndDate
					                 	: campaign.EndDate;
					TimeSpan uiPeriod = uiEnd - uiStart;
					int uiDays = uiPeriod.Days + 1;
					if (uiDays < 0)
					{
						uiDays = 0;
					}

					// This variable holds plays per pricing unit. It stays 1 for "Play" or any
					// unlisted unit, so CostPerImpression then equals CostPerUnit.
					decimal costPerImpression = 1.0M;

					if (campaign.PricingUnit.Equals("Week"))
					{
						// Example: 400 quoted plays over a 28-day campaign is 400 / 4 = 100 plays
						// per week. A CostPerUnit of 50 then gives 50 / 100 = 0.5 per impression.
						costPerImpression = campaign.ScheduledPlays / (rangeDays / 7.0M);
					}
					else if (campaign.PricingUnit.Equals("Calendar Month"))
					{
						// Plays per month, using fractional months. See
						// GetCalendarMonthActiveUnits for how partial months count.
						costPerImpression = campaign.ScheduledPlays / GetCalendarMonthActiveUnits(campaign.StartDate, campaign.EndDate);
					}
					else if (campaign.PricingUnit.Equals("Full Campaign"))
					{
						// For a full campaign the unit is the whole campaign, so cost per
						// impression becomes CostPerUnit / quoted plays.
						costPerImpression = campaign.ScheduledPlays;
					}

					campaign.CostPerImpression = 
						(costPerImpression == 0.0M) ? 0.0M : campaign.CostPerUnit / costPerImpression;
					// Prorates the quoted plays to the overlap. Example: round(400 * 14 / 28) =
					// 200.
					campaign.ScheduledPlays = (int) Math.Round((campaign.ScheduledPlays * uiDays) / (decimal) rangeDays);

					// Counts every content item in _state.Content that belongs to this advertiser
					// id, selected or not.
					foreach (AuditSummarySelectionItem contentItem in _state.Content)
					{
						if (((ContentManager.DataModel.Content) contentItem.Entity).Advertiser == campaign.AdvertiserId)
						{
							campaign.OriginalContentItemCount++;
						}
					}

					if (campaign.OriginalContentItemCount > 0)
					{
						// Rounds scheduled plays down to a multiple of the content count so they
						// split evenly. Example: 200 plays and 3 items give 200 - 2 = 198.
						campaign.ScheduledPlays -= campaign.ScheduledPlays % campaign.OriginalContentItemCount;
					}

					// The campaign attaches to the first report advertiser with the same name. If
					// that name was not selected, the campaign is left out of the report.
					foreach (Advertiser advertiser in _report.Company.Advertisers)
					{
						if (advertiser.AdvertiserName.Equals(entity.Name))
						{
							advertiser.Campaigns.Add(campaign);
							break;
						}
					}
				}
			}

			// Add content

			foreach (AuditSummarySelectionItem contentItem in _state.Content)
			{
				// Each selected content item joins the first campaign whose AdvertiserId matches.
				// Content with no match stays out of ActiveContent, so its plays are ignored.
				if (contentItem.Selected == true)
				{
					ContentManager.DataModel.Content entity =
						(ContentManager.DataModel.Content) contentItem.Entity;
					Content content = new Content();
					content.ContentId = entity.UniqueId;
					content.AdvertiserId = entity.Advertiser;
					content.Name = entity.Name;
					content.ScheduledPlays = 0;
					content.GoodPlays = 0;
					content.BadPlays = 0;
					content.NoPlays = 0;
					content.Impressions = 0;
					content.PlayedPercent = 0;
					content.CostPerImpression = 0;
					content.GrossAmount = 0;
					content.DiscountAmount = 0;
					content.BillableAmount = 0;

					foreach (Advertiser advertiser in _report.Company.Advertisers)
					{
						foreach (Campaign campaign in advertiser.Campaigns)
						{
							if (campaign.AdvertiserId == content.AdvertiserId)
							{
								// An even share of the campaign's scheduled plays. Example: 198 /
								// 3 = 66.
								content.ScheduledPlays = campaign.OriginalContentItemCount == 0 ? 0 :
									(int) Math.Round((decimal) campaign.ScheduledPlays / campaign.OriginalContentItemCount);
								content.CostPerImpression = campaign.CostPerImpression;

								campaign.ContentItems.Add(content);
								// Dictionary.Add throws if a content id is already present.
								_report.ActiveContent.Add(content.ContentId, content);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each selected screen, reads the cached play log files and counts good and bad plays
		/// into ActiveContent. Start elements still waiting for an end element are carried from one
		/// file to the next. The result turns false if any file fails to parse or holds an end
		/// without a matching start.
		/// </summary>
		protected bool PostPlayLogData()
		{
			bool result = true;
			Dictionary<long, PlayLogItem> playLogItems = new Dictionary<long, PlayLogItem>();

			foreach (var item in _state.Screens)
			{
				if (item.Selected == true)
				{
					Machine machine = (Machine)item.Entity;
					// Transaction ids seen in any file of this machine, even those filtered out by
					// date. ProcessPlayLog uses it to avoid warning about ends whose start was
					// only excluded.
					var allTransactionIds = new HashSet<long>();

					// local machines
					string machineCacheFolder = Path.Combine(Paths.PlayLogDirectory, machine.UniqueId.ToString());
					if (Directory.Exists(machineCacheFolder))
					{
						foreach (var files in Directory.GetFiles(machineCacheFolder, "play*.log"))
						{
							var fileName = files;
							// The greedy ".+" makes the groups match the last eight consecutive
							// digits in the full path, read as yyyyMMdd.
							var match = _playLogFileMatcher.Match(fileName);
							bool isInDateRange = true;
							if (match.Success)
							{
								// Files dated one day outside the range are still read, since a
								// file can hold plays from neighbouring days. ProcessPlayLog then
								// filters each play by its own date.
								TimeSpan margin = TimeSpan.FromDays(1);
								DateTime startDateTime = DateTime.Parse(match.Groups[1] + "-" + match.Groups[2] + "-" + match.Groups[3]);
								var date = startDateTime.Date;
								isInDateRange = date >= _state.StartDate.Subtract(margin) && date <= _state.EndDate.Add(margin);
							}	
							else
							{
								// A file whose name holds no eight-digit date is still processed,
								// with isInDateRange left true.
								Logger.Warn("File \"" + fileName + "\" appears to be a play log file, but its name is not on standard form.");
							}

							if (isInDateRange)
							{
								// The &= keeps the result false once any file has failed.
								result &= ProcessPlayLog(fileName, playLogItems, allTransactionIds);

								// postprocessing, move all plays that has no end tag yet to the new templ.
								Dictionary<long, PlayLogItem> tempList = new Dictionary<long, PlayLogItem>();
								// Completed items are counted now. Unfinished ones move to a fresh
								// dictionary, so an end element in the next file can still
								// complete them.
								foreach (PlayLogItem playLogItem in playLogItems.Values)
								{
									if (playLogItem.Completed)
									{
										if (_report.ActiveContent.ContainsKey(playLogItem.ContentId))
										{
											Content content = _report.ActiveContent[playLogItem.ContentId];
											// Only the "On" status counts as a good play and
											// impression. Completed items with any other status
											// are dropped without being counted.
											if (playLogItem.SignStatus.Equals("On"))
											{
												content.GoodPlays++;
												content.Impressions++;
												content.AddSuccessfulPlay(playLogItem.TimePlayed);
											}
										}
									}
									else
									{
										tempList.Add(playLogItem.TransactionId, playLogItem);
									}
								}
								playLogItems = tempList;
							}
							else
							{
								Logger.Debug("Play log file \"" + fileName + "\" excluded, since it's outside the chosen range.");
							}
						}

						// move the incorrectly formatted play logs (no end tag after the last file) to the final target
						foreach (PlayLogItem playLogItem in playLogItems.Values)
						{
							if (_report.ActiveContent.ContainsKey(playLogItem.ContentId))
							{
								Content content = _report.ActiveContent[playLogItem.ContentId];
								content.BadPlays++;
							}
						}
						// Clearing keeps one machine's unfinished plays from being matched against
						// the next machine's files.
						playLogItems.Clear();
					}
				}
			}

			return result;
		}

		static private readonly Regex _playLogFileMatcher = new Regex(@".+(\d{4})(\d{2})(\d{2})", RegexOptions.Compiled);

		/// <summary>
		/// Downloads play log archives for one group of machines over a shared connection, then
		/// extracts them. It reports back through Completed or FatalError, raised on whatever
		/// thread the server uses.
		/// </summary>
		private class RemotePlayLogFetcher
		{
			private readonly ICollection<Machine> _machines;
			private RemoteDeployServer _server;
			public event EventHandler Completed;
			public event EventHandler FatalError;

			public RemotePlayLogFetcher(
				SftpConnectionProperties connProps,
				ICollection<Machine> machines,
				DateTime fromDate,
				DateTime toDate)
			{
				// The date range is widened by one day on each side, matching the one-day margin
				// used when cached files are read.
				_server = new RemoteDeployServer(machines, fromDate.AddDays(-1), toDate.AddDays(1), new LayerFactory());
				_server.ConnectionProperties = connProps;
				_server.PlayLogsDownloaded += _server_PlayLogsDownloaded;
				_server.FatalError += _server_FatalError;
				_machines = machines;
			}

			// Machines handled by this fetcher.
			public ICollection<Machine> Machines
			{
				// Returns a new list on each call, so callers cannot change the fetcher's own
				// collection.
				get { return new List<Machine>(_machines); }
			}

			// Starts the retrieval asynchronously
			public virtual void Start()
			{
				// Results arrive later through the server's PlayLogsDownloaded or FatalError
				// events.
				_server.Connect();
			}

			void _server_FatalError(object sender, FatalErrorEventArgs e)
			{
				OnFatalError(e);
			}

			private void OnFatalError(EventArgs e)
			{
				EventHandler fatalError = FatalError;
				if (fatalError != null)
				{
					fatalError(this, e);
				}
			}

			/// <summary>
			/// Extracts every archive and then raises Completed. This also happens after extraction
			/// errors, but FatalError's handler has unsubscribed Completed by then, so the fetcher
			/// is counted down once.
			/// </summary>
			void _server_PlayLogsDownloaded(object sender, RemoteDeployServer.PlayLogEventArgs e)
			{
				var playLogArchives = e.PlayLogArchives;

				// This is the same order as the ContentManager will present them.
				playLogArchives.Sort(
					(file1, file2) =>
					{
						int result = file1.NewestTime.CompareTo(file2.NewestTime);
						if (result != 0)
						{
							return result;
						}
						result = file1.OldestTime.CompareTo(file2.OldestTime);
						if (result != 0)
						{
							return result;
						}
						// Archives are ordered by newest time, then oldest time, then file name,
						// so archive contents are extracted in time order.
						return file1.FileName.CompareTo(file2.FileName);
					}
				);

				foreach (var playLogArchive in playLogArchives)
				{
					ExtractPlayLogArchive(playLogArchive.FileName);
				}

				EventHandler completed = Completed;
				if (completed != null)
				{
					completed(this, EventArgs.Empty);
				}
			}
			private void ExtractPlayLogArchive(string filePath)
			{
				try
				{
					using (ZipArchive archive = ZipFile.OpenRead(filePath))
					{
						foreach (ZipArchiveEntry entry in archive.Entries)
						{
							using (Stream source = entry.Open())
							{
								// Entries are flattened to their file name in the archive's own
								// folder. FileMode.Create overwrites an existing file of the same
								// name.
								using (Stream target = new FileStream(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(entry.FullName)), FileMode.Create, FileAccess.Write, FileShare.None))
								{
									source.CopyTo(target);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					// An error raises FatalError for this archive, and the loop in
					// _server_PlayLogsDownloaded goes on with the next one.
					Logger.Error("Unexpected error while extracting play log archive \"" + filePath + "\".", e);
					OnFatalError(EventArgs.Empty);
				}
			}

		}

		const string PlayLogFileNameRegEx = @".+(\d{4})(\d{2})(\d{2})";

		/// <summary>
		/// Reads one play log file as a flat stream of XML nodes. A PlayLogItem or PlayLogItemEnd
		/// element starts a new item, and each child's end tag copies the last text seen into a
		/// field. In-range starts are added to items, and end elements mark their start Completed.
		/// Returns false on a parse error or an end without any known start.
		/// </summary>
		protected bool ProcessPlayLog(string logFile, Dictionary<long, PlayLogItem> items, ISet<long> allIds)
		{
			bool result = true;
			string elementName;
			string elementValue = string.Empty;
			PlayLogItem item = null;

			try
			{
				StreamReader passingFileStream = File.OpenText(logFile);

				// The log file holds several top-level elements, so wrap them in a single root element

				StringBuilder passingStream = new StringBuilder("<PlayLog>");
				passingStream.Append(passingFileStream.ReadToEnd());
				passingStream.Append("</PlayLog>");

				XmlTextReader reader = new XmlTextReader(new StringReader(passingStream.ToString()));
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							elementName = reader.Name;
							if (elementName.Equals("PlayLogItem") || elementName.Equals("PlayLogItemEnd"))
							{
								item = new PlayLogItem();
								item.Completed = false;
							}
							// Reset on every element start, so an empty child leaves "" and its
							// conversion throws into the catch.
							elementValue = string.Empty;
							break;
						case XmlNodeType.Text:
							elementValue = reader.Value;
							break;
						case XmlNodeType.EndElement:
							elementName = reader.Name;
							// Fields are assigned at the child's end tag, using the text read
							// since that child began.
							if (elementName.Equals("TransactionId"))
							{
								item.TransactionId = XmlConvert.ToInt64(elementValue);
							}
							else if (elementName.Equals("AdvertiserId"))
							{
								item.AdvertiserId = new Guid(elementValue);
							}
							else if (elementName.Equals("ContentId"))
							{
								item.ContentId = new Guid(elementValue);
							}
							else if (elementName.Equals("When"))
							{
								DateTime dateTime = DateTime.Parse(elementValue);
								item.TimePlayed = dateTime;
							}
							else if (elementName.Equals("SignStatus"))
							{
								item.SignStatus = elementValue;
							}
							else if (elementName.Equals("PlayLogItem"))
							{
								// Ids are recorded before the date filter, so an end element for
								// an excluded play is not reported as missing its start.
								allIds.Add(item.TransactionId);
								// Only the calendar day is compared, so any time on the start or
								// end day counts as inside the range.
								DateTime itemDateTime = new DateTime(item.TimePlayed.Year, item.TimePlayed.Month, item.TimePlayed.Day);
								if (itemDateTime >= _state.StartDate && itemDateTime <= _state.EndDate)
								{
									// A repeated transaction id throws from Dictionary.Add. The
									// catch below turns that into false and abandons the rest of
									// the file.
									items.Add(item.TransactionId, item);
								}
								else
								{
									Logger.Debug("Transaction with ID " + item.TransactionId + " for content " + item.ContentId +
									             " has been excluded. Date played " + itemDateTime.Date.ToShortDateString() +
									             " is outside of chosen range " + _state.StartDate.ToShortDateString() + " - " +
									             _state.EndDate.ToShortDateString() + ".");
								}
							}
							else if (elementName.Equals("PlayLogItemEnd"))
							{
								PlayLogItem playLogItem;
								if (items.TryGetValue(item.TransactionId, out playLogItem))
								{
									playLogItem.Completed = true;
								}
								else if (!allIds.Contains(item.TransactionId))
								{
									Logger.Warn("Unable to find transaction start element for transaction ID " + item.TransactionId + ".");
									result = false;
								}
							}
							break;
					}
				}
			}
			catch (Exception exc)
			{
				// Items added before the failing node stay in the dictionary and are still counted
				// by PostPlayLogData.
				Logger.Error("Error while parsing play log file at \"" + logFile + "\".", exc);
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Turns play counts into percentages and amounts per content item. It sums them into
		/// campaign and advertiser totals, then drops campaigns with no date overlap and no plays,
		/// and advertisers left without campaigns.
		/// </summary>
		protected void SummarizeReportData()
		{
			// Content played below this fraction of its schedule is billed per actual impression;
			// at or above it, the full schedule is billed.
			decimal varianceThreshold = 1.0m - AdvertisingSettings.Default.AllowableVariance / 1000;

			foreach (Advertiser advertiser in _report.Company.Advertisers)
			{
				foreach (Campaign campaign in advertiser.Campaigns)
				{
					// Counts content items that have at least one good play. Fixed-price units
					// split the campaign price across these only.
					int originalContentItemCount = campaign.OriginalContentItemCount;
					foreach (Content content in campaign.ContentItems)
					{
						if (content.GoodPlays == 0)
						{
							--originalContentItemCount;
						}
					}

					decimal grossAmount = 0;
					foreach (Content content in campaign.ContentItems)
					{
						content.NoPlays = content.ScheduledPlays > content.GoodPlays ?
							content.ScheduledPlays - content.GoodPlays : 0;
						if (content.ScheduledPlays > 0)
						{
							// Example: 60 impressions of 66 scheduled gives 0.9091. With a
							// threshold of 0.95 this bills 60 * 0.5 = 30.00, while 64 impressions
							// (0.9697) would bill 66 * 0.5 = 33.00.
							content.PlayedPercent = Math.Round(content.Impressions / ((decimal) content.ScheduledPlays), 4);
							if (content.PlayedPercent < varianceThreshold)
							{
								content.GrossAmount = Math.Round(content.Impressions * content.CostPerImpression, 2);
							}
							else
							{
								content.GrossAmount = Math.Round(content.ScheduledPlays * content.CostPerImpression, 2);
							}
						}
						else
						{
							// No scheduled plays, for example after rounding down to a multiple of
							// the item count, or with no date overlap. The amount is then derived
							// from the pricing unit and the overlap instead.
							TimeSpan rangePeriod = campaign.EndDate - campaign.StartDate;
							int rangeDays = rangePeriod.Days + 1;

							DateTime uiStart = campaign.StartDate.CompareTo(_state.StartDate) > 0
							                   	? campaign.StartDate
							                   	: _state.StartDate;
							DateTime uiEnd = campaign.EndDate.CompareTo(_state.EndDate) > 0
							                 	? _state.EndDate
							                 	: campaign.EndDate;
							TimeSpan uiPeriod = uiEnd - uiStart;
							int uiDays = uiPeriod.Days + 1;
							if (uiDays < 0)
							{
								uiDays = 0;
							}

							content.PlayedPercent = 0;

							if (campaign.PricingUnit.Equals("Play"))
							{
								// Gross amount is the total the user will be billed. For per-play
								// scheduling this is the number of good plays multiplied by the
								// cost per impression.
								content.GrossAmount = Math.Round(content.GoodPlays * content.CostPerImpression, 2);
							}
							else if (campaign.PricingUnit.Equals("Week"))
							{
								// Gross amount is the total the user will be billed. To calculate this, we
								// calculate our start date (the greater of the program start date
								// and the selection box start date), and our end date (the lesser
								// of the program end date and the selection box end date, and multiply
								// by the number of units, which in this case is weeks. A week has 7
								// days, so the unit amount is the number of days divided by seven.
								decimal campaignActiveUnits = (uiDays/7.0M);
								// Example: 14 overlapping days make 2 weeks. At 50 per week that
								// is 100, split over 2 items with plays, giving 50.00 each. An
								// item with no good plays gets 0.
								decimal grossCampaignPrice = content.GoodPlays > 0 ? campaign.CostPerUnit * campaignActiveUnits : 0;

								content.GrossAmount = originalContentItemCount == 0 ? 0 : Math.Round(grossCampaignPrice / originalContentItemCount, 2);
							}
							else if (campaign.PricingUnit.Equals("Calendar Month"))
							{
								// Gross amount is the total the user will be billed. To calculate this, we
								// calculate our start date (the greater of the program start date
								// and the selection box start date), and our end date (the lesser
								// of the program end date and the selection box end date, and multiply
								// by the number of units, which in this case is months. Since we are 
								// thinking in terms of a calendar month, a partial month counts as the
								// share of that month's days that fall within the active period.
								decimal campaignActiveUnits = GetCalendarMonthActiveUnits(uiStart, uiEnd);
								// Partial months count as the share of that month's days inside
								// the overlap, from uiStart to uiEnd.
								decimal grossCampaignPrice = content.GoodPlays > 0 ? campaign.CostPerUnit * campaignActiveUnits : 0;

								content.GrossAmount = originalContentItemCount == 0 ? 0 : Math.Round(grossCampaignPrice / originalContentItemCount, 2);
							}
							else if (campaign.PricingUnit.Equals("Full Campaign"))
							{
								// Gross amount is the total the user will be billed. To calculate this, we
								// calculate our start date (the greater of the program start date
								// and the selection box start date), and our end date (the lesser
								// of the program end date and the selection box end date, and multiply
								// by the number of units, which in this case is the number of days
								// in the given range, divided by the program range.
								decimal campaignActiveUnits = (uiDays/(decimal) rangeDays);
								// Example: 14 of 28 campaign days is 0.5. A price of 1000 gives
								// 500, which over 2 items with plays is 250.00 each.
								decimal grossCampaignPrice = content.GoodPlays > 0 ? campaign.CostPerUnit * campaignActiveUnits : 0;

								content.GrossAmount = originalContentItemCount == 0 ? 0 : Math.Round(grossCampaignPrice / originalContentItemCount, 2);
							}

							// Recalculate the effective PPE as we do not use a display value here unless we know for sure that
							// the end price will be exactly what we say the PPE will be (per play).
							if (campaign.PricingUnit != "Play")
							{
								// Example: a gross of 50.00 over 40 impressions gives 1.25 per
								// impression. With no impressions it is set to 0.
								if (content.Impressions > 0)
								{
									content.CostPerImpression = Math.Round(content.GrossAmount/content.Impressions, 6);
								}
								else
								{
									content.CostPerImpression = 0;
								}
							}
						}

						// The extra 0.001 pushes exact half cents upward instead of to the even
						// cent. Example: 10.10 at 5% is 0.505, which becomes 0.51 rather than
						// 0.50.
						content.DiscountAmount = Math.Round((content.GrossAmount * campaign.Discount
															   / 100) + 0.001M, 2);
						content.BillableAmount = content.GrossAmount - content.DiscountAmount;

						campaign.GoodPlays += content.GoodPlays;
						campaign.BadPlays += content.BadPlays;
						campaign.Impressions += content.Impressions;
						grossAmount += content.GrossAmount;
						campaign.DiscountAmount += content.DiscountAmount;
					}

					// Scheduled plays not delivered, measured against impressions and never
					// negative.
					campaign.NoPlays = campaign.ScheduledPlays > campaign.Impressions ?
						campaign.ScheduledPlays - campaign.Impressions : 0;
					campaign.PlayedPercent = campaign.ScheduledPlays == 0 ? 0 :
						Math.Round(campaign.Impressions / ((decimal) campaign.ScheduledPlays), 4);
					campaign.GrossAmount = grossAmount;
					campaign.BillableAmount = campaign.GrossAmount - campaign.DiscountAmount;

					// "Play" keeps the contract price. Otherwise a single item's effective rate is
					// taken as is, or gross is divided by impressions. With no impressions, the
					// value from InitializeReportData stays.
					if (campaign.PricingUnit.Equals("Play"))
					{
						campaign.CostPerImpression = campaign.CostPerUnit;
					}
					else
					{
						if (campaign.Impressions > 0)
						{
							if (campaign.ContentItems.Count == 1)
							{
								campaign.CostPerImpression = campaign.ContentItems[0].CostPerImpression;
							}
							else
							{
								campaign.CostPerImpression = Math.Round(campaign.GrossAmount / campaign.Impressions, 6);
							}
						}
					}

					// Advertiser totals are summed here, before the date filter below, so they
					// include campaigns that filter later removes.
					advertiser.GoodPlays += campaign.GoodPlays;
					advertiser.BadPlays += campaign.BadPlays;
					advertiser.NoPlays += campaign.NoPlays;
					advertiser.Impressions += campaign.Impressions;
					advertiser.GrossAmount += campaign.GrossAmount;
					advertiser.DiscountAmount += campaign.DiscountAmount;
					advertiser.BillableAmount += campaign.BillableAmount;
				}
			}

			// Remove campaigns outside of selected date range

			foreach (Advertiser advertiser in _report.Company.Advertisers)
			{
				List<Campaign> campaigns = new List<Campaign>();
				foreach (Campaign campaign in advertiser.Campaigns)
				{
					bool campaignValid = false;
					// Overlap test with inclusive ends. A campaign outside the range still stays
					// if the logs recorded any good or bad plays for it.
					if (campaign.StartDate <= _state.EndDate && campaign.EndDate >= _state.StartDate)
					{
						campaignValid = true;
					}
					else if (campaign.GoodPlays > 0 || campaign.BadPlays > 0)
					{
						campaignValid = true;
					}

					if (campaignValid)
					{
						campaigns.Add(campaign);
					}
				}

				advertiser.Campaigns = campaigns;
			}

			// Remove advertisers with no campaigns in the current date range

			List<Advertiser> advertisers = new List<Advertiser>();
			foreach (Advertiser advertiser in _report.Company.Advertisers)
			{
				if (advertiser.Campaigns.Count > 0)
				{
					advertisers.Add(advertiser);
				}
			}
			_report.Company.Advertisers = advertisers;
		}

		/// <summary>
		/// Sums, month by month, the days of the active period in each month divided by that
		/// month's length. Example: from the 16th of a 30-day month to the 15th of the next, a
		/// 31-day month, gives 15/30 + 15/31 ≈ 0.9839.
		/// </summary>
		private decimal GetCalendarMonthActiveUnits(DateTime dtActiveStart, DateTime dtActiveEnd)
		{
			decimal campaignActiveUnits = 0;
			// Index 0 is a placeholder so a month number indexes its length directly. February
			// gets 29 when the year is divisible by 4.
			int[] days = new int[] { 0, 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

			int nYear = dtActiveStart.Year;
			int nMonth = dtActiveStart.Month;
			while (true)
			{
				DateTime rowStart = new DateTime(nYear, nMonth, 1);
				if (rowStart < dtActiveStart)
				{
					rowStart = dtActiveStart;
				}

				int nextYear = nYear;
				int nextMonth = nMonth + 1;
				if (nextMonth > 12)
				{
					nextMonth = 1;
					nextYear++;
				}
				DateTime nextMonthDate = new DateTime(nextYear, nextMonth, 1);

				DateTime rowEnd = nextMonthDate - new TimeSpan(1, 0, 0, 0);
				if (rowEnd > dtActiveEnd)
				{
					rowEnd = dtActiveEnd;
				}

				TimeSpan rowPeriod = rowEnd - rowStart;
				int rowDays = rowPeriod.Days + 1;

				int thisMonthDays = days[nMonth];
				if (nMonth == 2 && (nYear % 4 == 0))
				{
					thisMonthDays = 29;
				}

				campaignActiveUnits += (decimal) rowDays / (decimal) thisMonthDays;

				// Stops once the next month begins after the active end, so the month holding
				// dtActiveEnd is the last one counted.
				if (nextMonthDate > dtActiveEnd)
				{
					break;
				}

				nYear = nextYear;
				nMonth = nextMonth;
			}

			return campaignActiveUnits;
		}

		#endregion Calculations
		
		#region XML Storage Classes
		
		/// <summary>
		/// Root of the serialized report that the style sheet transforms. Only Selections and
		/// Company reach the XML.
		/// </summary>
		[Serializable]
		public class AuditSummaryReport
		{
			protected SelectionCriteria _selectionCriteria;
			protected Company _company;
			protected Dictionary<Guid, Content> _activeContent;

			public SelectionCriteria Selections
			{
				get { return _selectionCriteria; }
				set { _selectionCriteria = value; }
			}

			public Company Company
			{
				get { return _company; }
				set { _company = value; }
			}

			/// <summary>
			/// A Dictionary cannot be handled by XmlSerializer, so this lookup exists only in
			/// memory for PostPlayLogData.
			/// </summary>
			[XmlIgnore]
			public virtual Dictionary<Guid, Content> ActiveContent
			{
				get { return _activeContent; }
				set { _activeContent = value; }
			}
		}

		[Serializable]
		public class SelectionCriteria
		{
			protected DateTime _dateGenerated;
			protected DateTime _reportStartDate;
			protected DateTime _reportEndDate;

			public DateTime DateGenerated
			{
				get { return _dateGenerated; }
				set { _dateGenerated = value; }
			}

			public DateTime ReportStartDate
			{
				get { return _reportStartDate; }
				set { _reportStartDate = value; }
			}

			public DateTime ReportEndDate
			{
				get { return _reportEndDate; }
				set { _reportEndDate = value; }
			}
		}

		[Serializable]
		public class Company
		{
			protected string _uniqueId;
			protected string _name;
			protected string _street1;
			protected string _street2;
			protected string _street3;
			protected string _city;
			protected string _state;
			protected string _zip;
			protected string _phone;
			protected string _fax;
			protected List<Advertiser> _advertisers;

			public virtual string UniqueId
			{
				get { return _uniqueId; }
				set { _uniqueId = value; }
			}
	
			[XmlElement] // Name is special in Xml Serializer, don't remove
			public virtual string Name
			{
				get { return _name; }
				set { _name = value; }
			}
	
			public virtual string Street1
			{
				get { return _street1; }
				set { _street1 = value; }
			}
			
			public virtual string Street2
			{
				get { return _street2; }
				set { _street2 = value; }
			}
			
			public virtual string Street3
			{
				get { return _street3; }
				set { _street3 = value; }
			}
			
			public virtual string City
			{
				get { return _city; }
				set { _city = value; }
			}
			
			public virtual string State
			{
				get { return _state; }
				set { _state = value; }
			}
			
			public virtual string ZIP
			{
				get { return _zip; }
				set { _zip = value; }
			}
			
			public virtual string Phone
			{
				get { return _phone; }
				set { _phone = value; }
			}
			
			[XmlElement]
			public virtual string FAX
			{
				get { return _fax; }
				set { _fax = value; }
			}
	
			[XmlArray("Advertisers")]
			public virtual List<Advertiser> Advertisers
			{
				get { return _advertisers; }
				set { _advertisers = value; }
			}
		}

		[Serializable]
		public class Advertiser
		{
			protected string _advertiserName;
			protected string _address1;
			protected string _address2;
			protected string _city;
			protected string _state;
			protected string _zipCode;
			protected string _salesRep;
			protected string _billingPeriod;
			protected long _scheduledPlays;
			protected long _goodPlays;
			protected long _badPlays;
			protected long _noPlays;
			protected long _impressions;
			protected double _playedPercent;
			protected decimal _costPerImpression;
			protected decimal _grossAmount;
			protected decimal _discountAmount;
			protected decimal _billableAmount;
			protected List<Campaign> _campaigns;
	
			public virtual string AdvertiserName
			{
				get { return _advertiserName; }
				set { _advertiserName = value; }
			}
	
			public virtual string Address1
			{
				get { return _address1; }
				set { _address1 = value; }
			}
			
			public virtual string Address2
			{
				get { return _address2; }
				set { _address2 = value; }
			}
			
			public virtual string City
			{
				get { return _city; }
				set { _city = value; }
			}
			
			public virtual string State
			{
				get { return _state; }
				set { _state = value; }
			}
			
			public virtual string ZipCode
			{
				get { return _zipCode; }
				set { _zipCode = value; }
			}
			
			public virtual string SalesRep
			{
				get { return _salesRep; }
				set { _salesRep = value; }
			}
			
			public virtual string BillingPeriod
			{
				get { return _billingPeriod; }
				set { _billingPeriod = value; }
			}
			
			public virtual long ScheduledPlays
			{
				get { return _scheduledPlays; }
				set { _scheduledPlays = value; }
			}
			
			public virtual long GoodPlays
			{
				get { return _goodPlays; }
				set { _goodPlays = value; }
			}
			
			public virtual long BadPlays
			{
				get { return _badPlays; }
				set { _badPlays = value; }
			}
			
			public virtual long NoPlays
			{
				get { return _noPlays; }
				set { _noPlays = value; }
			}
			
			public virtual long Impressions
			{
				get { return _impressions; }
				set { _impressions = value; }
			}
			
			public virtual double PlayedPercent
			{
				get { return _playedPercent; }
				set { _playedPercent = value; }
			}
			
			public virtual decimal CostPerImpression
			{
				get { return _costPerImpression; }
				set { _costPerImpression = value; }
			}
			
			public virtual decimal GrossAmount
			{
				get { return _grossAmount; }
				set { _grossAmount = value; }
			}
			
			public virtual decimal DiscountAmount
			{
				get { return _discountAmount; }
				set { _discountAmount = value; }
			}
			
			public virtual decimal BillableAmount
			{
				get { return _billableAmount; }
				set { _billableAmount = value; }
			}
	
			[XmlArray("Campaigns")]
			public virtual List<Campaign> Campaigns
			{
				get { return _campaigns; }
				set { _campaigns = value; }
			}
		}

		/// <summary>
		/// One campaign row. AdvertiserId holds the UniqueId of the provider record the campaign
		/// came from, not an advertiser-level id.
		/// </summary>
		[Serializable]
		public class Campaign
		{
			protected Guid _advertiserId;
			protected string _campaignName;
			protected string _campaignCode;
			protected string _pricingUnit;
			protected decimal _costPerUnit;
			protected decimal _discount;
			protected long _quotedPlays;
			protected DateTime _startDate;
			protected DateTime _endDate;
			protected DateTime? _lastBillingDate;
			protected string _billingPeriod;
			protected long _scheduledPlays;
			protected long _goodPlays;
			protected long _badPlays;
			protected long _noPlays;
			protected long _impressions;
			protected decimal _playedPercent;
			protected decimal _costPerImpression;
			protected decimal _grossAmount;
			protected decimal _discountAmount;
			protected decimal _billableAmount;
			/// <summary>
			/// Number of the advertiser's content items, selected or not, counted when the report
			/// is built. Scheduled plays and fixed prices are split by it.
			/// </summary>
			protected int _originalContentItemCount;
			protected List<Content> _contentItems;

			public virtual Guid AdvertiserId
			{
				get { return _advertiserId; }
				set { _advertiserId = value; }
			}

			public virtual string CampaignName
			{
				get { return _campaignName; }
				set { _campaignName = value; }
			}
			
			public virtual string CampaignCode
			{
				get { return _campaignCode; }
				set { _campaignCode = value; }
			}
			
			public virtual string PricingUnit
			{
				get { return _pricingUnit; }
				set { _pricingUnit = value; }
			}
			
			public virtual decimal CostPerUnit
			{
				get { return _costPerUnit; }
				set { _costPerUnit = value; }
			}
			
			public virtual decimal Discount
			{
				get { return _discount; }
				set { _discount = value; }
			}
			
			public virtual long QuotedPlays
			{
				get { return _quotedPlays; }
				set { _quotedPlays = value; }
			}
			
			public virtual DateTime StartDate
			{
				get { return _startDate; }
				set { _startDate = value; }
			}
			
			public virtual DateTime EndDate
			{
				get { return _endDate; }
				set { _endDate = value; }
			}
			
			public virtual DateTime? LastBillingDate
			{
				get { return _lastBillingDate; }
				set { _lastBillingDate = value; }
			}
			
			public virtual string BillingPeriod
			{
				get { return _billingPeriod; }
				set { _billingPeriod = value; }
			}
			
			public virtual long ScheduledPlays
			{
				get { return _scheduledPlays; }
				set { _scheduledPlays = value; }
			}
			
			public virtual long GoodPlays
			{
				get { return _goodPlays; }
				set { _goodPlays = value; }
			}
			
			public virtual long BadPlays
			{
				get { return _badPlays; }
				set { _badPlays = value; }
			}
			
			public virtual long NoPlays
			{
				get { return _noPlays; }
				set { _noPlays = value; }
			}
			
			public virtual long Impressions
			{
				get { return _impressions; }
				set { _impressions = value; }
			}
			
			public virtual decimal PlayedPercent
			{
				get { return _playedPercent; }
				set { _playedPercent = value; }
			}
			
			public virtual decimal CostPerImpression
			{
				get { return _costPerImpression; }
				set { _costPerImpression = value; }
			}
			
			public virtual decimal GrossAmount
			{
				get { return _grossAmount; }
				set { _grossAmount = value; }
			}
			
			public virtual decimal DiscountAmount
			{
				get { return _discountAmount; }
				set { _discountAmount = value; }
			}
			
			public virtual decimal BillableAmount
			{
				get { return _billableAmount; }
				set { _billableAmount = value; }
			}
			
			public virtual int OriginalContentItemCount
			{
				get { return _originalContentItemCount; }
				set { _originalContentItemCount = value; }
			}
	
			[XmlArray("ContentItems")]
			public virtual List<Content> ContentItems
			{
				get { return _contentItems; }
				set { _contentItems = value; }
			}
		}

		[Serializable]
		public class Content
		{
			protected Guid _contentId;
			protected Guid _advertiserId;
			protected string _name;
			protected long _scheduledPlays;
			protected long _goodPlays;
			protected long _badPlays;
			protected long _noPlays;
			protected long _impressions;
			protected decimal _playedPercent;
			protected decimal _costPerImpression;
			protected decimal _grossAmount;
			protected decimal _discountAmount;
			protected decimal _billableAmount;

			[XmlElement]
			public virtual Guid ContentId
			{
				get { return _contentId; }
				set { _contentId = value; }
			}

			/// <summary>
			/// Used only to match content to campaigns, so it is left out of the XML.
			/// </summary>
			[XmlIgnore]
			public virtual Guid AdvertiserId
			{
				get { return _advertiserId; }
				set { _advertiserId = value; }
			}
	
			[XmlElement] // Has to not be a 'name' in Serialization world
			public virtual string Name
			{
				get { return _name; }
				set { _name = value; }
			}
			
			public virtual long ScheduledPlays
			{
				get { return _scheduledPlays; }
				set { _scheduledPlays = value; }
			}
			
			public virtual long GoodPlays
			{
				get { return _goodPlays; }
				set { _goodPlays = value; }
			}
			
			public virtual long BadPlays
			{
				get { return _badPlays; }
				set { _badPlays = value; }
			}
			
			public virtual long NoPlays
			{
				get { return _noPlays; }
				set { _noPlays = value; }
			}
			
			public virtual long Impressions
			{
				get { return _impressions; }
				set { _impressions = value; }
			}
			
			public virtual decimal PlayedPercent
			{
				get { return _playedPercent; }
				set { _playedPercent = value; }
			}
			
			public virtual decimal CostPerImpression
			{
				get { return _costPerImpression; }
				set { _costPerImpression = value; }
			}
			
			public virtual decimal GrossAmount
			{
				get { return _grossAmount; }
				set { _grossAmount = value; }
			}
			
			public virtual decimal DiscountAmount
			{
				get { return _discountAmount; }
				set { _discountAmount = value; }
			}
			
			public virtual decimal BillableAmount
			{
				get { return _billableAmount; }
				set { _billableAmount = value; }
			}

			/// <summary>
			/// Filled from PostPlayLogData for each good play. The style sheet can list these times
			/// when includePlaybackTimes is set.
			/// </summary>
			private List<DateTime> _successfulPlaybackTimes = new List<DateTime>();

			public List<DateTime> SuccessfulPlaybackTimes
			{
				get
				{
					// Sorts the list in place on every read, so serialized output is in time order
					// no matter how plays were added.
					_successfulPlaybackTimes.Sort();
					return _successfulPlaybackTimes;
				}

				set { _successfulPlaybackTimes = value; }
			}

			public virtual void AddSuccessfulPlay(DateTime time)
			{
				_successfulPlaybackTimes.Add(time);
			}
		}

		/// <summary>
		/// One parsed play start or end from a log file. It is used only while counting and never
		/// serialized.
		/// </summary>
		public class PlayLogItem
		{
			protected long _transactionId;
			protected Guid _advertiserId;
			protected Guid _contentId;
			protected DateTime _timePlayed;
			protected string _signStatus;
			protected bool _completed;
	
			public virtual long TransactionId
			{
				get { return _transactionId; }
				set { _transactionId = value; }
			}
	
			public virtual Guid AdvertiserId
			{
				get { return _advertiserId; }
				set { _advertiserId = value; }
			}
			
			public virtual Guid ContentId
			{
				get { return _contentId; }
				set { _contentId = value; }
			}
			
			public virtual DateTime TimePlayed
			{
				get { return _timePlayed; }
				set { _timePlayed = value; }
			}
			
			public virtual string SignStatus
			{
				get { return _signStatus; }
				set { _signStatus = value; }
			}
			
			/// <summary>
			/// Set only when a matching PlayLogItemEnd is seen, in the same file or a later one for
			/// the same machine.
			/// </summary>
			public virtual bool Completed
			{
				get { return _completed; }
				set { _completed = value; }
			}
		}
		
		#endregion Xml Storage Classes
	}
}
