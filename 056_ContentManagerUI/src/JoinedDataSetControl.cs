/*
 * A WinForms user control that edits a joined data set (a dynamic URL, a data format and a join)
 * on three tabs. Opening the join tab looks up parsed events for the current URL and format pair
 * in a cache. On a miss it downloads the data when the format needs a URL, parses it, stores the
 * result, and passes the events' unique public field names to the join control on the UI thread.
 * Download and parse errors are also marshalled to the UI thread and shown through the join
 * control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.DynamicUrls;
using ContentManager.UI.Settings;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;
using static Logging;
using Environment = System.Environment;

namespace ContentManager.UI
{
	public class JoinedDataSetControl : UserControl
	{
		private IContainer components;
		private TabControl tabControl1;
		private TabPage urlTabPage;
		private TabPage dataFormatTabPage;
		private TabPage joinTabPage;
		private JoinControl joinControl1;
		private ContentManager.UI.Forms.DynamicUrls.DynamicUrlEditor dynamicUrlEditor1;
		private DataFormatControl dataFormatControl1;

		/// <summary>
		/// Parsed events keyed by URL and format; Tuple equality compares both items with Equals,
		/// so a hit depends on how DynamicUrl and DataFormat define equality. Entries are only
		/// added or overwritten.
		/// </summary>
		private readonly Dictionary<Tuple<DynamicUrl, DataFormat>, List<Event>> _fetchedData
    = new Dictionary<Tuple<DynamicUrl, DataFormat>, List<Event>>();
		
		public JoinedDataSetControl()
		{
			this.InitializeComponent();

			dynamicUrlEditor1.UploadSettings = new UI.Forms.DynamicUrls.UploadSettings(new ContentManager.UI.Settings.UserSettings(),new UI.Wpf.DialogFactory());
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IPlayerContext Context
		{
			get
			{
				return dataFormatControl1.Context;
			}
			// The setter feeds both child controls, while the getter reads only the format
			// control.
			set
			{
				dataFormatControl1.Context = value;
				dynamicUrlEditor1.Context = value;
      }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsDynamicUrlValid {
			get {
				return dynamicUrlEditor1.IsValid;
			}
		}
		
		public void TestUrl()
		{
			this.dynamicUrlEditor1.TestUrl();
		}
		
		public event EventHandler DynamicUrlChanged;

		void OnDynamicUrlChanged(EventArgs e)
    {
			// Copying the delegate to a local keeps a handler removed between the null check and
			// the call from causing a null reference.
			var DynamicUrlChanged = this.DynamicUrlChanged;
			if(DynamicUrlChanged == null)
				return;
			DynamicUrlChanged(this, e);
		}

		protected override void OnLoad(EventArgs e)
    {
			base.OnLoad(e);
			// Subscribing here rather than in the constructor means editor state changes before
			// the control loads raise no DynamicUrlChanged.
			dynamicUrlEditor1.StateChanged += DynamicUrlEditor1_StateChanged;
		}
		
		private void DynamicUrlEditor1_StateChanged(object sender, EventArgs e)
    {
			// Subscribers receive plain EventArgs and must cast to DynamicUrlEventArgs to read the
			// URL.
			OnDynamicUrlChanged(new DynamicUrlEventArgs(dynamicUrlEditor1.DynamicUrl));
		}
		
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public JoinedDataSet JoinedDataSet {
			get {
				// Builds a new object on each read from the child controls' current values.
				return new JoinedDataSet {
					DynamicUrl = dynamicUrlEditor1.DynamicUrl,
					DataFormat = dataFormatControl1.DataFormat,
					Join = this.joinControl1.Join,
				};
			}
			set {
				// A null value is ignored and leaves the current editors unchanged.
				if(value == null) return;
				dynamicUrlEditor1.DynamicUrl = value.DynamicUrl;
				this.dynamicUrlEditor1.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(EventListContent));
				dataFormatControl1.DataFormat = value.DataFormat;
				this.joinControl1.Join = value.Join;
				// The task is not awaited, so with the join tab selected a fetch may still be
				// running after the setter returns.
				this.CheckSelectedTabPage();
				this.dynamicUrlEditor1.Focus();
			}
		}

		public void SelectFirstTab()
		{
			this.tabControl1.SelectedTab = this.urlTabPage;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<string> MasterFieldNames { set {
			this.joinControl1.MasterFieldNames = value;
		}}

		
		/// <summary>
		/// Downloads only when the format requires a URL; otherwise the parser gets a null result
		/// and the original url is used as the cache key.
		/// </summary>
		private async Task RetrieveDataAsync(DynamicUrl url, DataFormat df)
    {
			if (df.RequiresUrl)
			{
				try
				{
					using (var downloader = new DynamicUrlDownloader(url, this.Context, Signage.Settings.DownloadService))
					{
						var result = await downloader.ExecuteAsync();
						// The control may be disposed while the download is awaited; the result is
						// then dropped.
						if (!IsDisposed && !Disposing)
						{
							await this.HandleDownloaderCompleted(result, result.DynamicUrl, df);
						}
					}
				}
				catch (Exception exc)
				{
					OnFatalError(exc.Message);
				}
				this.Update();
			}
			else
			{
				await this.HandleDownloaderCompleted(null, url, df);
			}
		}
		
		private void Downloader_FatalError(object sender, ContentManager.Util.FieldEventArgs<DynamicUrlDownloadException> e)
    {
			OnFatalError(e.Value.Message);
		}
		
		/// <summary>
		/// Called from any thread: off the UI thread it queues the message with BeginInvoke,
		/// otherwise it shows it directly.
		/// </summary>
		private void OnFatalError(String message)
    {
			if(this.IsDisposed || this.Disposing) return;
			if(InvokeRequired) {
				BeginInvoke(new Action<String>(this.InvokedDownloaderFatalError), message);
			} else {
				InvokedDownloaderFatalError(message);
			}
		}

    private void InvokedDownloaderFatalError(String message)
    {
			// Checked again because the control can be disposed before a queued call runs.
			if(this.IsDisposed || this.Disposing) return;
			this.joinControl1.ShowDetailFieldNameError("An error occurred retrieving the data:\n\n" + message);
		}

		void Downloader_Completed(object sender, ContentManager.Util.FieldEventArgs<DynamicUrlDownloadResult> e)
    {
			if(this.IsDisposed || this.Disposing) return;
			var downloadResult = e.Value;
			// Expects the download's UserState to hold the DataFormat; parsing then runs on a
			// thread-pool task.
			var dataFormat = (DataFormat)downloadResult.UserState;
			Task.Factory.StartNew(() => this.HandleDownloaderCompleted(downloadResult, downloadResult.DynamicUrl, dataFormat));
		}
		
		/// <summary>
		/// Parse failures are logged and converted to a message instead of thrown; on success the
		/// events are cached before the field names are shown.
		/// </summary>
		async Task HandleDownloaderCompleted(DynamicUrlDownloadResult downloadResult, DynamicUrl url, DataFormat dataFormat)
    {
			var errorState = false;
			String errorMessage = null;
			List<Event> data;
			try {
				var parser = DataParsing.CreateParser(dataFormat, Context, Signage.Settings.DownloadService.FileRetriever);
				data = await parser.ParsedDataFromArgsAsync(downloadResult);
			} catch(Exception e){
				Logger.Error("Parse error.", e);
				errorState = true;
				errorMessage = DataParser.ConvertErrorMessage(e);
				data = null;
			}
			if (errorState)
				OnFatalError(errorMessage);
			else {
				// For downloads the key uses the URL carried by the result, so a later FindData
				// with the editor's URL hits only if the two are equal.
				this._fetchedData[Tuple.Create(url, dataFormat)] = data;
				if(this.InvokeRequired) {
					this.BeginInvoke(new Action<List<Event>>(this.InvokedOnDownloaderCompleted), data);
				} else {
					this.InvokedOnDownloaderCompleted(data);
				}
			}
		}
		
		void InvokedOnDownloaderCompleted(List<Event> data)
    {
			this.ShowDetailFieldNames(data);
		}
		
		void ShowDetailFieldNames(IEnumerable<Event> data)
    {
			// Field names are collected across all events without duplicates.
			var ffc = Event.UniquePublicFieldNames(data);
			this.joinControl1.SetDetailFieldNames(ffc);
		}
		
		/// <summary>
		/// On the data format tab it copies the editor's URL into the format control only when they
		/// differ; on the join tab a cache hit shows names at once, and a miss first puts the join
		/// control into update mode and then fetches.
		/// </summary>
		async Task CheckSelectedTabPage()
    {
			if(this.tabControl1.SelectedTab == dataFormatTabPage){
				var df = dataFormatControl1.DynamicUrl;
				if(!dynamicUrlEditor1.DynamicUrl.Equals(df)){
					dataFormatControl1.DynamicUrl = dynamicUrlEditor1.DynamicUrl;
				}
			} else if(this.tabControl1.SelectedTab == joinTabPage){
				var data = FindData(dynamicUrlEditor1.DynamicUrl, dataFormatControl1.DataFormat);
				if(data == null){
					joinControl1.BeginUpdateDetailFieldNames();
					await this.RetrieveDataAsync(dynamicUrlEditor1.DynamicUrl, dataFormatControl1.DataFormat);
				} else {
					this.ShowDetailFieldNames(data);
				}
			}
		}
		
		/// <summary>
		/// Only the Selected action triggers a check.
		/// </summary>
		async void TabControl1_Selected(object sender, TabControlEventArgs e)
    {
			if(e.Action == TabControlAction.Selected){
				await this.CheckSelectedTabPage();
			}
		}
		
		/// <summary>
		/// Throws on a null argument; a null return means nothing is cached, which
		/// CheckSelectedTabPage takes as the cue to fetch.
		/// </summary>
		List<Event> FindData(DynamicUrl url, DataFormat dataFormat)
    {
			if(url == null)
				throw new ArgumentNullException("url");
			if(dataFormat == null)
				throw new ArgumentNullException("dataFormat");
			List<Event> events;
			this._fetchedData.TryGetValue(Tuple.Create(url, dataFormat), out events);
			return events;
		}

		internal class DynamicUrlEventArgs : EventArgs {
			public DynamicUrlEventArgs(DynamicUrl url)
      {
				this.DynamicUrl = url;
			}
			public DynamicUrl DynamicUrl { get; }
		}

		protected override void Dispose(bool disposing)
    {
			if(disposing && components != null){
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the three tab pages, each holding one child control docked to fill, and wires the
		/// tab control's Selected event; later assignments to dataFormatControl1 replace earlier
		/// ones.
		/// </summary>
		void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.urlTabPage = new System.Windows.Forms.TabPage();
			this.dynamicUrlEditor1 = new ContentManager.UI.Forms.DynamicUrls.DynamicUrlEditor();
			this.dataFormatTabPage = new System.Windows.Forms.TabPage();
			this.joinTabPage = new System.Windows.Forms.TabPage();
			this.joinControl1 = new ContentManager.UI.JoinControl();
			this.dataFormatControl1 = new ContentManager.UI.DataFormatControl();
			this.tabControl1.SuspendLayout();
			this.urlTabPage.SuspendLayout();
			this.dataFormatTabPage.SuspendLayout();
			this.joinTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.urlTabPage);
			this.tabControl1.Controls.Add(this.dataFormatTabPage);
			this.tabControl1.Controls.Add(this.joinTabPage);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(421, 384);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.TabControl1_Selected);
			// 
			// urlTabPage
			// 
			this.urlTabPage.Controls.Add(this.dynamicUrlEditor1);
			this.urlTabPage.Location = new System.Drawing.Point(4, 22);
			this.urlTabPage.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.urlTabPage.Name = "urlTabPage";
			this.urlTabPage.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.urlTabPage.Size = new System.Drawing.Size(413, 358);
			this.urlTabPage.TabIndex = 0;
			this.urlTabPage.Text = "URL";
			this.urlTabPage.UseVisualStyleBackColor = true;
			// 
			// dynamicUrlEditor1
			// 
			this.dynamicUrlEditor1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dynamicUrlEditor1.FileDialogFilter = "All Files (*.*)|*.*";
			this.dynamicUrlEditor1.Location = new System.Drawing.Point(2, 2);
			this.dynamicUrlEditor1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.dynamicUrlEditor1.Name = "dynamicUrlEditor1";
			this.dynamicUrlEditor1.Size = new System.Drawing.Size(409, 354);
			this.dynamicUrlEditor1.TabIndex = 0;
			// 
			// dataFormatTabPage
			// 
			this.dataFormatTabPage.Controls.Add(this.dataFormatControl1);
			this.dataFormatTabPage.Location = new System.Drawing.Point(4, 22);
			this.dataFormatTabPage.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.dataFormatTabPage.Name = "dataFormatTabPage";
			this.dataFormatTabPage.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.dataFormatTabPage.Size = new System.Drawing.Size(413, 358);
			this.dataFormatTabPage.TabIndex = 1;
			this.dataFormatTabPage.Text = "Data Format";
			this.dataFormatTabPage.UseVisualStyleBackColor = true;
			// 
			// dataFormatControl1
			// 
			this.dataFormatControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataFormatControl1.Location = new System.Drawing.Point(2, 2);
			this.dataFormatControl1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.dataFormatControl1.Name = "dataFormatControl1";
			this.dataFormatControl1.Size = new System.Drawing.Size(409, 354);
			this.dataFormatControl1.TabIndex = 0;
			// 
			// joinTabPage
			// 
			this.joinTabPage.Controls.Add(this.joinControl1);
			this.joinTabPage.Location = new System.Drawing.Point(4, 22);
			this.joinTabPage.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.joinTabPage.Name = "joinTabPage";
			this.joinTabPage.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.joinTabPage.Size = new System.Drawing.Size(413, 358);
			this.joinTabPage.TabIndex = 2;
			this.joinTabPage.Text = "Join";
			this.joinTabPage.UseVisualStyleBackColor = true;
			// 
			// joinControl1
			// 
			this.joinControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.joinControl1.Location = new System.Drawing.Point(2, 2);
			this.joinControl1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.joinControl1.Name = "joinControl1";
			this.joinControl1.Size = new System.Drawing.Size(409, 354);
			this.joinControl1.TabIndex = 0;
			// 
			// dataFormatControl1
			// 
			this.dataFormatControl1.AutoSize = true;
			this.dataFormatControl1.Location = new System.Drawing.Point(5, 5);
			this.dataFormatControl1.Name = "dataFormatControl1";
			this.dataFormatControl1.Size = new System.Drawing.Size(376, 24);
			this.dataFormatControl1.TabIndex = 0;
			// 
			// JoinedDataSetControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl1);
			this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.Name = "JoinedDataSetControl";
			this.Size = new System.Drawing.Size(421, 384);
			this.tabControl1.ResumeLayout(false);
			this.urlTabPage.ResumeLayout(false);
			this.dataFormatTabPage.ResumeLayout(false);
			this.dataFormatTabPage.PerformLayout();
			this.joinTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
