/*
 * Shows one machine's player status as a coloured banner, a grid of name and value rows, and Logs
 * and Screenshot buttons. On load it creates a PlayerStatusRetriever, subscribes to its events and
 * requests the status. Replies are moved onto the UI thread: status data goes through SetStatus,
 * and screenshots open in a modal ScreenshotForm. SetStatus counts replies, and a second one
 * clears the status so the banner warns that players share the deployment. Buttons are enabled
 * from _status, so CheckButtonStatus must run after every change to it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ZALVATRO.ContentManagerShared.NetworkMonitor;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.PlayerStatus
{
    /// <summary>
    /// Displays the current status of the networked device in context.
    /// </summary>
    public class PlayerStatusControl : EntityPropertiesControl
    {
        /// <summary>
        /// Banner age thresholds: older than an hour shows the caution colour, and older than a day
        /// shows the stale colour.
        /// </summary>
        private static readonly TimeSpan STATUS_STALE_TIMESPAN = TimeSpan.FromHours(1.0);
        private static readonly TimeSpan STATUS_VERY_STALE_TIMESPAN = TimeSpan.FromDays(1.0);

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel attributePanel;
        private Button screenshotButton;
        private Label statusLabel;
        private Button logsButton;
        private Panel buttonPanel;

        ///<summary>
        ///Designer constructor
        /// </summary>
        public PlayerStatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runtime constructor; the parameterless one leaves _machine null and wires no button
        /// handlers.
        /// </summary>
        public PlayerStatusControl(ContentManager.DataModel.Machine machine)
        {
            InitializeComponent();
            this.screenshotButton.Click += new EventHandler(screenshotButton_Click);
            this.logsButton.Click += new EventHandler(logsButton_Click);
            this._machine = machine;
            // _status is still null here, so both buttons start disabled until a status reply
            // arrives.
            CheckButtonStatus();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The request is made on load rather than in the constructor, so the control's handle
            // exists when replies are posted back with BeginInvoke.
            PrepopulateInitialPlayerStatusAsync(_machine);
        }

        private void PrepopulateInitialPlayerStatusAsync(ContentManager.DataModel.Machine mac)
        {
            // One retriever per load; the same instance later serves screenshot requests and is
            // disposed in Dispose.
            _statusRetriever = new PlayerStatusRetriever();

            // Hook up event handling
            _statusRetriever.StatusReceived += new EventHandler<PlayerStatusEventArgs>(statusRetriever_StatusReceived);
            _statusRetriever.StatusError += new EventHandler<MachineStatusDataRequestErrorEventArgs>(statusRetriever_StatusError);

            // fire off first status data request asynchronously.
            _statusRetriever.FetchStatusDataAsync(StatusDataItems.Status, mac);
            // Counts status replies since this request; SetStatus uses it to tell a single player
            // from several.
            _deviceCount = 0;
        }

        private ZALVATRO.ContentManagerShared.NetworkMonitor.PlayerStatusData _status;

        /// <summary>
        /// Set the current status.
        /// </summary>
        /// <param name="status">status data</param>
        public void SetStatus(PlayerStatusData status)
        {
            // Each reply counts as one device: the first is kept, and any later one sets _status
            // to null, e.g. count 2 gives null and the caution banner.
            ++_deviceCount;
            _status = _deviceCount > 1 ? null : status;
            UpdateAttributes();
            CheckButtonStatus();
            // Height fits the button panel, which UpdateAttributes has just moved, with an 8-pixel
            // margin below it.
            this.ClientSize = new Size(this.ClientSize.Width, buttonPanel.Bottom + 8);
        }

        private PlayerStatusRetriever _statusRetriever;
        private ContentManager.DataModel.Machine _machine;
        private int _deviceCount;

        private void UpdateAttributes()
        {
            attributePanel.SuspendLayout();
            // The grid is rebuilt on every call; added controls fill the two columns in order, key
            // label then value box, one attribute per row.
            attributePanel.Controls.Clear();
            attributePanel.RowCount = 0;
            attributePanel.AutoSize = true;
            // Null covers both cases: no status received (count 0 or 1) and a duplicate reply
            // (count above 1).
            if (_status == null)
            {
                if (_deviceCount <= 1)
                {
                    statusLabel.BackColor = UiUtil.ErrorColor;
                    statusLabel.Text = "Status not available.";
                }
                else
                {
                    statusLabel.BackColor = UiUtil.CautionColor;
                    statusLabel.Text = "More than one physical player is using this deployment.";
                }
            }
            else
            {
                var keyWidth = 0;
                foreach (var attr in SignageStatusAttribute.Attributes())
                {
                    var label = new Label();
                    label.AutoSize = true;
                    label.Text = attr.Id + ":";
                    label.Dock = DockStyle.Left;
                    label.TextAlign = ContentAlignment.MiddleLeft;
                    this.attributePanel.Controls.Add(label);
                    // Tracks the widest auto-sized key label so column 0 can be fixed to that
                    // width after the loop.
                    if (label.Width > keyWidth) keyWidth = label.Width;

                    var textBox = new TextBox();
                    textBox.Text = attr.ValueOf(_status);
                    textBox.ReadOnly = true;
                    textBox.Dock = DockStyle.Fill;
                    textBox.TextAlign = HorizontalAlignment.Left;
                    this.attributePanel.Controls.Add(textBox);
                }
                attributePanel.ColumnStyles[0].SizeType = SizeType.Absolute;
                attributePanel.ColumnStyles[0].Width = keyWidth;
                attributePanel.ColumnStyles[1].SizeType = SizeType.AutoSize;

                // Age is compared in local time, e.g. updated 3 hours ago gives caution, and 2
                // days ago gives stale.
                var lastUpdate = _status.StatusUpdatedDate.ToLocalTime();
                var age = DateTime.Now - lastUpdate;
                if (age > STATUS_VERY_STALE_TIMESPAN) statusLabel.BackColor = UiUtil.StaleColor;
                else if (age > STATUS_STALE_TIMESPAN) statusLabel.BackColor = UiUtil.CautionColor;
                else statusLabel.BackColor = UiUtil.OkColor;
                statusLabel.Text = "Status last updated " + lastUpdate.ToString() + ".";
            }
            attributePanel.ResumeLayout();
            // The grid's height varies with the attribute count, so the buttons are placed 8
            // pixels below it each time.
            buttonPanel.Top = attributePanel.Bottom + 8;
        }

        /// <summary>
        /// Set button enable states depending on current machine type.
        /// </summary>
        private void CheckButtonStatus()
        {
            if (_status == null)
            {
                this.logsButton.Enabled = false;
                this.screenshotButton.Enabled = false;
            }
            else
            {
                // Logs need one of these deployment types and a status that StatusUtils reports as
                // a Windows player.
                var hasWindowsPlayer = (_machine.DeploymentType == ContentManager.DataModel.MachineDeploymentType.Local)
                    || (_machine.DeploymentType == ContentManager.DataModel.MachineDeploymentType.Lan)
                    || (_machine.DeploymentType == ContentManager.DataModel.MachineDeploymentType.Custom);
                this.logsButton.Enabled = hasWindowsPlayer && StatusUtils.IsWindowsPlayer(_status);
                // Screenshot availability comes only from the status, whatever the deployment
                // type.
                this.screenshotButton.Enabled = _status.IsScreenshotAvailable;
            }
        }

        private void logsButton_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when its modal loop ends.
            using (var dialog = new RetrieveLogsDialog())
            {
                // Send the machine to the retrieve logs control so it can fetch them
                dialog.Machine = this._machine;
                dialog.ShowDialog();
            }
        }

        private void screenshotButton_Click(object sender, EventArgs e)
        {
            // The result returns through StatusReceived with Screenshot set, or through
            // StatusError.
            _statusRetriever.FetchStatusDataAsync(StatusDataItems.Screenshot, this._machine);
        }

        // Process what we get back
        private void statusRetriever_StatusReceived(object sender, PlayerStatusEventArgs e)
        {
            // Retriever events may be raised off the UI thread; the call is re-posted to the UI
            // thread and this pass returns, so the handler runs again there.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<object, PlayerStatusEventArgs>(statusRetriever_StatusReceived), sender, e);
                return;
            }

            if (e.StatusData != null)
            {
                MachineStatusData statusData = e.StatusData;
                // A reply is handled as either status or screenshot; the status element wins if
                // both are set.
                if (statusData.StatusElement != null)
                { 
                    this.SetStatus(new PlayerStatusData(statusData.StatusElement, null, default(DateTime)));
                }
                else if (statusData.Screenshot != null)
                {
                    // The image stays alive while the modal form shows it as background and is
                    // disposed after the form closes.
                    using (var image = Image.FromStream(statusData.Screenshot))
                    {
                        using (var dlg = new ScreenshotForm())
                        {
                            dlg.BackgroundImage = image;
                            dlg.BackgroundImageLayout = ImageLayout.Stretch;
                            dlg.Constraint = image.Size;
                            dlg.StartPosition = FormStartPosition.CenterParent;
                            dlg.Text = "Screenshot for " + _machine.Name + " taken at " + statusData.ScreenshotTimeStamp.ToString();
                            // Width is fixed at 640 and height keeps the aspect ratio, e.g.
                            // 1920x1080 gives 640x360.
                            dlg.ClientSize = new Size(640, image.Height * 640 / image.Width); 
                            dlg.ShowDialog();
                        }
                    }
                }
            }
        }

        private void statusRetriever_StatusError(object sender, MachineStatusDataRequestErrorEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<object, MachineStatusDataRequestErrorEventArgs>(statusRetriever_StatusError), sender, e);
                return;
            }
            // The error args are not inspected, so status and screenshot failures show the same
            // message.
            MessageBox.Show("Error retrieving screenshot or status from the player machine.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                // The retriever's lifetime is tied to this control; clearing the field keeps a
                // repeated Dispose from disposing it twice.
                if (this._statusRetriever != null)
                {
                    this._statusRetriever.Dispose();
                    this._statusRetriever = null;
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.attributePanel = new TableLayoutPanel();
            this.screenshotButton = new Button();
            this.statusLabel = new Label();
            this.logsButton = new Button();
            this.buttonPanel = new Panel();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // attributePanel
            // 
            this.attributePanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.attributePanel.ColumnCount = 2;
            this.attributePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.attributePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.attributePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.attributePanel.Location = new Point(0, 26);
            this.attributePanel.Name = "attributePanel";
            this.attributePanel.RowCount = 2;
            this.attributePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.attributePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.attributePanel.Size = new Size(251, 82);
            this.attributePanel.TabIndex = 1;
            // 
            // screenshotButton
            // 
            this.screenshotButton.Location = new Point(82, 0);
            this.screenshotButton.Name = "screenshotButton";
            this.screenshotButton.Size = new Size(76, 23);
            this.screenshotButton.TabIndex = 1;
            this.screenshotButton.Text = "&Screenshot";
            this.screenshotButton.UseVisualStyleBackColor = true;
            // 
            // statusLabel
            // 
            this.statusLabel.BorderStyle = BorderStyle.FixedSingle;
            this.statusLabel.Dock = DockStyle.Top;
            this.statusLabel.Location = new Point(0, 0);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(251, 18);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "Status";
            this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // logsButton
            // 
            this.logsButton.Location = new Point(0, 0);
            this.logsButton.Name = "logsButton";
            this.logsButton.Size = new Size(76, 23);
            this.logsButton.TabIndex = 0;
            this.logsButton.Text = "&Logs...";
            this.logsButton.UseVisualStyleBackColor = true;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.buttonPanel.Controls.Add(this.screenshotButton);
            this.buttonPanel.Controls.Add(this.logsButton);
            this.buttonPanel.Location = new Point(0, 114);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new Size(251, 23);
            this.buttonPanel.TabIndex = 2;
            // 
            // PlayerStatusControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.attributePanel);
            this.Name = "PlayerStatusControl";
            this.Size = new Size(251, 150);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
