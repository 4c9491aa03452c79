/*
 * Edits the tuner, video input, channel and display settings of a TvContent object inside a
 * WinForms control. Read copies a TvContent into the controls and Write copies them back. The
 * tuner combo is bound to _tunerItems, while _tunerMap keeps every TunerItem by tuner type so
 * items taken out of the list can be put back. Selecting a tuner runs a Configure method that
 * enables only that tuner's inputs and may move the checked radio button. Checking a radio button
 * runs a handler that enables only the channel boxes that input uses. InitializeComponent must run
 * before any other setup, because the other setup code uses the controls it creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    public class TvPropertiesControl : EntityPropertiesControl
    {
        private IContainer components;
        private Label label1;
        private CheckBox audioMutedCheckBox;
        private NumericUpDown channelUpDown;
        private CheckBox checkBoxClosedCaption;
        private Label label2;
        private ComboBox sizeModeComboBox;
        private NumericUpDown _subChannelControl;
        private ComboBox TunerTypeCombo;
        private Label label3;
        private GroupBox VideoInput;
        private RadioButton NTSC;
        private RadioButton QAM;
        private RadioButton ATSC;
        private RadioButton HDMI;
        private RadioButton Component;
        private NumericUpDown PhysicalChannelUpDown;
        private Label label4;
        private Label label5;

        /// <summary>
        /// Holds all five TunerItem instances for the life of the control, even after they are
        /// removed from _tunerItems. Its indexer throws KeyNotFoundException for a tuner type that
        /// is not one of the five.
        /// </summary>
        private readonly Dictionary<TvContent.TunerTypeEnum, TunerItem> _tunerMap = new Dictionary<TvContent.TunerTypeEnum, TunerItem>();
        /// <summary>
        /// Acts as the combo's DataSource, so adding or removing items here changes the drop-down
        /// list directly.
        /// </summary>
        private readonly BindingList<TunerItem> _tunerItems = new BindingList<TunerItem>();
        public TvPropertiesControl()
        {
            InitializeComponent();
            InitializeTunerItems();
            InitializeSizeModeComboBox();
            CheckCustomTvSizeTextBox();
        }

        private void InitializeSizeModeComboBox()
        {
            sizeModeComboBox.BeginUpdate();
            sizeModeComboBox.Items.Clear();
            sizeModeComboBox.Items.Add("Maximize but maintain aspect ratio");
            sizeModeComboBox.Items.Add("Stretch to completely fill window");
            sizeModeComboBox.EndUpdate();
            // The item order has to match the SizeMode numbers, because Read casts the enum to an
            // index and Write casts the index back.
            sizeModeComboBox.SelectedIndex = 0;
        }

        private void InitializeTunerItems()
        {
            _tunerItems.Add(new TunerItem(TvContent.TunerTypeEnum.HauppaugeHvr950Q, "Hauppauge HVR-950Q"));
            _tunerItems.Add(new TunerItem(TvContent.TunerTypeEnum.Colossus, "Hauppauge Colossus (not supported)"));
            _tunerItems.Add(new TunerItem(TvContent.TunerTypeEnum.HauppaugeHdpvr2, "Hauppauge HDPVR2"));
            _tunerItems.Add(new TunerItem(TvContent.TunerTypeEnum.BlackMagicDesign, "Blackmagic Design Intensity Pro/ Shuttle (not supported)"));
            _tunerItems.Add(new TunerItem(TvContent.TunerTypeEnum.HauppaugeHvr955Q,"Hauppauge HVR-955Q"));

            foreach (var item in _tunerItems)
            {
                _tunerMap[item.TunerType] = item;
            }

            // Clears the designer's placeholder strings, so the list comes only from _tunerItems.
            // Binding then selects the first item, which runs
            // ManufacturerCombo_SelectedIndexChanged for that tuner.
            TunerTypeCombo.Items.Clear();
            TunerTypeCombo.DataSource = _tunerItems;
            TunerTypeCombo.DisplayMember = "Description";
        }

        void CheckCustomTvSizeTextBox()
        {
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            TvContent tvContent = (TvContent)value;
            var tunerType = tvContent.TunerType;
            // Unsupported tuners stay in the list only when this content already uses one, so it
            // can still be shown.
            RemoveUnsupportedTuners(tunerType);
            var selectedTunerTypeItem = _tunerMap[tunerType];
            // Adds the item back, at the end of the list, when an earlier Read on the same control
            // removed it. For example, a first Read of a supported tuner removes both unsupported
            // items. A later Read of Colossus content then skips the Colossus removal and must
            // re-add that item here.
            if (!_tunerItems.Contains(selectedTunerTypeItem)) _tunerItems.Add(selectedTunerTypeItem);
            // Setting the tuner first runs its Configure method, which may check a default radio
            // button. The radio choice made below then replaces that default.
            TunerTypeCombo.SelectedItem = selectedTunerTypeItem;

            // Unsupported tuners, and composite or S-video input on the remaining HDMI/Component
            // tuner type, are shown as HDMI. Neither composite nor S-video has a radio button.
            if (selectedTunerTypeItem.IsObsolete
                || ((tvContent.InputType == TvContent.InputTypeEnum.CompositeVideo 
                     || tvContent.InputType == TvContent.InputTypeEnum.Svideo) 
                    && tunerType == TvContent.TunerTypeEnum.HauppaugeHdpvr2))
            {
                HDMI.Checked = true;
            }
            else
            {
                // For the two tuner types whose Configure method disables HDMI and Component,
                // composite or S-video content is shown as Digital Cable. Because of these two
                // branches, composite and S-video never reach the switch. Any input type without a
                // case leaves the radio buttons as they were.
                if ((tunerType == TvContent.TunerTypeEnum.HauppaugeHvr950Q || tunerType == TvContent.TunerTypeEnum.HauppaugeHvr955Q)
                    && (tvContent.InputType == TvContent.InputTypeEnum.CompositeVideo || tvContent.InputType == TvContent.InputTypeEnum.Svideo))
                {
                    QAM.Checked = true;
                }
                else
                {
                    switch (tvContent.InputType)
                    {
                        case TvContent.InputTypeEnum.ComponentVideo:
                            Component.Checked = true;
                            break;
                        case TvContent.InputTypeEnum.Hdmi:
                            HDMI.Checked = true;
                            break;
                        case TvContent.InputTypeEnum.Atsc:
                            ATSC.Checked = true;
                            break;
                        case TvContent.InputTypeEnum.DigitalCable:
                            QAM.Checked = true;
                            break;
                        case TvContent.InputTypeEnum.AnalogTv:
                            NTSC.Checked = true;
                            break;
                    }
                }
            }
            
            // NumericUpDown.Value throws ArgumentOutOfRangeException for values outside the
            // designer ranges: 0 to 158 for physical channel, 0 to 9999 for channel and 0 to 999
            // for sub channel.
            PhysicalChannelUpDown.Value = tvContent.PhysicalChannel;
            channelUpDown.Value = tvContent.Channel;
            _subChannelControl.Value = tvContent.SubChannel;
            audioMutedCheckBox.Checked = tvContent.AudioMuted;
            checkBoxClosedCaption.Checked = tvContent.ClosedCaptioning;
            if (tvContent.VideoWindowSizeMode == TvContent.SizeMode.Custom)
            {
                // The combo offers no Custom entry, so Read changes the passed-in content itself
                // to MaintainAspectRatio before it picks an index.
                tvContent.VideoWindowSizeMode = TvContent.SizeMode.MaintainAspectRatio;
            }

            sizeModeComboBox.SelectedIndex = (int)tvContent.VideoWindowSizeMode;             
         }
        public override void Write(object value)
        {
            TvContent tvContent = (TvContent) value;
            tvContent.PhysicalChannel = (int) PhysicalChannelUpDown.Value;
            tvContent.TunerType = ((TunerItem)TunerTypeCombo.SelectedItem).TunerType;
            // If no radio button is checked, InputType keeps its previous value.
            if (Component.Checked) tvContent.InputType = TvContent.InputTypeEnum.ComponentVideo;
            else if (HDMI.Checked) tvContent.InputType = TvContent.InputTypeEnum.Hdmi;
            else if (ATSC.Checked) tvContent.InputType = TvContent.InputTypeEnum.Atsc;
            else if (QAM.Checked) tvContent.InputType = TvContent.InputTypeEnum.DigitalCable;
            else if (NTSC.Checked) tvContent.InputType = TvContent.InputTypeEnum.AnalogTv;

            tvContent.PhysicalChannel = (int)PhysicalChannelUpDown.Value;
            tvContent.Channel = (int)channelUpDown.Value;
            tvContent.SubChannel = (int)_subChannelControl.Value;

            // Clears the channel numbers an input does not tune. Digital Cable keeps physical
            // channel and channel, while ATSC and analog keep all three values. For example, HDMI
            // with physical channel 35 is stored as 0/0/0. The Svideo and CompositeVideo cases
            // matter only when InputType was left unchanged above.
            switch (tvContent.InputType)
            {
                case TvContent.InputTypeEnum.ComponentVideo:
                    tvContent.PhysicalChannel = 0;
                    tvContent.Channel = 0;
                    tvContent.SubChannel = 0;
                    break;
                case TvContent.InputTypeEnum.Svideo:
                    tvContent.PhysicalChannel = 0;
                    tvContent.Channel = 0;
                    tvContent.SubChannel = 0;
                    break;
                case TvContent.InputTypeEnum.Hdmi:
                    tvContent.PhysicalChannel = 0;
                    tvContent.Channel = 0;
                    tvContent.SubChannel = 0;
                    break;
                case TvContent.InputTypeEnum.CompositeVideo:
                    tvContent.PhysicalChannel = 0;
                    tvContent.Channel = 0;
                    tvContent.SubChannel = 0;
                    break;
                case TvContent.InputTypeEnum.DigitalCable:
                    tvContent.SubChannel = 0;
                    break;
            }

            tvContent.AudioMuted = audioMutedCheckBox.Checked;
            tvContent.ClosedCaptioning = checkBoxClosedCaption.Checked;
            tvContent.VideoWindowSizeMode = (TvContent.SizeMode) sizeModeComboBox.SelectedIndex;
            tvContent.UseClipRectangle = false;
        }
        void RemoveUnsupportedTuners(TvContent.TunerTypeEnum tunerType)
        {
            // Removes each unsupported tuner unless it is the one this content uses.
            if (tunerType != TvContent.TunerTypeEnum.BlackMagicDesign) RemoveBlackMagic();
            if (tunerType != TvContent.TunerTypeEnum.Colossus) RemoveColossus();
        }
        void RemoveBlackMagic()
        {
            // BindingList.Remove returns false when the item is already gone, so a repeated Read
            // does not fail here.
            _tunerItems.Remove(_tunerMap[TvContent.TunerTypeEnum.BlackMagicDesign]);
        }
        void RemoveColossus()
        {
            _tunerItems.Remove(_tunerMap[TvContent.TunerTypeEnum.Colossus]);
        }

        /// <summary>
        /// The attributes hide this property from the designer's property grid and from designer
        /// code. Validation always passes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// These handlers do not test Checked, so each also runs when its button is unchecked. The
        /// enabled state depends on the handler that runs last. HDMI and Component disable all
        /// three channel boxes, ATSC enables all three, Digital Cable enables the physical channel
        /// and channel boxes, and NTSC enables only the physical channel box.
        /// </summary>
        private void HDMI_CheckedChanged(object sender, EventArgs e)
        {
            PhysicalChannelUpDown.Enabled = false;
            channelUpDown.Enabled = false;
            _subChannelControl.Enabled = false;
        }

        private void ATSC_CheckedChanged(object sender, EventArgs e)
        {
            PhysicalChannelUpDown.Enabled = true;
            channelUpDown.Enabled = true;
            _subChannelControl.Enabled = true;
        }

        private void Component_CheckedChanged(object sender, EventArgs e)
        {
            PhysicalChannelUpDown.Enabled = false;
            channelUpDown.Enabled = false;
            _subChannelControl.Enabled = false;
        }

        private void QAM_CheckedChanged(object sender, EventArgs e)
        {
            PhysicalChannelUpDown.Enabled = true;
            channelUpDown.Enabled = true;
            _subChannelControl.Enabled = false;
        }

        private void NTSC_CheckedChanged(object sender, EventArgs e)
        {
            PhysicalChannelUpDown.Enabled = true;
            channelUpDown.Enabled = false;
            _subChannelControl.Enabled = false;
        }

        private void ManufacturerCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also runs during binding and from Read. The cast assumes every combo item is a
            // TunerItem.
            var tunerTypeEnum = ((TunerItem)TunerTypeCombo.SelectedItem).TunerType;
            
            switch (tunerTypeEnum)
            {
                case TvContent.TunerTypeEnum.HauppaugeHvr950Q:
                    ConfigureHVR950QDialog();
                    break;
                case TvContent.TunerTypeEnum.HauppaugeHdpvr2:
                    ConfigureHDPVR2Dialog();
                    break;
                case TvContent.TunerTypeEnum.HauppaugeHvr955Q:
                    ConfigureHVR955QDialog();
                    break;
                case TvContent.TunerTypeEnum.BlackMagicDesign:
                    ConfigureIntensityDialog();
                    break;
                case TvContent.TunerTypeEnum.Colossus:
                    ConfigureColossusDialog();
                    break;
            }
        }
        /// <summary>
        /// Each Configure method enables the inputs the tuner allows and disables the rest.
        /// Disabling a button does not uncheck it, so a disallowed checked input is moved to the
        /// default: Digital Cable here, HDMI for the HDMI/Component tuners.
        /// </summary>
        private void ConfigureHVR950QDialog()
        {
            HDMI.Enabled = false;
            Component.Enabled = false;
            QAM.Enabled = true;
            ATSC.Enabled = true;
            NTSC.Enabled = true;

            if (HDMI.Checked || Component.Checked)
            {
                QAM.Checked = true;
            }
        }

        private void ConfigureHVR955QDialog()
        {
            HDMI.Enabled = false;
            Component.Enabled = false;
            QAM.Enabled = true;
            ATSC.Enabled = true;
            NTSC.Enabled = true;

            if (HDMI.Checked || Component.Checked)
            {
                QAM.Checked = true;
            }
        }

        private void ConfigureColossusDialog()
        {
            HDMI.Enabled = true;
            Component.Enabled = true;
            QAM.Enabled = false;
            ATSC.Enabled = false;
            NTSC.Enabled = false;

            if (QAM.Checked || ATSC.Checked || NTSC.Checked)
            {
                HDMI.Checked = true;
            }
        }

        private void ConfigureHDPVR2Dialog()
        {
            HDMI.Enabled = true;
            Component.Enabled = true;
            QAM.Enabled = false;
            ATSC.Enabled = false;
            NTSC.Enabled = false;

            if (QAM.Checked || ATSC.Checked || NTSC.Checked)
            {
                HDMI.Checked = true;
            }
        }

        private void ConfigureIntensityDialog()
        {
            HDMI.Enabled = true;
            Component.Enabled = true;
            QAM.Enabled = false;
            ATSC.Enabled = false;
            NTSC.Enabled = false;

            if (QAM.Checked || ATSC.Checked || NTSC.Checked)
            {
                HDMI.Checked = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout creates the channel boxes and the closed-caption box disabled; the
        /// radio handlers enable the channel boxes later. Its tuner strings are replaced by
        /// InitializeTunerItems.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.audioMutedCheckBox = new System.Windows.Forms.CheckBox();
            this.channelUpDown = new System.Windows.Forms.NumericUpDown();
            this.checkBoxClosedCaption = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.sizeModeComboBox = new System.Windows.Forms.ComboBox();
            this._subChannelControl = new System.Windows.Forms.NumericUpDown();
            this.TunerTypeCombo = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.VideoInput = new System.Windows.Forms.GroupBox();
            this.Component = new System.Windows.Forms.RadioButton();
            this.HDMI = new System.Windows.Forms.RadioButton();
            this.ATSC = new System.Windows.Forms.RadioButton();
            this.QAM = new System.Windows.Forms.RadioButton();
            this.NTSC = new System.Windows.Forms.RadioButton();
            this.PhysicalChannelUpDown = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.channelUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._subChannelControl)).BeginInit();
            this.VideoInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PhysicalChannelUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 160);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Channel  (VC):";
            // 
            // audioMutedCheckBox
            // 
            this.audioMutedCheckBox.AutoSize = true;
            this.audioMutedCheckBox.Location = new System.Drawing.Point(10, 237);
            this.audioMutedCheckBox.Name = "audioMutedCheckBox";
            this.audioMutedCheckBox.Size = new System.Drawing.Size(79, 17);
            this.audioMutedCheckBox.TabIndex = 12;
            this.audioMutedCheckBox.Text = "&Mute audio";
            this.audioMutedCheckBox.UseVisualStyleBackColor = true;
            // 
            // channelUpDown
            // 
            this.channelUpDown.Enabled = false;
            this.channelUpDown.Location = new System.Drawing.Point(143, 158);
            this.channelUpDown.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.channelUpDown.Name = "channelUpDown";
            this.channelUpDown.Size = new System.Drawing.Size(79, 20);
            this.channelUpDown.TabIndex = 9;
            // 
            // checkBoxClosedCaption
            // 
            this.checkBoxClosedCaption.AutoSize = true;
            this.checkBoxClosedCaption.Enabled = false;
            this.checkBoxClosedCaption.Location = new System.Drawing.Point(10, 214);
            this.checkBoxClosedCaption.Name = "checkBoxClosedCaption";
            this.checkBoxClosedCaption.Size = new System.Drawing.Size(110, 17);
            this.checkBoxClosedCaption.TabIndex = 11;
            this.checkBoxClosedCaption.Text = "Closed ca&ptioning";
            this.checkBoxClosedCaption.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 263);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Si&ze mode:";
            // 
            // sizeModeComboBox
            // 
            this.sizeModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sizeModeComboBox.FormattingEnabled = true;
            this.sizeModeComboBox.Location = new System.Drawing.Point(143, 260);
            this.sizeModeComboBox.Name = "sizeModeComboBox";
            this.sizeModeComboBox.Size = new System.Drawing.Size(234, 21);
            this.sizeModeComboBox.TabIndex = 13;
            // 
            // _subChannelControl
            // 
            this._subChannelControl.Enabled = false;
            this._subChannelControl.Location = new System.Drawing.Point(143, 188);
            this._subChannelControl.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this._subChannelControl.Name = "_subChannelControl";
            this._subChannelControl.Size = new System.Drawing.Size(79, 20);
            this._subChannelControl.TabIndex = 10;
            // 
            // TunerTypeCombo
            // 
            this.TunerTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TunerTypeCombo.FormattingEnabled = true;
            this.TunerTypeCombo.Items.AddRange(new object[] {
            "Hauppauge HVR-950Q",
            "Hauppauge Colossus (not supported)",
            "Hauppauge HDPVR2",
            "Blackmagic Design Intensity Pro/Shuttle (not supported)",
            "Hauppauge HVR-955Q"});
            this.TunerTypeCombo.Location = new System.Drawing.Point(7, 28);
            this.TunerTypeCombo.Name = "TunerTypeCombo";
            this.TunerTypeCombo.Size = new System.Drawing.Size(324, 21);
            this.TunerTypeCombo.TabIndex = 0;
            this.TunerTypeCombo.SelectedIndexChanged += new System.EventHandler(this.ManufacturerCombo_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(7, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Tuner Type";
            // 
            // VideoInput
            // 
            this.VideoInput.Controls.Add(this.Component);
            this.VideoInput.Controls.Add(this.HDMI);
            this.VideoInput.Controls.Add(this.ATSC);
            this.VideoInput.Controls.Add(this.QAM);
            this.VideoInput.Controls.Add(this.NTSC);
            this.VideoInput.Location = new System.Drawing.Point(6, 56);
            this.VideoInput.Name = "VideoInput";
            this.VideoInput.Size = new System.Drawing.Size(367, 70);
            this.VideoInput.TabIndex = 1;
            this.VideoInput.TabStop = false;
            this.VideoInput.Text = "Video Input";
            // 
            // Component
            // 
            this.Component.AutoSize = true;
            this.Component.Location = new System.Drawing.Point(96, 19);
            this.Component.Name = "Component";
            this.Component.Size = new System.Drawing.Size(79, 17);
            this.Component.TabIndex = 1;
            this.Component.TabStop = true;
            this.Component.Text = "&Component";
            this.Component.UseVisualStyleBackColor = true;
            this.Component.CheckedChanged += new System.EventHandler(this.Component_CheckedChanged);
            // 
            // HDMI
            // 
            this.HDMI.AutoSize = true;
            this.HDMI.Location = new System.Drawing.Point(28, 19);
            this.HDMI.Name = "HDMI";
            this.HDMI.Size = new System.Drawing.Size(53, 17);
            this.HDMI.TabIndex = 0;
            this.HDMI.TabStop = true;
            this.HDMI.Text = "&HDMI";
            this.HDMI.UseVisualStyleBackColor = true;
            this.HDMI.CheckedChanged += new System.EventHandler(this.HDMI_CheckedChanged);
            // 
            // ATSC
            // 
            this.ATSC.AutoSize = true;
            this.ATSC.Location = new System.Drawing.Point(26, 42);
            this.ATSC.Name = "ATSC";
            this.ATSC.Size = new System.Drawing.Size(53, 17);
            this.ATSC.TabIndex = 4;
            this.ATSC.TabStop = true;
            this.ATSC.Text = "&ATSC";
            this.ATSC.UseVisualStyleBackColor = true;
            this.ATSC.CheckedChanged += new System.EventHandler(this.ATSC_CheckedChanged);
            // 
            // QAM
            // 
            this.QAM.AutoSize = true;
            this.QAM.Location = new System.Drawing.Point(96, 42);
            this.QAM.Name = "QAM";
            this.QAM.Size = new System.Drawing.Size(84, 17);
            this.QAM.TabIndex = 5;
            this.QAM.TabStop = true;
            this.QAM.Text = "&Digital Cable";
            this.QAM.UseVisualStyleBackColor = true;
            this.QAM.CheckedChanged += new System.EventHandler(this.QAM_CheckedChanged);
            // 
            // NTSC
            // 
            this.NTSC.AutoSize = true;
            this.NTSC.Location = new System.Drawing.Point(190, 42);
            this.NTSC.Name = "NTSC";
            this.NTSC.Size = new System.Drawing.Size(113, 17);
            this.NTSC.TabIndex = 6;
            this.NTSC.TabStop = true;
            this.NTSC.Text = "&NTSC (Analog TV)";
            this.NTSC.UseVisualStyleBackColor = true;
            this.NTSC.CheckedChanged += new System.EventHandler(this.NTSC_CheckedChanged);
            // 
            // PhysicalChannelUpDown
            // 
            this.PhysicalChannelUpDown.Enabled = false;
            this.PhysicalChannelUpDown.Location = new System.Drawing.Point(143, 132);
            this.PhysicalChannelUpDown.Maximum = new decimal(new int[] { 158, 0, 0, 0 });
            this.PhysicalChannelUpDown.Name = "PhysicalChannelUpDown";
            this.PhysicalChannelUpDown.Size = new System.Drawing.Size(79, 20);
            this.PhysicalChannelUpDown.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 134);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(117, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "&Physical Channel  (RF):";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 190);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "S&ub Channel:";
            // 
            // TvPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.PhysicalChannelUpDown);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.VideoInput);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TunerTypeCombo);
            this.Controls.Add(this._subChannelControl);
            this.Controls.Add(this.sizeModeComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxClosedCaption);
            this.Controls.Add(this.channelUpDown);
            this.Controls.Add(this.audioMutedCheckBox);
            this.Controls.Add(this.label1);
            this.Name = "TvPropertiesControl";
            this.Size = new System.Drawing.Size(380, 295);
            ((System.ComponentModel.ISupportInitialize)(this.channelUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._subChannelControl)).EndInit();
            this.VideoInput.ResumeLayout(false);
            this.VideoInput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PhysicalChannelUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Does not override Equals, so Contains and Remove on _tunerItems compare references. That
        /// works because every lookup goes through the single instances stored in _tunerMap.
        /// </summary>
        private class TunerItem
        {
            public TunerItem(TvContent.TunerTypeEnum tunerType, string description)
            {
                TunerType = tunerType;
                Description = description;
            }

            public TvContent.TunerTypeEnum TunerType { get; }

            public string Description { get; }

            /// <summary>
            /// These are the same two tuner types that RemoveUnsupportedTuners removes; Read shows
            /// both with HDMI checked.
            /// </summary>
            public bool IsObsolete => TunerType == TvContent.TunerTypeEnum.BlackMagicDesign 
                                      || TunerType == TvContent.TunerTypeEnum.Colossus;
        }
    }
}
