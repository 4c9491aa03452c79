/*
 * Hosts the store web page in a WinForms WebBrowser and exposes a StoreMediator to its script, but
 * only while the browser is on the store's scheme and host. The public constructor creates the
 * mediator and wires up navigation. OnLoad then navigates to the mediator's store URL, and each
 * completed navigation re-decides whether scripting gets the mediator or null.
 */
using System;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Apps
{
    public class StoreDialogIE : Form
    {
        #region Constructors
        /// <summary>
        /// The private constructor runs InitializeComponent first, so _webBrowser exists before it
        /// is configured here.
        /// </summary>
        public StoreDialogIE(IDataLookupHelper dataHelper) : this() 
        {
            StoreMediator = new StoreMediator(dataHelper, this);
            _webBrowser.ObjectForScripting = StoreMediator;
            _webBrowser.Navigated += OnWebBrowserNavigated;
        }

        private StoreDialogIE()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var url = StoreMediator.GetStoreUrl();
            _webBrowser.Url = new Uri(url);
        }

        private void OnWebBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Pages reached by leaving the store host lose window.external access to the mediator
            // until the browser returns to that host.
            _webBrowser.ObjectForScripting = IsStoreLocation(_webBrowser.Url) ? StoreMediator : null;
        }

        private bool IsStoreLocation(Uri location)
        {
            if (location == null || !location.IsAbsoluteUri)
            {
                return false;
            }
            var storeUri = new Uri(StoreMediator.GetStoreUrl());
            // Only scheme and server are compared, case-insensitively, so URLs that differ just in
            // path or query still match the store.
            return Uri.Compare(location, storeUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }
        #endregion

        #region Public Methods
        public StoreMediator StoreMediator { get; private set; }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(StoreDialogIE));
            this._webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // _webBrowser
            // 
            this._webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._webBrowser.IsWebBrowserContextMenuEnabled = false;
            this._webBrowser.Location = new System.Drawing.Point(0, 0);
            this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._webBrowser.Name = "_webBrowser";
            try { this._webBrowser.ScrollBarsEnabled = false; }
            catch (Exception) {}
            this._webBrowser.Size = new System.Drawing.Size(1184, 562);
            this._webBrowser.TabIndex = 0;
            // 
            // StoreDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1184, 562);
            this.Controls.Add(this._webBrowser);
            this.Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.Name = "StoreDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ZALVATRO Store";
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser _webBrowser;
    }
}
