/*
 * Edits a list of joined data sets. The list box and `_joinedDataSets` stay in step by index, and
 * one detail control shows the selected entry. When the selection changes or the form closes, the
 * control's edited set is written back into the slot of the entry shown before. The dialog can
 * also download data when the format needs a URL, parse it into events and pass their unique
 * public field names to the control. Parsing, completion and error handling are marshalled to the
 * UI thread, and any failure shows a message box and clears those names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ContentManager.UI.Properties;
using ZalvaTro.Download.Parsers;
using static Logging;
using Signage;

namespace ContentManager.UI
{
	public class JoinedDataSetListDialog : Form
	{
		/// <summary>
		/// Chains to the private constructor first, so the detail control exists before the context
		/// is forwarded to it.
		/// </summary>
		public JoinedDataSetListDialog( IPlayerContext context ): this()
		{
			this.Context = context;
		}

		/// <summary>
		/// Index whose edits so far live only in the detail control, or -1 when nothing needs
		/// storing. It is reset to -1 before clearing or deleting, so no edit is written into a
		/// slot that is about to vanish.
		/// </summary>
		private int _previousSelectedIndex = -1;
		/// <summary>
		/// Parallel to the list box items by index. The getter returns this same list, so callers
		/// read the stored edits after the dialog closes.
		/// </summary>
		private readonly List< JoinedDataSet > _joinedDataSets = new List< JoinedDataSet >();
		/// <summary>
		/// Events from the last parse. On any failure it is replaced by an empty list.
		/// </summary>
		private List< Event > _data;
		/// <summary>
		/// Set while a download runs and cleared by DisposeDownloader.
		/// </summary>
		private DynamicUrlDownloader _downloader;

		private JoinedDataSetListDialog()
		{
			InitializeComponent();

			// Sets the form Buttons.
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;

			// Adds an event handler to the JoinedDataSet list box.
			this.dataSetListBox.SelectedIndexChanged += new EventHandler( DataSetListBox_SelectedIndexChanged );

			// Checks the controls that depend on the list box.
			this.CheckListBoxControls();
		}

		private void CheckTestButton()
		{
			this.testButton.Enabled = joinedDataSetControl1.IsDynamicUrlValid;
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		private IPlayerContext Context
		{
			// The dialog keeps no context of its own; reads and writes go straight to the detail
			// control.
			set => this.joinedDataSetControl1.Context = value;
			get => this.joinedDataSetControl1.Context;
		}

		public int Current
		{
			get => this.dataSetListBox.SelectedIndex;
		}

		private void JoinedDataSetControl1_DynamicUrlChanged( object sender, EventArgs e )
		{
			// With no selection, or an index past the list, a URL change only refreshes the test
			// button.
			if( Current >= 0 && JoinedDataSets.Count > Current )
			{
				DynamicUrl url = ((JoinedDataSetControl.DynamicUrlEventArgs)e).DynamicUrl;
				// Writes the URL into the stored entry at once, so it is kept even if the
				// control's set is not stored back later.
				JoinedDataSets[ Current ].DynamicUrl = url;
			}
			CheckTestButton();
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			// Checks that the list box is not empty.
			if( this.dataSetListBox.Items.Count > 0 )
			{
				// Selects it if it's the case.
				this.dataSetListBox.SelectedIndex = 0;
			}
			CheckTestButton();
			// Subscribed only after the first selection and the button check have run.
			this.joinedDataSetControl1.DynamicUrlChanged += JoinedDataSetControl1_DynamicUrlChanged;
		}

		public List< JoinedDataSet > JoinedDataSets
		{
			get { return this._joinedDataSets; }
			// Replaces the contents rather than the list reference, and a null value leaves the
			// dialog empty. Each item goes through AddJoinedDataSet, so the last one ends up
			// selected.
			set
			{
				this.dataSetListBox.BeginUpdate();

				this._previousSelectedIndex = -1;
				this._joinedDataSets.Clear();
				this.dataSetListBox.Items.Clear();

				if( value != null )
				{
					foreach( JoinedDataSet joinedDataSet in value )
					{
						AddJoinedDataSet( joinedDataSet );
					}
				}

				this.dataSetListBox.EndUpdate();
				this.CheckListBoxControls();
			}
		}

		private void AddJoinedDataSet( JoinedDataSet jds )
		{
			// The list and the list box hold the object returned by CopyLevel, not jds itself.
			var copy = JoinedDataSet.CopyLevel( jds );
			this._joinedDataSets.Add( copy );
			// The list box text is taken once, here, and is not refreshed when the entry is
			// edited.
			this.dataSetListBox.Items.Add( copy.ToString() );
			// Selecting the new item raises SelectedIndexChanged. That stores the previously shown
			// item from the control, then loads the new one. For example, adding three sets in
			// turn stores set 0 when set 1 is selected, and set 1 when set 2 is selected.
			this.dataSetListBox.SelectedIndex = this.dataSetListBox.Items.Count - 1;
			this.joinedDataSetControl1.SelectFirstTab();
		}

		private void DataSetListBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			// Acts only on a real change. After a delete, `_previousSelectedIndex` is -1, so
			// reselecting the same index still reloads the control.
			if( this._previousSelectedIndex != this.dataSetListBox.SelectedIndex )
			{
				StorePreviousSelectedItem();
				CheckListBoxControls();
				PopulateJoinedDataSetControl();

				this._previousSelectedIndex = this.dataSetListBox.SelectedIndex;
			}

			// Checks if no listbox item is selected (i.e. the last item was removed).
			if( this.dataSetListBox.SelectedIndex < 0 )
			{
				PopulateJoinedDataSetControl();
			}
		}

		/// <summary>
		/// Must run before the control is loaded with another entry, or the edits shown on screen
		/// are lost.
		/// </summary>
		private void StorePreviousSelectedItem()
		{
			// if a different listbox item is selected, populate the _joinedDataSets collection with the userform data. 
			if( this._previousSelectedIndex >= 0 )
			{
				JoinedDataSet joinedDataSet = this.joinedDataSetControl1.JoinedDataSet;
				this._joinedDataSets[ this._previousSelectedIndex ] = joinedDataSet;
			}
		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			// Runs whether the dialog closes with OK or Cancel.
			StorePreviousSelectedItem();

			base.OnFormClosing( e );
		}

		private void PopulateJoinedDataSetControl()
		{
			if( this.dataSetListBox.SelectedIndex >= 0 )
			{
				this.joinedDataSetControl1.Enabled = true;
				this.joinedDataSetControl1.JoinedDataSet = this._joinedDataSets[ this.dataSetListBox.SelectedIndex ];

				this.joinedDataSetControl1.Focus();
			}
			else // there are no listbox items left.
			{
				// With nothing selected, the control gets a blank set and is disabled.
				this.joinedDataSetControl1.JoinedDataSet = new JoinedDataSet();
				this.joinedDataSetControl1.Enabled = false;
			}
		}


		private void CheckListBoxControls()
		{
			// The detail control and the panel with the label share the same bounds, so only one
			// of them is shown at a time.
			if( this.dataSetListBox.Items.Count > 0 &&
				this.dataSetListBox.SelectedIndex >= 0 )
			{
				this.joinedDataSetControl1.Visible = true;
				this.noJoinsLabel.Visible = false;
				this.deleteButton.Enabled = true;
			}
			else
			{
				this.joinedDataSetControl1.Visible = false;
				this.noJoinsLabel.Visible = true;
				this.deleteButton.Enabled = false;
			}
		}

		private void NewButton_Click( object sender, EventArgs e )
		{
			// A new entry starts with a dynamic URL built with ContentFileLocal, is appended, and
			// becomes selected.
			AddJoinedDataSet( new JoinedDataSet { DynamicUrl = new DynamicUrl( DeploymentBehavior.ContentFileLocal ) } );
		}

		private void DeleteButton_Click( object sender, EventArgs e )
		{
			DeleteJoinedDataSet( this.dataSetListBox.SelectedIndex );
		}

		private void DeleteJoinedDataSet( int index )
		{
			// Clearing both indexes first means the change to -1 skips storing and only blanks the
			// control.
			this._previousSelectedIndex = -1;
			this.dataSetListBox.SelectedIndex = -1;
			this.dataSetListBox.BeginUpdate();

			this._joinedDataSets.RemoveAt( index );
			this.dataSetListBox.Items.RemoveAt( index );

			// The item after the removed one is selected, or the new last item. Example: with
			// three items, deleting index 1 selects index 1 (the old third item), deleting index 2
			// selects index 1, and deleting the only item selects -1.
			if( index < this.dataSetListBox.Items.Count )
			{
				this.dataSetListBox.SelectedIndex = index;
			}
			else
			{
				this.dataSetListBox.SelectedIndex = this.dataSetListBox.Items.Count - 1;
			}

			this.dataSetListBox.EndUpdate();
			CheckListBoxControls();
		}

		private void UpdateDataFieldGroupControl()
		{
			this.joinedDataSetControl1.MasterFieldNames = Event.UniquePublicFieldNames( this._data );
		}

		private void DisposeDownloader()
		{
			// The field is cleared before Dispose, so calls from the error path, the completion
			// path and Dispose release it once.
			if( null != this._downloader )
			{
				DynamicUrlDownloader dnld = this._downloader;
				this._downloader = null;
				dnld.Dispose();
			}
		}

		public async Task RetrieveDataAsync(DynamicUrl url, DataFormat dataFormat)
		{
			// We might not need to execute a download, if the dataFormat specification informs us
			// that it doesn't require the url.
			if (dataFormat.RequiresUrl)
			{
				// When the format needs no URL, the parser gets a null download result.
				await DownloadDataAsync(url, dataFormat);
			}
			else
			{
				// Always execute the completion handling code path.
				await HandleDownloaderCompleted(null, dataFormat);
			}
		}

		private async Task DownloadDataAsync(DynamicUrl url, DataFormat dataFormat)
		{
			try
			{
				// The URL is resolved against the context, and a null URL is passed on to the
				// downloader unchanged.
				url = url?.GetResolved(this.Context);
				if (null != url)
				{
					// We require the raw data and not to cache the data.
					url.CacheData = false;
				}

				// Held in a field so that disposing the form can release it mid-download.
				this._downloader = new DynamicUrlDownloader( url, Context, Signage.Settings.DownloadService );
				var result = await this._downloader.ExecuteAsync();

				// Only continue when the form has not been disposed in the meantime,
				// otherwise we would attempt to marshall operations to the UI thread that has gone away.
				if( !this.IsDisposed && !this.Disposing )
				{
					await this.HandleDownloaderCompleted( result, dataFormat );
				}
			}
			catch( Exception ex )
			{
				// Any exception from resolving, downloading or completion handling ends here, and
				// only its message is reported.
				OnFatalError( ex.Message );
			}
		}

		private void OnFatalError(string message)
		{
			if (!IsDisposed && !Disposing)
			{
				// BeginInvoke queues the report on the UI thread without waiting for it.
				if( this.InvokeRequired )
				{
					BeginInvoke( new Action< string >( InvokedDownloaderFatalError )
					           , new object[]
					             {
						             message
					             }
					);
				}
				else
				{
					InvokedDownloaderFatalError( message );
				}
			}
		}

		private void InvokedDownloaderFatalError(string message)
		{
			if (!IsDisposed && !Disposing)
			{
				MessageBox.Show( "An error occurred retrieving the data: " + message
				               , "Error"
				               , MessageBoxButtons.OK
				               , MessageBoxIcon.Error
				);
				// Pushing an empty list clears the master field names after an error.
				_data = new List< Event >();
				UpdateDataFieldGroupControl();
				DisposeDownloader();
			}
		}

		/// <summary>
		/// Parses the downloaded data and updates the field names, or reports the parse error.
		/// </summary>
		private async Task HandleDownloaderCompleted( DynamicUrlDownloadResult downloadResult, DataFormat dataFormat)
		{
			bool handleDataRetrievalError;
			string parserErrorMessage;
			try
			{
				_data = await DataParsing.CreateParser( dataFormat
				                                      , this.Context
				                                      , Signage.Settings.DownloadService.FileRetriever
				                                      ).ParsedDataFromArgsAsync( downloadResult );
				handleDataRetrievalError = false;
				parserErrorMessage = null;
			}
			catch( Exception exc )
			{
				// The parse error is logged, then turned into a message for the error dialog.
				Logger.Error( "Parse error.", exc );
				handleDataRetrievalError = true;
				parserErrorMessage = DataParser.ConvertErrorMessage( exc );
				_data = new List< Event >();
			}

			// The downloader is released on both outcomes before anything is reported.
			DisposeDownloader();

			if( handleDataRetrievalError )
			{
				OnFatalError( parserErrorMessage );
			}
			else
			{
				// Only on success should the actual control on the dialog be updated.
				if( this.InvokeRequired )
				{
					// Posted, not run now, so the task finishes before the field names update.
					this.BeginInvoke( new MethodInvoker( InvokedOnDownloaderCompleted ) );
				}
				else
				{
					InvokedOnDownloaderCompleted();
				}
			}
		}

		private void InvokedOnDownloaderCompleted()
		{
			UpdateDataFieldGroupControl();
		}

		/// <summary>
		/// Try to download the data url to test if it is valid.
		/// </summary>
		private void TestButton_Click( object sender, EventArgs e )
		{
			this.joinedDataSetControl1.TestUrl();
		}

		/// <summary>
		/// <inheritdoc cref="Form.Dispose(bool)"/>
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				// The downloader is released only on an explicit dispose.
				DisposeDownloader();
			}
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region WindowsDesigner

		/// <summary>
		/// Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		// ReSharper disable once FunctionComplexityOverflow
		[ SuppressMessage( "ReSharper", "GrammarMistakeInRegion" ) ]
		[ SuppressMessage( "ReSharper", "SpellCheckingInspection" ) ]
		[ SuppressMessage( "ReSharper", "InvokeAsExtensionMethod" ) ]
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JoinedDataSetListDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.dataSetListBox = new System.Windows.Forms.ListBox();
			this.newButton = new System.Windows.Forms.Button();
			this.deleteButton = new System.Windows.Forms.Button();
			this.testButton = new System.Windows.Forms.Button();
			this.joinedDataSetPanel = new System.Windows.Forms.Panel();
			this.noJoinsLabel = new System.Windows.Forms.Label();
			this.joinedDataSetControl1 = new JoinedDataSetControl();
			this.joinedDataSetPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point( 513, 512 );
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size( 75, 23 );
			this.okButton.TabIndex = 100;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point( 594, 512 );
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
			this.cancelButton.TabIndex = 101;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// dataSetListBox
			// 
			this.dataSetListBox.Anchor = ( (AnchorStyles)( ( ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ) ) ) );
			this.dataSetListBox.FormattingEnabled = true;
			this.dataSetListBox.Location = new System.Drawing.Point( 9, 10 );
			this.dataSetListBox.Margin = new Padding( 2 );
			this.dataSetListBox.Name = "dataSetListBox";
			this.dataSetListBox.Size = new System.Drawing.Size( 600, 52 );
			this.dataSetListBox.TabIndex = 0;
			// 
			// newButton
			// 
			this.newButton.Anchor = ( (AnchorStyles)( AnchorStyles.Top | AnchorStyles.Right ) );
			this.newButton.Location = new System.Drawing.Point( 613, 10 );
			this.newButton.Margin = new Padding( 2 );
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size( 56, 19 );
			this.newButton.TabIndex = 1;
			this.newButton.Text = "&New";
			this.newButton.UseVisualStyleBackColor = true;
			this.newButton.Click += new EventHandler( this.NewButton_Click );
			// 
			// deleteButton
			// 
			this.deleteButton.Anchor = ( (AnchorStyles)( AnchorStyles.Top | AnchorStyles.Right ) );
			this.deleteButton.Location = new System.Drawing.Point( 613, 34 );
			this.deleteButton.Margin = new Padding( 2 );
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size( 56, 19 );
			this.deleteButton.TabIndex = 2;
			this.deleteButton.Text = "&Delete";
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new EventHandler( this.DeleteButton_Click );
			// 
			// testButton
			// 
			this.testButton.Anchor = ( (AnchorStyles)( AnchorStyles.Bottom | AnchorStyles.Left ) );
			this.testButton.Location = new System.Drawing.Point( 9, 512 );
			this.testButton.Name = "testButton";
			this.testButton.Size = new System.Drawing.Size( 75, 23 );
			this.testButton.TabIndex = 6;
			this.testButton.Text = "&Test";
			this.testButton.UseVisualStyleBackColor = true;
			this.testButton.Click += new EventHandler( this.TestButton_Click );
			// 
			// joinedDataSetPanel
			// 
			this.joinedDataSetPanel.Anchor = ( (AnchorStyles)( AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right ) );
			this.joinedDataSetPanel.BorderStyle = BorderStyle.FixedSingle;
			this.joinedDataSetPanel.Controls.Add( this.noJoinsLabel );
			this.joinedDataSetPanel.Location = new System.Drawing.Point( 9, 70 );
			this.joinedDataSetPanel.Name = "joinedDataSetPanel";
			this.joinedDataSetPanel.Size = new System.Drawing.Size( 663, 436 );
			this.joinedDataSetPanel.TabIndex = 102;
			// 
			// noJoinsLabel
			// 
			this.noJoinsLabel.AutoSize = true;
			this.noJoinsLabel.Location = new System.Drawing.Point( 111, 185 );
			this.noJoinsLabel.Name = "noJoinsLabel";
			this.noJoinsLabel.Size = new System.Drawing.Size( 458, 13 );
			this.noJoinsLabel.TabIndex = 0;
			this.noJoinsLabel.Text = "No joined data sets have been created. Click the New button above to create a jo" +
	"ined data set.";
			// 
			// joinedDataSetControl1
			// 
			this.joinedDataSetControl1.Anchor = ( (AnchorStyles)( ( ( AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right ) ) ) );
			this.joinedDataSetControl1.Location = new System.Drawing.Point( 9, 70 );
			this.joinedDataSetControl1.Margin = new Padding( 2 );
			this.joinedDataSetControl1.Name = "joinedDataSetControl1";
			this.joinedDataSetControl1.Size = new System.Drawing.Size( 663, 436 );
			this.joinedDataSetControl1.TabIndex = 3;
			// 
			// JoinedDataSetListDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 681, 547 );
			this.Controls.Add( this.joinedDataSetControl1 );
			this.Controls.Add( this.joinedDataSetPanel );
			this.Controls.Add( this.testButton );
			this.Controls.Add( this.deleteButton );
			this.Controls.Add( this.newButton );
			this.Controls.Add( this.dataSetListBox );
			this.Controls.Add( this.cancelButton );
			this.Controls.Add( this.okButton );
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = Resources.ContentManagerClient;
			this.Name = "JoinedDataSetListDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Joined Data Sets";
			this.joinedDataSetPanel.ResumeLayout( false );
			this.joinedDataSetPanel.PerformLayout();
			this.ResumeLayout( false );

		}
		#endregion

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ListBox dataSetListBox;
		/// <summary>
		/// Added to the form's controls before the panel, so it sits in front of the label panel it
		/// overlaps.
		/// </summary>
		private JoinedDataSetControl joinedDataSetControl1;
		private System.Windows.Forms.Button newButton;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button testButton;
		private System.Windows.Forms.Panel joinedDataSetPanel;
		private System.Windows.Forms.Label noJoinsLabel;
	}
}
