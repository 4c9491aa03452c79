/*
 * Lets the user pick one formatting mode for a field (date, image or video source, HTML, or none)
 * and converts that choice to and from TextConverter objects. The constructor fills the combo
 * boxes, loads default converter settings into the controls, then enables only the controls of the
 * checked mode. The Converters setter checks the radio button that matches the first converter it
 * is given and copies that converter's settings into the controls. The getter builds a new
 * converter from those controls on every read. Every radio button handler calls CheckControls, so
 * the enabled state follows the selected mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Forms.Properties;

namespace ContentManager.UI.Forms.LiveData
{
    public class TextConverterDialog : Form
    {
        /// <summary>
        /// The video player combo gets its items in this array's order, so a combo index is also an
        /// index into this array, both in the Converters getter and in
        /// SetImageTextConverterControls.
        /// </summary>
        private readonly VideoPlayerType[] _allowedPlayers;
        #region Initialization
        public TextConverterDialog()
        {
            InitializeComponent();
            // Enum.GetValues returns values sorted by their underlying number, so the two allowed
            // players keep that order here.
            _allowedPlayers = Enum.GetValues(typeof(VideoPlayerType)).OfType<VideoPlayerType>().Where(vpt => vpt == VideoPlayerType.WindowsMediaPlayer || vpt == VideoPlayerType.WebView2).ToArray();
            // The combo boxes are filled before the Set calls below because those calls select
            // items by index, and setting SelectedIndex 0 on an empty ComboBox throws.
            PopulateDateComboBox();
            PopulateHtmlBrowserComboBox();
            PopulateVideoPlayersComboBox();
            SetDateTextConverterControls(new DateTextConverter());
            SetImageTextConverterControls(new ImageTextConverter());
            SetHtmlTextConverterControls(new HtmlTextConverter());
            // The designer checks no radio button, so this leaves every mode's controls disabled
            // until a mode is chosen or Converters is set.
            CheckControls();
        }

        private void PopulateVideoPlayersComboBox()
        {
            this.videoPlayerComboBox.BeginUpdate();
            this.videoPlayerComboBox.Items.Clear();

            foreach (VideoPlayerType t in _allowedPlayers)
            {
                this.videoPlayerComboBox.Items.Add(new VideoPlayerTypeItem(t));
            }

            // Display and Value are properties of VideoPlayerTypeItem, so the list shows each
            // player's text.
            this.videoPlayerComboBox.DisplayMember = "Display";
            this.videoPlayerComboBox.ValueMember = "Value";
            this.videoPlayerComboBox.EndUpdate();
        }

        /// <summary>
        /// The decorator owns the mapping between date formats and combo items, and it is used for
        /// populating, reading and selecting.
        /// </summary>
        DateFormatComboBoxDecorator _dateFormatDecorator = new DateFormatComboBoxDecorator();

        private void PopulateDateComboBox()
        {
            _dateFormatDecorator.Populate(dateFormatComboBox);
            // The guard skips selection when the decorator added no items.
            if (dateFormatComboBox.Items.Count > 0)
                dateFormatComboBox.SelectedIndex = 0;
        }

        private void PopulateHtmlBrowserComboBox()
        {
            this.htmlBrowserComboBox.BeginUpdate();
            this.htmlBrowserComboBox.Items.Clear();

            // Item order is significant: HtmlPreferredBrowser treats index 0 as Bundled and index
            // 1 as Chromium.
            this.htmlBrowserComboBox.Items.Add("Built-in");
            this.htmlBrowserComboBox.Items.Add("Chromium");

            this.htmlBrowserComboBox.EndUpdate();

            // This must follow the Add calls, because the setter only selects an index that is
            // within Items.Count.
            this.HtmlPreferredBrowser = ContentManager.DataModel.BrowserKind.Bundled;
        }
        #endregion
        #region Properties
        /// <summary>
        /// The getter returns a list of at most one converter. It is empty when "don't format" is
        /// checked or when no mode is checked.
        /// </summary>
        public virtual IEnumerable<TextConverter> Converters
        {
            get
            {
                List<TextConverter> converters = new List<TextConverter>();
                if (this.dateRadioButton.Checked)
                {
                    DateTextConverter converter = new DateTextConverter();
                    converter.Format = _dateFormatDecorator.SelectedFormat(dateFormatComboBox);
                    converters.Add(converter);
                }
                else if (this.imageRadioButton.Checked)
                {
                    ImageTextConverter converter = new ImageTextConverter();
                    converter.ScaleMode = imageScaleModeComboBox.ScaleMode;
                    converter.IsCached = cacheToLocalDiskCheckBox.Checked;
                    converter.UpdateInterval = updateIntervalControl.Value;
                    // The checkbox maps to a media state: checked is Play, unchecked is
                    // Stop.
                    converter.InitialMediaState = (playWhenLoadedCheckBox.Checked) ? MediaState.Play : MediaState.Stop;
                    converter.IsMuted = muteCheckBox.Checked;
                    converter.UseVideoDuration = this.durationCheckBox.Checked;
                    // The combo index is used directly as an index into _allowedPlayers, which
                    // works because both share one order.
                    converter.PreferredPlayer = this._allowedPlayers[this.videoPlayerComboBox.SelectedIndex];
                    converters.Add(converter);
                }
                else if (this.htmlRadioButton.Checked)
                {
                    HtmlTextConverter converter = new HtmlTextConverter();
                    converter.PreferredBrowser = this.HtmlPreferredBrowser;
                    converters.Add(converter);
                }
                return converters;
            }

            set
            {
                // Null or an empty sequence means no formatting. Only the first converter is
                // considered and any later ones are ignored.
                if (value == null || value.Count() == 0)
                {
                    dontFormatRadioButton.Checked = true;
                }
                else
                {
                    TextConverter converter = value.First();
                    if (converter is DateTextConverter)
                    {
                        dateRadioButton.Checked = true;
                        SetDateTextConverterControls((DateTextConverter)converter);
                    }
                    else if (converter is ImageTextConverter)
                    {
                        imageRadioButton.Checked = true;
                        SetImageTextConverterControls((ImageTextConverter)converter);
                    }
                    else if (converter is HtmlTextConverter)
                    {
                        htmlRadioButton.Checked = true;
                        SetHtmlTextConverterControls((HtmlTextConverter)converter);
                    }
                    else
                    {
                        // A converter of any other type falls back to the no-formatting mode.
                        dontFormatRadioButton.Checked = true;
                    }
                }
            }
        }

        public ContentManager.DataModel.BrowserKind HtmlPreferredBrowser
        {
            // Any index other than 1, including -1 when nothing is selected, reads as Bundled.
            get { return htmlBrowserComboBox.SelectedIndex == 1 ? BrowserKind.Chromium : BrowserKind.Bundled; }
            set
            {
                // Chromium maps to 1 and every other kind maps to 0. The bounds check leaves the
                // selection alone while the combo has no items.
                int index = value == BrowserKind.Chromium ? 1 : 0;
                if (0 <= index && index < this.htmlBrowserComboBox.Items.Count)
                    this.htmlBrowserComboBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Each mode's label and inputs are enabled only while its radio button is checked. The
        /// no-formatting mode has no inputs of its own.
        /// </summary>
        void CheckControls()
        {
            this.dateFormatLabel.Enabled = this.dateFormatComboBox.Enabled = this.dateRadioButton.Checked;
            this.videoPlayerLabel.Enabled = this.videoPlayerComboBox.Enabled = this.imageRadioButton.Checked;
            // The chained assignment gives every image or video option the same enabled value in
            // one statement.
            this.imageScaleModeLabel.Enabled = this.imageScaleModeComboBox.Enabled = this.cacheToLocalDiskCheckBox.Enabled = this.playWhenLoadedCheckBox.Enabled = this.muteCheckBox.Enabled = this.durationCheckBox.Enabled = this.imageRadioButton.Checked;
            this.htmlBrowserLabel.Enabled = this.htmlBrowserComboBox.Enabled = this.htmlRadioButton.Checked;
            this.updateIntervalLabel.Enabled = this.updateIntervalControl.Enabled = this.imageRadioButton.Checked;
        }
        #endregion
        #region Event handlers

        private void dateRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        private void imageRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        private void dontFormatRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        private void htmlRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        private void cacheToLocalDiskCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckControls();
        }
        #endregion
        #region Methods
        /// <summary>
        /// The decorator chooses which combo item matches dtc.Format.
        /// </summary>
        void SetDateTextConverterControls(DateTextConverter dtc)
        {
            _dateFormatDecorator.SetSelectedFormat(dateFormatComboBox, dtc.Format);
        }

        void SetImageTextConverterControls(ImageTextConverter itc)
        {
            imageScaleModeComboBox.ScaleMode = itc.ScaleMode;
            cacheToLocalDiskCheckBox.Checked = itc.IsCached;
            updateIntervalControl.Value = itc.UpdateInterval;
            // This is the reverse of the getter: Play checks the box, and any other state leaves
            // it unchecked.
            playWhenLoadedCheckBox.Checked = itc.InitialMediaState == MediaState.Play;
            muteCheckBox.Checked = itc.IsMuted;
            this.durationCheckBox.Checked = itc.UseVideoDuration;
            // IndexOf returns -1 for a player outside the allowed pair, and the dialog then shows
            // the first allowed player. For example, an unlisted player shows as entry 0, and
            // reading Converters then saves that entry.
            int selectedIndex = Array.IndexOf(this._allowedPlayers, itc.PreferredPlayer);
            if (selectedIndex < 0)
                selectedIndex = 0;
            this.videoPlayerComboBox.SelectedIndex = selectedIndex;
        }

        void SetHtmlTextConverterControls(HtmlTextConverter htc)
        {
            this.HtmlPreferredBrowser = htc.PreferredBrowser;
        }
        #endregion
        #region Dispose and Windows Forms generated code
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose, not during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls, sets OK and Cancel as the accept and cancel buttons
        /// with matching DialogResult values, and wires the CheckedChanged handlers. It must run
        /// before the constructor touches any control.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.textTabPage = new System.Windows.Forms.TabPage();
            this.htmlBrowserComboBox = new System.Windows.Forms.ComboBox();
            this.htmlBrowserLabel = new System.Windows.Forms.Label();
            this.muteCheckBox = new System.Windows.Forms.CheckBox();
            this.playWhenLoadedCheckBox = new System.Windows.Forms.CheckBox();
            this.imageScaleModeComboBox = new ContentManager.UI.Forms.Controls.ImageScaleModeComboBox();
            this.imageScaleModeLabel = new System.Windows.Forms.Label();
            this.videoPlayerComboBox = new System.Windows.Forms.ComboBox();
            this.videoPlayerLabel = new System.Windows.Forms.Label();
            this.updateIntervalControl = new ContentManager.UI.Forms.Controls.TimeSpanControl();
            this.updateIntervalLabel = new System.Windows.Forms.Label();
            this.cacheToLocalDiskCheckBox = new System.Windows.Forms.CheckBox();
            this.htmlRadioButton = new System.Windows.Forms.RadioButton();
            this.dontFormatRadioButton = new System.Windows.Forms.RadioButton();
            this.imageRadioButton = new System.Windows.Forms.RadioButton();
            this.dateRadioButton = new System.Windows.Forms.RadioButton();
            this.dateFormatComboBox = new System.Windows.Forms.ComboBox();
            this.dateFormatLabel = new System.Windows.Forms.Label();
            this.durationCheckBox = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.textTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(369, 369);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(288, 369);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.textTabPage);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(432, 351);
            this.tabControl1.TabIndex = 0;
            // 
            // textTabPage
            // 
            this.textTabPage.Controls.Add(this.htmlBrowserComboBox);
            this.textTabPage.Controls.Add(this.htmlBrowserLabel);
            this.textTabPage.Controls.Add(this.durationCheckBox);
            this.textTabPage.Controls.Add(this.muteCheckBox);
            this.textTabPage.Controls.Add(this.playWhenLoadedCheckBox);
            this.textTabPage.Controls.Add(this.imageScaleModeComboBox);
            this.textTabPage.Controls.Add(this.imageScaleModeLabel);
            this.textTabPage.Controls.Add(this.updateIntervalControl);
            this.textTabPage.Controls.Add(this.updateIntervalLabel);
            this.textTabPage.Controls.Add(this.cacheToLocalDiskCheckBox);
            this.textTabPage.Controls.Add(this.htmlRadioButton);
            this.textTabPage.Controls.Add(this.dontFormatRadioButton);
            this.textTabPage.Controls.Add(this.imageRadioButton);
            this.textTabPage.Controls.Add(this.dateRadioButton);
            this.textTabPage.Controls.Add(this.dateFormatComboBox);
            this.textTabPage.Controls.Add(this.dateFormatLabel);
            this.textTabPage.Controls.Add(this.videoPlayerLabel);
            this.textTabPage.Controls.Add(this.videoPlayerComboBox);
            this.textTabPage.Location = new System.Drawing.Point(4, 22);
            this.textTabPage.Name = "textTabPage";
            this.textTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.textTabPage.Size = new System.Drawing.Size(424, 325);
            this.textTabPage.TabIndex = 0;
            this.textTabPage.Text = "General";
            this.textTabPage.UseVisualStyleBackColor = true;
            // 
            // htmlBrowserComboBox
            // 
            this.htmlBrowserComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.htmlBrowserComboBox.Location = new System.Drawing.Point(82, 271);
            this.htmlBrowserComboBox.Name = "htmlBrowserComboBox";
            this.htmlBrowserComboBox.Size = new System.Drawing.Size(256, 21);
            this.htmlBrowserComboBox.TabIndex = 32;
            // 
            // htmlBrowserLabel
            // 
            this.htmlBrowserLabel.AutoSize = true;
            this.htmlBrowserLabel.Location = new System.Drawing.Point(28, 274);
            this.htmlBrowserLabel.Name = "htmlBrowserLabel";
            this.htmlBrowserLabel.Size = new System.Drawing.Size(48, 13);
            this.htmlBrowserLabel.TabIndex = 26;
            this.htmlBrowserLabel.Text = "Bro&wser:";
            // 
            // muteCheckBox
            // 
            this.muteCheckBox.AutoSize = true;
            this.muteCheckBox.Location = new System.Drawing.Point(31, 179);
            this.muteCheckBox.Name = "muteCheckBox";
            this.muteCheckBox.Size = new System.Drawing.Size(107, 17);
            this.muteCheckBox.TabIndex = 17;
            this.muteCheckBox.Text = "&Mute (video only)";
            this.muteCheckBox.UseVisualStyleBackColor = true;
            // 
            // playWhenLoadedCheckBox
            // 
            this.playWhenLoadedCheckBox.AutoSize = true;
            this.playWhenLoadedCheckBox.Checked = true;
            this.playWhenLoadedCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.playWhenLoadedCheckBox.Location = new System.Drawing.Point(31, 156);
            this.playWhenLoadedCheckBox.Name = "playWhenLoadedCheckBox";
            this.playWhenLoadedCheckBox.Size = new System.Drawing.Size(238, 17);
            this.playWhenLoadedCheckBox.TabIndex = 16;
            this.playWhenLoadedCheckBox.Text = "&Play media as soon as it\'s loaded (video only)";
            this.playWhenLoadedCheckBox.UseVisualStyleBackColor = true;
            // 
            // imageScaleModeComboBox
            // 
            this.imageScaleModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imageScaleModeComboBox.FormattingEnabled = true;
            this.imageScaleModeComboBox.Location = new System.Drawing.Point(123, 80);
            this.imageScaleModeComboBox.Name = "imageScaleModeComboBox";
            this.imageScaleModeComboBox.Size = new System.Drawing.Size(240, 21);
            this.imageScaleModeComboBox.TabIndex = 12;
            // 
            // imageScaleModeLabel
            // 
            this.imageScaleModeLabel.AutoSize = true;
            this.imageScaleModeLabel.Location = new System.Drawing.Point(28, 83);
            this.imageScaleModeLabel.Name = "imageScaleModeLabel";
            this.imageScaleModeLabel.Size = new System.Drawing.Size(89, 13);
            this.imageScaleModeLabel.TabIndex = 11;
            this.imageScaleModeLabel.Text = "&Scaling behavior:";
            // 
            // videoPlayerComboBox
            // 
            this.videoPlayerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.videoPlayerComboBox.FormattingEnabled = true;
            this.videoPlayerComboBox.Location = new System.Drawing.Point(123, 222);
            this.videoPlayerComboBox.Name = "videoPlayerComboBox";
            this.videoPlayerComboBox.Size = new System.Drawing.Size(240, 21);
            this.videoPlayerComboBox.TabIndex = 20;
            // 
            // videoPlayerLabel
            // 
            this.videoPlayerLabel.AutoSize = true;
            this.videoPlayerLabel.Location = new System.Drawing.Point(28, 225);
            this.videoPlayerLabel.Name = "videoPlayerLabel";
            this.videoPlayerLabel.Size = new System.Drawing.Size(89, 13);
            this.videoPlayerLabel.TabIndex = 19;
            this.videoPlayerLabel.Text = "&Video player:";
            // 
            // updateIntervalControl
            // 
            this.updateIntervalControl.AutoSize = true;
            this.updateIntervalControl.IncludeDays = false;
            this.updateIntervalControl.Location = new System.Drawing.Point(115, 130);
            this.updateIntervalControl.Name = "updateIntervalControl";
            this.updateIntervalControl.Size = new System.Drawing.Size(63, 20);
            this.updateIntervalControl.TabIndex = 15;
            // 
            // updateIntervalLabel
            // 
            this.updateIntervalLabel.AutoSize = true;
            this.updateIntervalLabel.Location = new System.Drawing.Point(28, 133);
            this.updateIntervalLabel.Name = "updateIntervalLabel";
            this.updateIntervalLabel.Size = new System.Drawing.Size(82, 13);
            this.updateIntervalLabel.TabIndex = 14;
            this.updateIntervalLabel.Text = "&Update interval:";
            // 
            // cacheToLocalDiskCheckBox
            // 
            this.cacheToLocalDiskCheckBox.AutoSize = true;
            this.cacheToLocalDiskCheckBox.Location = new System.Drawing.Point(31, 107);
            this.cacheToLocalDiskCheckBox.Name = "cacheToLocalDiskCheckBox";
            this.cacheToLocalDiskCheckBox.Size = new System.Drawing.Size(332, 17);
            this.cacheToLocalDiskCheckBox.TabIndex = 13;
            this.cacheToLocalDiskCheckBox.Text = "&Cache to local disk (use only for images that change infrequently)";
            this.cacheToLocalDiskCheckBox.UseVisualStyleBackColor = true;
            this.cacheToLocalDiskCheckBox.CheckedChanged += new System.EventHandler(this.cacheToLocalDiskCheckBox_CheckedChanged);
            // 
            // htmlRadioButton
            // 
            this.htmlRadioButton.AutoSize = true;
            this.htmlRadioButton.Location = new System.Drawing.Point(6, 248);
            this.htmlRadioButton.Name = "htmlRadioButton";
            this.htmlRadioButton.Size = new System.Drawing.Size(284, 17);
            this.htmlRadioButton.TabIndex = 25;
            this.htmlRadioButton.TabStop = true;
            this.htmlRadioButton.Text = "T&reat this field like HTML and process tags accordingly";
            this.htmlRadioButton.UseVisualStyleBackColor = true;
            this.htmlRadioButton.CheckedChanged += new System.EventHandler(this.htmlRadioButton_CheckedChanged);
            // 
            // dontFormatRadioButton
            // 
            this.dontFormatRadioButton.AutoSize = true;
            this.dontFormatRadioButton.Location = new System.Drawing.Point(6, 298);
            this.dontFormatRadioButton.Name = "dontFormatRadioButton";
            this.dontFormatRadioButton.Size = new System.Drawing.Size(172, 17);
            this.dontFormatRadioButton.TabIndex = 30;
            this.dontFormatRadioButton.TabStop = true;
            this.dontFormatRadioButton.Text = "&Don\'t format the text in this field";
            this.dontFormatRadioButton.UseVisualStyleBackColor = true;
            this.dontFormatRadioButton.CheckedChanged += new System.EventHandler(this.dontFormatRadioButton_CheckedChanged);
            // 
            // imageRadioButton
            // 
            this.imageRadioButton.AutoSize = true;
            this.imageRadioButton.Location = new System.Drawing.Point(6, 57);
            this.imageRadioButton.Name = "imageRadioButton";
            this.imageRadioButton.Size = new System.Drawing.Size(279, 17);
            this.imageRadioButton.TabIndex = 10;
            this.imageRadioButton.TabStop = true;
            this.imageRadioButton.Text = "T&his field contains a path or URL to an image or video";
            this.imageRadioButton.UseVisualStyleBackColor = true;
            this.imageRadioButton.CheckedChanged += new System.EventHandler(this.imageRadioButton_CheckedChanged);
            // 
            // dateRadioButton
            // 
            this.dateRadioButton.AutoSize = true;
            this.dateRadioButton.Location = new System.Drawing.Point(6, 6);
            this.dateRadioButton.Name = "dateRadioButton";
            this.dateRadioButton.Size = new System.Drawing.Size(215, 17);
            this.dateRadioButton.TabIndex = 0;
            this.dateRadioButton.TabStop = true;
            this.dateRadioButton.Text = "&This field contains date and/or time data";
            this.dateRadioButton.UseVisualStyleBackColor = true;
            this.dateRadioButton.CheckedChanged += new System.EventHandler(this.dateRadioButton_CheckedChanged);
            // 
            // dateFormatComboBox
            // 
            this.dateFormatComboBox.Location = new System.Drawing.Point(158, 28);
            this.dateFormatComboBox.Name = "dateFormatComboBox";
            this.dateFormatComboBox.Size = new System.Drawing.Size(256, 21);
            this.dateFormatComboBox.TabIndex = 2;
            // 
            // dateFormatLabel
            // 
            this.dateFormatLabel.AutoSize = true;
            this.dateFormatLabel.Location = new System.Drawing.Point(28, 31);
            this.dateFormatLabel.Name = "dateFormatLabel";
            this.dateFormatLabel.Size = new System.Drawing.Size(124, 13);
            this.dateFormatLabel.TabIndex = 1;
            this.dateFormatLabel.Text = "D&isplay the data like this:";
            // 
            // durationCheckBox
            // 
            this.durationCheckBox.AutoSize = true;
            this.durationCheckBox.Location = new System.Drawing.Point(31, 202);
            this.durationCheckBox.Name = "durationCheckBox";
            this.durationCheckBox.Size = new System.Drawing.Size(196, 17);
            this.durationCheckBox.TabIndex = 18;
            this.durationCheckBox.Text = "Overrides page &duration (video only)";
            this.durationCheckBox.UseVisualStyleBackColor = true;
            // 
            // TextConverterDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(456, 404);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ContentManager.UI.Forms.Properties.Resources.ContentManagerClient;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextConverterDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Formatting";
            this.tabControl1.ResumeLayout(false);
            this.textTabPage.ResumeLayout(false);
            this.textTabPage.PerformLayout();
            this.ResumeLayout(false);
            
        }

        private Button cancelButton;
        private Button okButton;
        private TabControl tabControl1;
        private TabPage textTabPage;
        private RadioButton dateRadioButton;
        private ComboBox dateFormatComboBox;
        private Label dateFormatLabel;
        private RadioButton imageRadioButton;
        private RadioButton dontFormatRadioButton;
        private RadioButton htmlRadioButton;
        private CheckBox cacheToLocalDiskCheckBox;
        /// <summary>
        /// The Value of this control is read into and written from
        /// ImageTextConverter.UpdateInterval.
        /// </summary>
        private TimeSpanControl updateIntervalControl;
        Label updateIntervalLabel;
        ImageScaleModeComboBox imageScaleModeComboBox;
        Label imageScaleModeLabel;
        CheckBox playWhenLoadedCheckBox;
        private CheckBox muteCheckBox;
        private Label htmlBrowserLabel;
        private ComboBox htmlBrowserComboBox;
        private CheckBox durationCheckBox;

        private Label videoPlayerLabel;
        private ComboBox videoPlayerComboBox;
        #endregion
        /// <summary>
        /// Wraps a player enum value so the combo can show readable text while the value is kept
        /// alongside it.
        /// </summary>
        private class VideoPlayerTypeItem
        {
            public ContentManager.DataModel.VideoPlayerType Value { get; }
            /// <summary>
            /// The text comes from VideoContent.VideoPlayerTypeText, so changing a label there
            /// changes what this list shows.
            /// </summary>
            public string Display => ContentManager.DataModel.VideoContent.VideoPlayerTypeText(this.Value);
            public VideoPlayerTypeItem(ContentManager.DataModel.VideoPlayerType value)
            {
                this.Value = value;
            }

            /// <summary>
            /// Returning Display keeps the shown text the same even if DisplayMember is not set.
            /// </summary>
            public override string ToString()
            {
                return this.Display;
            }
        }
    }
}
