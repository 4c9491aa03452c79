using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;
using Signage;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net.Cache;
using System.Text;
using System.Windows.Forms;

namespace ContentManager.UI.DynamicUrls
{
    /// <summary>
    /// Presents a form to test a dynamic URL. Once shown, the URL will be sent and if a response is obtained, it will appear in a text box.
    /// </summary>
    public class TestDynamicUrlDialog
        : Form
    {
        #region Constants - Private

        /// <summary>
        /// Upper bound, in characters, for both the reader loop output and the text placed in the
        /// response box; 8 * 1024 = 8192.
        /// </summary>
        private const int Capacity = 8 * 1024;

        #endregion


        #region Fields - Private

        /// <summary>
        /// Set only by the Completed handler, so a failed or cancelled request leaves Successful
        /// false.
        /// </summary>
        private bool _successful;

        private DynamicUrlDownloader _downloader;
        private readonly System.Threading.CancellationTokenSource _cancellation = new System.Threading.CancellationTokenSource();
        private DynamicUrl _dynamicUrl;

        readonly IPlayerContext _context;
        IContainer components;
        
        GroupBox groupBox1;
        Button cancelButton;
        Label statusLabel;
        TextBox responseTextBox;
        Label responseLabel;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes an instance of the <see cref="TestDynamicUrlDialog"/> class.
        /// </summary>
        private TestDynamicUrlDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TestDynamicUrlDialog"/> class.
        /// </summary>
        public TestDynamicUrlDialog( IPlayerContext context )
        {
            InitializeComponent();

            _context = context;
        }

        #endregion


        #region Properties - Public

        /// <summary>
        /// Gets or sets the single dynamic URL to test.
        /// </summary>
        public DynamicUrl DynamicUrl
        {
            get { return _dynamicUrl; }
            set { _dynamicUrl = value; }
        }
        
        /// <summary>
        /// Gets or sets any object associated with the dialog.
        /// </summary>
        public object UserData
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the file types the address's editor browses for.
        /// </summary>
        public string FileDialogFilter { get; set; }

        #endregion


        #region Methods - Public

        /// <summary>
        /// Runs once from OnLoad so that the form handle exists before any downloader event calls
        /// SetStatus or SetResponse.
        /// </summary>
        private void Execute()
        {
            DynamicUrl dynamicUrl = DynamicUrlUtil.GetResolved( _dynamicUrl, _context );

            // Handlers are attached before ExecuteAsync so an early Connected or FatalError event
            // is not missed.
            _downloader = new DynamicUrlDownloader( dynamicUrl, _context, Signage.Settings.DownloadService );
            _downloader.Connected += Downloader_Connected;
            _downloader.Progress += Downloader_Progress;
            _downloader.Completed += Downloader_Completed;
            _downloader.FatalError += Downloader_FatalError;
            _downloader.ExecuteAsync(_cancellation.Token);
        }

        /// <summary>
        /// The field is cleared before Dispose so CancelButton_Click never reaches a downloader
        /// that is being disposed.
        /// </summary>
        private void DisposeDownloader()
        {
            if ( _downloader != null )
            {
                DynamicUrlDownloader downloader = _downloader;
                _downloader = null;
                downloader.Dispose();
            }

            // SetStatus skips the label once the form is disposing, so during Dispose this status
            // is normally not shown.
            SetStatus( "Sending request." );
        }


        private void Downloader_Connected( object sender, EventArgs e )
        {
            SetStatus( "Connected." );
        }

        private void Downloader_Progress( object sender, DynamicUrlDownloaderProgressEventArgs e )
        {
            string status = "Processing response.";
            // A Total of zero or less means the length is unknown, so only the generic message is
            // shown.
            if ( e.Total > 0 )
                status += " Reading byte " + e.Current + " of " + e.Total + ".";

            SetStatus( status );
        }

        private void Downloader_Completed( object sender, FieldEventArgs<DynamicUrlDownloadResult> e )
        {
            _successful = true;

            SetStatus( "Request completed successfully. Response is below." );

            StringBuilder responseBuilder = new StringBuilder();
            DynamicUrlDownloadResult result = e.Value;

            // A row reader takes precedence; the stream is only read when there is no reader.
            if ( result.Reader != null )
            {
                bool truncated = false;
                // The truncated flag is checked after Read, so one extra row is consumed after the
                // limit before the loop exits.
                while ( result.Reader.Read() && !truncated )
                {
                    for ( int i = 0; i < result.Reader.FieldCount; i++ )
                    {
                        string name = result.Reader.GetName( i );
                        object value = result.Reader.GetValue( i );
                        // Database nulls arrive as DBNull, not null, and are shown as the text
                        // that DBNull.ToString gives.
                        string valueText = value == null ? string.Empty : value.ToString();
                        responseBuilder.AppendLine( "[" + name + "] = \"" + valueText + "\"" );
                    }

                    // Bail out after 8k in case the 'dynamic' URL is a static image file.
                    if ( responseBuilder.Length > Capacity )
                    {
                        truncated = true;
                        responseBuilder.Append( "..." );
                        SetStatus( "Request completed successfully. Truncated response is below." );
                    }
                }
            }
            else if ( result.Stream != null )
            {
                bool processed = false;

                // Check if the stream contains non-printable characters and parse according 
                // to the stream's encoding if possible.
                if ( result.Stream.CanSeek && result.Stream.Length > 1 )
                {
                    // Reads the second byte and then rewinds to zero so the chosen StreamReader
                    // starts at the beginning.
                    result.Stream.Position = 1;
                    ushort nextByte = ( ushort ) result.Stream.ReadByte();
                    result.Stream.Position = 0;

                    // The second byte of a Unicode string is 0 if it's ASCII.
                    if ( nextByte == 0 )
                    {
                        // Disposing the reader also closes result.Stream, so the stream cannot be
                        // read again after this.
                        using ( StreamReader reader = new StreamReader( result.Stream, Encoding.Unicode ) )
                        {
                            responseBuilder.Append( reader.ReadToEnd() );
                            processed = true;
                        }
                    }
                }

                // Best effort read from the stream in the current or default encoding.
                if ( !processed )
                {
                    // StreamReader defaults to UTF-8 and switches if it detects a byte order mark.
                    using ( StreamReader reader = new StreamReader( result.Stream ) )
                    {
                        responseBuilder.Append( reader.ReadToEnd() );
                        processed = true;
                    }
                }
            }

            FieldEventArgs<StringBuilder> args = new FieldEventArgs<StringBuilder>( responseBuilder );
            try
            {
                // Handlers may change or replace args.Value; a throwing handler has its message
                // prepended rather than closing the dialog.
                OnResponseReceived( args );
            }
            catch ( Exception exception )
            {
                responseBuilder.Insert( 0, "Error processing response: " + exception.Message + Environment.NewLine );
            }

            // A handler that sets Value to null gets an empty response box.
            string response = args.Value == null ? string.Empty : args.Value.ToString();
            SetResponse( response );            
        }

        private void Downloader_FatalError( object sender, FieldEventArgs<DynamicUrlDownloadException> e )
        {
            SetStatus( "Request failed. See message below." );
            // Only the exception message is shown; the status label and response box are the only
            // failure output.
            SetResponse( e.Value.Message );
        }

        #endregion


        #region Events - Public

        /// <summary>
        /// Occurs after the response has been obtained and before it is shown in the dialog.
        /// </summary>
        public event EventHandler<FieldEventArgs<StringBuilder>> ResponseReceived;

        /// <summary>
        /// Raises the <see cref="ResponseReceived"/> event.
        /// </summary>
        /// <param name="e">A <see cref="FieldEventArgs{T}"/> that contains event data.</param>
        protected virtual void OnResponseReceived( FieldEventArgs<StringBuilder> e )
        {
            ResponseReceived?.Invoke( this, e );
        }

        #endregion


        #region Methods - Private

        /// <summary>
        /// Displays a string on the dialog's response text box.
        /// </summary>
        /// <param name="value">A <see cref="string"/> to display.</param>
        private void SetResponse( string value )
        {
            // Downloader events may arrive after the dialog has closed; this guard drops updates
            // for a closed form or one without a handle.
            if ( !IsDisposed && !Disposing && IsHandleCreated )
            {
                if ( InvokeRequired )
                {
                    // BeginInvoke queues the call to the UI thread without waiting, so the worker
                    // never blocks on the form.
                    BeginInvoke( new Action<string>( SetResponse ), value );
                    return;
                }

                // A further cap at Capacity, needed because the stream path is not truncated while
                // reading.
                responseTextBox.Text = value?.Substring( 0, Math.Min( value.Length, Capacity ) );
            }
        }

        /// <summary>
        /// Displays a string on the dialog's status label.
        /// </summary>
        /// <param name="value">A <see cref="string"/> to display.</param>
        private void SetStatus( string value )
        {
            if ( !IsDisposed && !Disposing && IsHandleCreated )
            {
                if ( InvokeRequired )
                {
                    BeginInvoke( new Action<string>( SetStatus ), value );
                    return;
                }

                statusLabel.Text = "Status: " + value;
                // Update forces a repaint so the status shows while the UI thread is busy.
                statusLabel.Update();
            }
        }

        #endregion


        #region Properties - Public

        /// <summary>
        /// Gets a <see cref="bool"/> indicating if the dynamic URL was able to process a response successfully.
        /// </summary>
        public bool Successful
        {
            get { return _successful; }
        }

        #endregion


        #region Methods - Protected

        /// <summary>
        /// Raises the <see cref="Form.Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains event data.</param>
        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );

