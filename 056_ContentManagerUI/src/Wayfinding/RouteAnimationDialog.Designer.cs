using System;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Represents a dialog for configuring the animation of a <see cref="ContentManager.DataModel.Wayfinding.Route"/> in a <see cref="RouteSelectorMap"/>.
    /// </summary>
    public class RouteAnimationDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer? components;

        private System.Windows.Forms.Button _okButton = null!;
        private System.Windows.Forms.Button _cancelButton = null!;
        private System.Windows.Forms.GroupBox _groupBox = null!;
        private System.Windows.Forms.CheckBox _animateRouteForCheckBox = null!;
        private System.Windows.Forms.NumericUpDown _fixedTimeUpDown = null!;
        private System.Windows.Forms.Label _fixedTimeMsPerFloorLabel = null!;
        private System.Windows.Forms.Label _playAnimationTimesLabel = null!;
        private System.Windows.Forms.NumericUpDown _playAnimationUpDown = null!;
        private System.Windows.Forms.NumericUpDown _beforeAnimationPauseUpDown = null!;
        private System.Windows.Forms.Label _beforeAnimationPauseMsLabel = null!;
        private System.Windows.Forms.Label _beforeAnimationPauseLabel = null!;
        private System.Windows.Forms.RadioButton _fixedSpeedRadioButton = null!;
        private System.Windows.Forms.RadioButton _fixedTimeRadioButton = null!;
        private System.Windows.Forms.NumericUpDown _fixedSpeedUpDown = null!;
        private System.Windows.Forms.Label _fixedSpeedPixelsPerSecondLabel = null!;
        private System.Windows.Forms.Label _playAnimationLabel = null!;
        private System.Windows.Forms.CheckBox _playAnimationIndefinitelyCheckBox = null!;
        private System.Windows.Forms.NumericUpDown _breadcrumbPauseUpDown = null!;
        private System.Windows.Forms.Label _breadcrumbPauseMsLabel = null!;
        private System.Windows.Forms.Label _breadcrumbPauseLabel = null!;
        private System.Windows.Forms.CheckBox _breadcrumbPauseIndefinitelyCheckBox = null!;

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteAnimationDialog"/> class.
        /// </summary>
        public RouteAnimationDialog()
        {
            InitializeComponent();

            CheckAnimateRouteCheckBoxState();
        }

        /// <summary>
        /// Gets or sets the <see cref="ContentManager.DataModel.Wayfinding.RouteAnimation"/> configured with the controls in the dialog box.
        /// </summary>
        public ContentManager.DataModel.Wayfinding.RouteAnimation? RouteAnimation
        {
            get
            {
                if (_animateRouteForCheckBox.Checked)
                {
                    return new ContentManager.DataModel.Wayfinding.RouteAnimation
                    {
                        TimingBasis = TimingBasis,
                        LegDuration = FixedTimeDuration,
                        LegSpeed = FixedSpeedPixelsPerSec,
                        LegCount = PlayCount,
                        LegInterval = BeforeAnimationPauseDuration,
                        BreadcrumbPauseDuration = BreadcrumbPauseDuration
                    };
                }

                return null;
            }

            set
            {
                if (value is null)
                {
                    _animateRouteForCheckBox.Checked = false;
                    return;
                }

                _animateRouteForCheckBox.Checked = true;

                TimingBasis = value.TimingBasis;
                FixedTimeDuration = value.LegDuration;
                FixedSpeedPixelsPerSec = value.LegSpeed;
                PlayCount = value.LegCount;
                BeforeAnimationPauseDuration = value.LegInterval;
                BreadcrumbPauseDuration = value.BreadcrumbPauseDuration;
            }
        }

        private ContentManager.DataModel.Wayfinding.RouteAnimationTimingBasis TimingBasis
        {
            get => _fixedSpeedRadioButton.Checked ? ContentManager.DataModel.Wayfinding.RouteAnimationTimingBasis.FixedSpeed : ContentManager.DataModel.Wayfinding.RouteAnimationTimingBasis.FixedTime;
            set
            {
                if (value == ContentManager.DataModel.Wayfinding.RouteAnimationTimingBasis.FixedSpeed)
                {
                    _fixedSpeedRadioButton.Checked = true;
                }
                else
                {
                    _fixedTimeRadioButton.Checked = true;
                }
            }
        }

        private TimeSpan FixedTimeDuration
        {
            get => TimeSpan.FromMilliseconds((int)_fixedTimeUpDown.Value);
            set => _fixedTimeUpDown.Value = (int)value.TotalMilliseconds;
        }

        private int FixedSpeedPixelsPerSec
        {
            get => (int)_fixedSpeedUpDown.Value;
            set => _fixedSpeedUpDown.Value = value;
        }

        private TimeSpan BeforeAnimationPauseDuration
        {
            get => TimeSpan.FromMilliseconds((int)_beforeAnimationPauseUpDown.Value);
            set => _beforeAnimationPauseUpDown.Value = (int)value.TotalMilliseconds;
        }

        private TimeSpan BreadcrumbPauseDuration
        {
            get
            {
                if (_breadcrumbPauseIndefinitelyCheckBox.Checked)
                {
                    return TimeSpan.FromSeconds(-1);
                }

                return TimeSpan.FromMilliseconds((int)_breadcrumbPauseUpDown.Value);
            }

            set
            {
                if (value < TimeSpan.Zero)
                {
                    _breadcrumbPauseIndefinitelyCheckBox.Checked = true;
                }
                else
                {
                    _breadcrumbPauseIndefinitelyCheckBox.Checked = false;
                    _breadcrumbPauseUpDown.Value = (int)value.TotalMilliseconds;
                }
            }
        }

        private void _animateRouteForCheckBox_CheckedChanged(object sender, System.EventArgs e) => CheckAnimateRouteCheckBoxState();

        private void _playAnimationUpDown_ValueChanged(object sender, System.EventArgs e) => CheckAnimateRouteTimesLabel();

        private void CheckAnimateRouteCheckBoxState()
        {
            _fixedTimeRadioButton.Enabled = _fixedTimeUpDown.Enabled =
                _fixedSpeedRadioButton.Enabled =
                _playAnimationLabel.Enabled = _playAnimationIndefinitelyCheckBox.Enabled =
                _beforeAnimationPauseLabel.Enabled = _beforeAnimationPauseUpDown.Enabled = _beforeAnimationPauseMsLabel.Enabled =
                _breadcrumbPauseLabel.Enabled = _breadcrumbPauseUpDown.Enabled = _breadcrumbPauseMsLabel.Enabled = _animateRouteForCheckBox.Checked;

            CheckFixedTimeControls();
            CheckFixedSpeedControls();
            CheckPlayAnimationControls();
        }

        private void _fixedTimeRadioButton_CheckedChanged(object sender, System.EventArgs e) => CheckFixedTimeControls();

        private void CheckFixedTimeControls() => _fixedTimeUpDown.Enabled = _fixedTimeMsPerFloorLabel.Enabled = _fixedTimeRadioButton.Enabled && _fixedTimeRadioButton.Checked;

        private void _fixedSpeedRadioButton_CheckedChanged(object sender, System.EventArgs e) => CheckFixedSpeedControls();

        private void CheckFixedSpeedControls() => _fixedSpeedUpDown.Enabled = _fixedSpeedPixelsPerSecondLabel.Enabled = _fixedSpeedRadioButton.Enabled && _fixedSpeedRadioButton.Checked;

        private void _playAnimationIndefinitelyCheckBox_CheckedChanged(object sender, System.EventArgs e) => CheckPlayAnimationControls();

        private void CheckPlayAnimationControls() => _playAnimationUpDown.Enabled = _playAnimationTimesLabel.Enabled = _playAnimationIndefinitelyCheckBox.Enabled && !_playAnimationIndefinitelyCheckBox.Checked;

        private int PlayCount
        {
            get => _playAnimationIndefinitelyCheckBox.Checked ? 0 : (int)_playAnimationUpDown.Value;
            set
            {
                if (value < 1)
                {
                    _playAnimationIndefinitelyCheckBox.Checked = true;
                }
                else
                {
                    _playAnimationIndefinitelyCheckBox.Checked = false;
                    _playAnimationUpDown.Value = value;
                }
            }
        }

        private void CheckAnimateRouteTimesLabel() => _playAnimationTimesLabel.Text = (int)_playAnimationUpDown.Value == 1 ? "time" : "times";

        private void _breadcrumbPauseIndefinitelyCheckBox_CheckedChanged(object sender, System.EventArgs e) => CheckBreadcrumbPauseControls();

        private void CheckBreadcrumbPauseControls()
        {
            if (_breadcrumbPauseIndefinitelyCheckBox.Checked)
            {
                _breadcrumbPauseUpDown.Value = 0;
            }

            _breadcrumbPauseUpDown.Enabled = !_breadcrumbPauseIndefinitelyCheckBox.Checked;
        }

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

        private void InitializeComponent()
        {
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._groupBox = new System.Windows.Forms.GroupBox();
            this._breadcrumbPauseUpDown = new System.Windows.Forms.NumericUpDown();
            this._breadcrumbPauseMsLabel = new System.Windows.Forms.Label();
            this._breadcrumbPauseLabel = new System.Windows.Forms.Label();
            this._playAnimationIndefinitelyCheckBox = new System.Windows.Forms.CheckBox();
            this._playAnimationLabel = new System.Windows.Forms.Label();
            this._fixedSpeedUpDown = new System.Windows.Forms.NumericUpDown();
            this._fixedSpeedPixelsPerSecondLabel = new System.Windows.Forms.Label();
            this._fixedSpeedRadioButton = new System.Windows.Forms.RadioButton();
            this._fixedTimeRadioButton = new System.Windows.Forms.RadioButton();
            this._beforeAnimationPauseUpDown = new System.Windows.Forms.NumericUpDown();
            this._beforeAnimationPauseMsLabel = new System.Windows.Forms.Label();
            this._beforeAnimationPauseLabel = new System.Windows.Forms.Label();
            this._playAnimationTimesLabel = new System.Windows.Forms.Label();
            this._playAnimationUpDown = new System.Windows.Forms.NumericUpDown();
            this._fixedTimeUpDown = new System.Windows.Forms.NumericUpDown();
            this._fixedTimeMsPerFloorLabel = new System.Windows.Forms.Label();
            this._animateRouteForCheckBox = new System.Windows.Forms.CheckBox();
            this._breadcrumbPauseIndefinitelyCheckBox = new System.Windows.Forms.CheckBox();
            this._groupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._breadcrumbPauseUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fixedSpeedUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._beforeAnimationPauseUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._playAnimationUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fixedTimeUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(259, 209);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 100;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(340, 209);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 101;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _groupBox
            // 
            this._groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBox.Controls.Add(this._breadcrumbPauseIndefinitelyCheckBox);
            this._groupBox.Controls.Add(this._breadcrumbPauseUpDown);
            this._groupBox.Controls.Add(this._breadcrumbPauseMsLabel);
            this._groupBox.Controls.Add(this._breadcrumbPauseLabel);
            this._groupBox.Controls.Add(this._playAnimationIndefinitelyCheckBox);
            this._groupBox.Controls.Add(this._playAnimationLabel);
            this._groupBox.Controls.Add(this._fixedSpeedUpDown);
            this._groupBox.Controls.Add(this._fixedSpeedPixelsPerSecondLabel);
            this._groupBox.Controls.Add(this._fixedSpeedRadioButton);
            this._groupBox.Controls.Add(this._fixedTimeRadioButton);
            this._groupBox.Controls.Add(this._beforeAnimationPauseUpDown);
            this._groupBox.Controls.Add(this._beforeAnimationPauseMsLabel);
            this._groupBox.Controls.Add(this._beforeAnimationPauseLabel);
            this._groupBox.Controls.Add(this._playAnimationTimesLabel);
            this._groupBox.Controls.Add(this._playAnimationUpDown);
            this._groupBox.Controls.Add(this._fixedTimeUpDown);
            this._groupBox.Controls.Add(this._fixedTimeMsPerFloorLabel);
            this._groupBox.Controls.Add(this._animateRouteForCheckBox);
            this._groupBox.Location = new System.Drawing.Point(12, 12);
            this._groupBox.Name = "_groupBox";
            this._groupBox.Size = new System.Drawing.Size(403, 191);
            this._groupBox.TabIndex = 0;
            this._groupBox.TabStop = false;
            // 
            // _breadcrumbPauseUpDown
            // 
            this._breadcrumbPauseUpDown.Location = new System.Drawing.Point(163, 155);
            this._breadcrumbPauseUpDown.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this._breadcrumbPauseUpDown.Name = "_breadcrumbPauseUpDown";
            this._breadcrumbPauseUpDown.Size = new System.Drawing.Size(62, 20);
            this._breadcrumbPauseUpDown.TabIndex = 41;
            this._breadcrumbPauseUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // _breadcrumbPauseMsLabel
            // 
            this._breadcrumbPauseMsLabel.AutoSize = true;
            this._breadcrumbPauseMsLabel.Location = new System.Drawing.Point(231, 157);
            this._breadcrumbPauseMsLabel.Name = "_breadcrumbPauseMsLabel";
            this._breadcrumbPauseMsLabel.Size = new System.Drawing.Size(20, 13);
            this._breadcrumbPauseMsLabel.TabIndex = 42;
            this._breadcrumbPauseMsLabel.Text = "ms";
            // 
            // _breadcrumbPauseLabel
            // 
            this._breadcrumbPauseLabel.AutoSize = true;
            this._breadcrumbPauseLabel.Location = new System.Drawing.Point(22, 157);
            this._breadcrumbPauseLabel.Name = "_breadcrumbPauseLabel";
            this._breadcrumbPauseLabel.Size = new System.Drawing.Size(135, 13);
            this._breadcrumbPauseLabel.TabIndex = 40;
            this._breadcrumbPauseLabel.Text = "At ea&ch breadcrumb pause";
            // 
            // _playAnimationIndefinitelyCheckBox
            // 
            this._playAnimationIndefinitelyCheckBox.AutoSize = true;
            this._playAnimationIndefinitelyCheckBox.Location = new System.Drawing.Point(272, 104);
            this._playAnimationIndefinitelyCheckBox.Name = "_playAnimationIndefinitelyCheckBox";
            this._playAnimationIndefinitelyCheckBox.Size = new System.Drawing.Size(75, 17);
            this._playAnimationIndefinitelyCheckBox.TabIndex = 23;
            this._playAnimationIndefinitelyCheckBox.Text = "&indefinitely";
            this._playAnimationIndefinitelyCheckBox.UseVisualStyleBackColor = true;
            this._playAnimationIndefinitelyCheckBox.CheckedChanged += new System.EventHandler(this._playAnimationIndefinitelyCheckBox_CheckedChanged);
            // 
            // _playAnimationLabel
            // 
            this._playAnimationLabel.AutoSize = true;
            this._playAnimationLabel.Location = new System.Drawing.Point(65, 105);
            this._playAnimationLabel.Name = "_playAnimationLabel";
            this._playAnimationLabel.Size = new System.Drawing.Size(75, 13);
            this._playAnimationLabel.TabIndex = 20;
            this._playAnimationLabel.Text = "&Play animation";
            // 
            // _fixedSpeedUpDown
            // 
            this._fixedSpeedUpDown.Location = new System.Drawing.Point(163, 69);
            this._fixedSpeedUpDown.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this._fixedSpeedUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._fixedSpeedUpDown.Name = "_fixedSpeedUpDown";
            this._fixedSpeedUpDown.Size = new System.Drawing.Size(62, 20);
            this._fixedSpeedUpDown.TabIndex = 12;
            this._fixedSpeedUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._fixedSpeedUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // _fixedSpeedPixelsPerSecondLabel
            // 
            this._fixedSpeedPixelsPerSecondLabel.AutoSize = true;
            this._fixedSpeedPixelsPerSecondLabel.Location = new System.Drawing.Point(231, 71);
            this._fixedSpeedPixelsPerSecondLabel.Name = "_fixedSpeedPixelsPerSecondLabel";
            this._fixedSpeedPixelsPerSecondLabel.Size = new System.Drawing.Size(89, 13);
            this._fixedSpeedPixelsPerSecondLabel.TabIndex = 13;
            this._fixedSpeedPixelsPerSecondLabel.Text = "pixels per second";
            // 
            // _fixedSpeedRadioButton
            // 
            this._fixedSpeedRadioButton.AutoSize = true;
            this._fixedSpeedRadioButton.Location = new System.Drawing.Point(22, 69);
            this._fixedSpeedRadioButton.Name = "_fixedSpeedRadioButton";
            this._fixedSpeedRadioButton.Size = new System.Drawing.Size(100, 17);
            this._fixedSpeedRadioButton.TabIndex = 11;
            this._fixedSpeedRadioButton.Text = "a fixed &speed of";
            this._fixedSpeedRadioButton.UseVisualStyleBackColor = true;
            this._fixedSpeedRadioButton.CheckedChanged += new System.EventHandler(this._fixedSpeedRadioButton_CheckedChanged);
            // 
            // _fixedTimeRadioButton
            // 
            this._fixedTimeRadioButton.AutoSize = true;
            this._fixedTimeRadioButton.Checked = true;
            this._fixedTimeRadioButton.Location = new System.Drawing.Point(23, 43);
            this._fixedTimeRadioButton.Name = "_fixedTimeRadioButton";
            this._fixedTimeRadioButton.Size = new System.Drawing.Size(90, 17);
            this._fixedTimeRadioButton.TabIndex = 1;
            this._fixedTimeRadioButton.TabStop = true;
            this._fixedTimeRadioButton.Text = "a fixed &time of";
            this._fixedTimeRadioButton.UseVisualStyleBackColor = true;
            this._fixedTimeRadioButton.CheckedChanged += new System.EventHandler(this._fixedTimeRadioButton_CheckedChanged);
            // 
            // _beforeAnimationPauseUpDown
            // 
            this._beforeAnimationPauseUpDown.Location = new System.Drawing.Point(163, 129);
            this._beforeAnimationPauseUpDown.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this._beforeAnimationPauseUpDown.Name = "_beforeAnimationPauseUpDown";
            this._beforeAnimationPauseUpDown.Size = new System.Drawing.Size(62, 20);
            this._beforeAnimationPauseUpDown.TabIndex = 31;
            this._beforeAnimationPauseUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // _beforeAnimationPauseMsLabel
            // 
            this._beforeAnimationPauseMsLabel.AutoSize = true;
            this._beforeAnimationPauseMsLabel.Location = new System.Drawing.Point(231, 131);
            this._beforeAnimationPauseMsLabel.Name = "_beforeAnimationPauseMsLabel";
            this._beforeAnimationPauseMsLabel.Size = new System.Drawing.Size(20, 13);
            this._beforeAnimationPauseMsLabel.TabIndex = 32;
            this._beforeAnimationPauseMsLabel.Text = "ms";
            // 
            // _beforeAnimationPauseLabel
            // 
            this._beforeAnimationPauseLabel.AutoSize = true;
            this._beforeAnimationPauseLabel.Location = new System.Drawing.Point(22, 131);
            this._beforeAnimationPauseLabel.Name = "_beforeAnimationPauseLabel";
            this._beforeAnimationPauseLabel.Size = new System.Drawing.Size(118, 13);
            this._beforeAnimationPauseLabel.TabIndex = 30;
            this._beforeAnimationPauseLabel.Text = "&Before animation pause";
            // 
            // _playAnimationTimesLabel
            // 
            this._playAnimationTimesLabel.AutoSize = true;
            this._playAnimationTimesLabel.Location = new System.Drawing.Point(231, 105);
            this._playAnimationTimesLabel.Name = "_playAnimationTimesLabel";
            this._playAnimationTimesLabel.Size = new System.Drawing.Size(26, 13);
            this._playAnimationTimesLabel.TabIndex = 22;
            this._playAnimationTimesLabel.Text = "time";
            // 
            // _playAnimationUpDown
            // 
            this._playAnimationUpDown.Location = new System.Drawing.Point(163, 103);
            this._playAnimationUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._playAnimationUpDown.Name = "_playAnimationUpDown";
            this._playAnimationUpDown.Size = new System.Drawing.Size(62, 20);
            this._playAnimationUpDown.TabIndex = 21;
            this._playAnimationUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._playAnimationUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._playAnimationUpDown.ValueChanged += new System.EventHandler(this._playAnimationUpDown_ValueChanged);
            // 
            // _fixedTimeUpDown
            // 
            this._fixedTimeUpDown.Location = new System.Drawing.Point(163, 43);
            this._fixedTimeUpDown.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._fixedTimeUpDown.Name = "_fixedTimeUpDown";
            this._fixedTimeUpDown.Size = new System.Drawing.Size(62, 20);
            this._fixedTimeUpDown.TabIndex = 2;
            this._fixedTimeUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._fixedTimeUpDown.Value = new decimal(new int[] {
            3000,
            0,
            0,
            0});
            // 
            // _fixedTimeMsPerFloorLabel
            // 
            this._fixedTimeMsPerFloorLabel.AutoSize = true;
            this._fixedTimeMsPerFloorLabel.Location = new System.Drawing.Point(231, 45);
            this._fixedTimeMsPerFloorLabel.Name = "_fixedTimeMsPerFloorLabel";
            this._fixedTimeMsPerFloorLabel.Size = new System.Drawing.Size(85, 13);
            this._fixedTimeMsPerFloorLabel.TabIndex = 3;
            this._fixedTimeMsPerFloorLabel.Text = "ms for each floor";
            // 
            // _animateRouteForCheckBox
            // 
            this._animateRouteForCheckBox.AutoSize = true;
            this._animateRouteForCheckBox.Location = new System.Drawing.Point(6, 20);
            this._animateRouteForCheckBox.Name = "_animateRouteForCheckBox";
            this._animateRouteForCheckBox.Size = new System.Drawing.Size(106, 17);
            this._animateRouteForCheckBox.TabIndex = 0;
            this._animateRouteForCheckBox.Text = "&Animate route for";
            this._animateRouteForCheckBox.UseVisualStyleBackColor = true;
            this._animateRouteForCheckBox.CheckedChanged += new System.EventHandler(this._animateRouteForCheckBox_CheckedChanged);
            // 
            // _breadcrumbPauseIndefinitelyCheckBox
            // 
            this._breadcrumbPauseIndefinitelyCheckBox.AutoSize = true;
            this._breadcrumbPauseIndefinitelyCheckBox.Location = new System.Drawing.Point(272, 156);
            this._breadcrumbPauseIndefinitelyCheckBox.Name = "_breadcrumbPauseIndefinitelyCheckBox";
            this._breadcrumbPauseIndefinitelyCheckBox.Size = new System.Drawing.Size(75, 17);
            this._breadcrumbPauseIndefinitelyCheckBox.TabIndex = 43;
            this._breadcrumbPauseIndefinitelyCheckBox.Text = "i&ndefinitely";
            this._breadcrumbPauseIndefinitelyCheckBox.UseVisualStyleBackColor = true;
            this._breadcrumbPauseIndefinitelyCheckBox.CheckedChanged += new System.EventHandler(this._breadcrumbPauseIndefinitelyCheckBox_CheckedChanged);
            // 
            // RouteAnimationDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(427, 244);
            this.Controls.Add(this._groupBox);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RouteAnimationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Route Animation";
            this._groupBox.ResumeLayout(false);
            this._groupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._breadcrumbPauseUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fixedSpeedUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._beforeAnimationPauseUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._playAnimationUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fixedTimeUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