            Execute();

            cancelButton.Focus();
            Update();
        }

        #endregion


        #region Methods - Event Handlers

        /// <summary>
        /// This button is also the Close button; cancelling stops the request, and the form then
        /// closes through its DialogResult.
        /// </summary>
        private void CancelButton_Click( object sender, EventArgs e )
        {
            if ( _downloader != null )
                _cancellation.Cancel();
        }

        private void ResponseTextBox_KeyDown( object sender, KeyEventArgs e )
        {
            Forms.UiUtil.TextBoxSelectAllText( sender as TextBox, e );
        }

        #endregion


        #region Methods - Overridden

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        /// <param name="disposing">A <see cref="bool"/> value indicating if the method is being called from <see cref="IDisposable.Dispose()"/>.</param>
        protected override void Dispose( bool disposing )
        {
            // The downloader is released first, before the container and base disposal, so no
            // events reach half-disposed controls.
            if ( disposing )
                DisposeDownloader();

            if ( disposing && ( components != null ) )
                components.Dispose();

            base.Dispose( disposing );
        }

        #endregion

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager( typeof( TestDynamicUrlDialog ) );
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.responseTextBox = new System.Windows.Forms.TextBox();
            this.responseLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.groupBox1.Controls.Add( this.responseTextBox );
            this.groupBox1.Controls.Add( this.responseLabel );
            this.groupBox1.Controls.Add( this.statusLabel );
            this.groupBox1.Location = new System.Drawing.Point( 12, 13 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size( 392, 287 );
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // responseTextBox
            // 
            this.responseTextBox.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.responseTextBox.Location = new System.Drawing.Point( 8, 58 );
            this.responseTextBox.Margin = new System.Windows.Forms.Padding( 2 );
            this.responseTextBox.Multiline = true;
            this.responseTextBox.Name = "responseTextBox";
            this.responseTextBox.ReadOnly = true;
            this.responseTextBox.Size = new System.Drawing.Size( 380, 224 );
            this.responseTextBox.TabIndex = 2;
            this.responseTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.ResponseTextBox_KeyDown );
            // 
            // responseLabel
            // 
            this.responseLabel.AutoSize = true;
            this.responseLabel.Location = new System.Drawing.Point( 5, 41 );
            this.responseLabel.Margin = new System.Windows.Forms.Padding( 2, 0, 2, 0 );
            this.responseLabel.Name = "responseLabel";
            this.responseLabel.Size = new System.Drawing.Size( 58, 13 );
            this.responseLabel.TabIndex = 1;
            this.responseLabel.Text = "Response:";
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point( 5, 15 );
            this.statusLabel.Margin = new System.Windows.Forms.Padding( 2, 0, 2, 0 );
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size( 40, 13 );
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "Status:";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point( 329, 306 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Close";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler( this.CancelButton_Click );
            // 
            // TestDynamicUrlDialog
            // 
            this.AcceptButton = this.cancelButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size( 416, 340 );
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.groupBox1 );
            this.Icon = global::ContentManager.UI.Forms.Properties.Resources.ContentManagerClient;
            this.Name = "TestDynamicUrlDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Test Dynamic URL";
            this.groupBox1.ResumeLayout( false );
            this.groupBox1.PerformLayout();
            this.ResumeLayout( false );
        }
    }
}
