/*
 * Edits a Channel's settings in a WinForms property panel: Read copies the channel into the
 * editors, the IsValid getter checks them, and Write copies them back onto a channel. The
 * constructor builds the controls, hooks the scaling handlers and fills the scaling list before
 * any data is read. Change handlers call the base class's CheckIsValid or RaiseStateChanged. Each
 * read of IsValid also switches the per-field tooltips on or off. The deployment ID is scrubbed on
 * every keystroke and checked against all other channels in the same tree through
 * CheckDeploymentId. Variables are kept in a private dictionary until Write copies them onto the
 * channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.Util;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI
{
    /// <summary>
    /// A property control for editing a Channel object.
    /// </summary>
    public partial class ChannelPropertiesControl : EntityPropertiesControl
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of the ChannelPropertiesControl class.
        /// </summary>
        public ChannelPropertiesControl()
        {
            // Must run first, because every line below uses controls it creates.
            InitializeComponent();

            // These two handlers are attached here and not in InitializeComponent, and before
            // InitializeScalingComboBox, so that setting SelectedIndex there already runs
            // CheckScalingComboBoxControls.
            scalingComboBox.SelectedIndexChanged += ScalingComboBox_SelectedIndexChanged;
            scalingBehaviorCustomSizeTextBox.TextChanged += ScalingBehaviorCustomSizeTextBox_TextChanged;
            // Both labels carry an asterisk in their text and are shown in bold.
            _deploymentIdLabel.Font = new System.Drawing.Font(_deploymentIdLabel.Font, System.Drawing.FontStyle.Bold);
            _nameLabel.Font = new System.Drawing.Font(_nameLabel.Font, System.Drawing.FontStyle.Bold);

            // Order matters: the combo must be filled before CheckScalingComboBoxControls reads
            // SelectedIndex, and the drop-down must be built before CheckAlignmentControls sets
            // its Enabled state.
            InitializeScalingComboBox();
            CheckScalingComboBoxControls();
            InitializeAlignmentDropDown();
            CheckAlignmentControls();
        }

        #endregion

        #region Override methods and properties

        /// <summary>
        /// The hosted ContentAlignmentPropertyControl must exist before Read or Write, which get
        /// and set its SelectedValue.
        /// </summary>
        private void InitializeAlignmentDropDown()
        {
            _alignmentControl = new ContentAlignmentPropertyControl();
            _alignmentDropDown.DropDownControl = _alignmentControl;
        }

        /// <summary>
        /// Re-runs validation on each edit, so the scaling tooltip follows the text as it is typed.
        /// </summary>
        private void ScalingBehaviorCustomSizeTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckIsValid();
        }

        private void ScalingComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckScalingComboBoxControls();
        }
        
        /// <summary>
        /// The combo index is cast straight to ScalingBehavior, so the item order in
        /// InitializeScalingComboBox must match the enum's numeric values. Setting a value with no
        /// matching item makes ComboBox throw ArgumentOutOfRangeException.
        /// </summary>
        private ScalingBehavior SelectedScalingBehavior
        {
            get { return ((ScalingBehavior)scalingComboBox.SelectedIndex); }
            set { scalingComboBox.SelectedIndex = (int)value; }
        }

        private void CheckScalingComboBoxControls()
        {
            // The custom size box is enabled only for CustomSize. Its text is kept when it is
            // disabled, and Write still parses it.
            scalingBehaviorCustomSizeTextBox.Enabled = SelectedScalingBehavior == ScalingBehavior.CustomSize;
            CheckIsValid();
        }

        private void InitializeScalingComboBox()
        {
            // BeginUpdate and EndUpdate suppress redraws while the list is rebuilt.
            scalingComboBox.BeginUpdate();
            scalingComboBox.Items.Clear();
            scalingComboBox.Items.Add("Always show templates and content at their actual size");
            scalingComboBox.Items.Add("Shrink templates and content if needed to fit the screen");
            scalingComboBox.Items.Add("Always show templates and content at a custom size:");
            scalingComboBox.EndUpdate();

            // Raises SelectedIndexChanged, which enables or disables the custom size box.
            scalingComboBox.SelectedIndex = (int)ScalingBehavior.ActualSize;
        }

        /// <summary>
        /// Gets the value indicating whether the field are in 
        /// valid condition.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid
        {
            // All five checks always run, with no early return, so every tooltip reflects the
            // current input even when an earlier check has failed.
            get
            {
                Boolean isValid;

                // The check uses the trimmed text, so a name of "   " counts as empty, matching
                // the trim done in Write.
                isValid = _nameTextBox.Text.Trim().Length > 0;

                if (isValid)
                {
                    _toolTipName.Active = false;
                }
                else
                {
                    _toolTipName.SetToolTip(_nameLabel, @"The name cannot be empty.");
                    _toolTipName.Active = true;
                }

                Boolean isScalingValid;
                // The custom size text is checked only when CustomSize is selected; otherwise any
                // text passes.
                if (SelectedScalingBehavior == ScalingBehavior.CustomSize)
                {
                    isScalingValid = ContentManager.Util.Forms.Is2DTextValidAndPositive(scalingBehaviorCustomSizeTextBox.Text, ContentManager.Util.Forms.SizeSeparators);
                }
                else
                {
                    isScalingValid = true;
                }

                if (isScalingValid)
                {
                    _toolTipScaling.Active = false;
                }
                else
                {
                    _toolTipScaling.SetToolTip(scalingBehaviorCustomSizeTextBox, @"Custom scaling size must be two dimensions, for example, 1024x768.");
                    _toolTipScaling.Active = true;
                }

                Boolean isIdleTimerDurationValid;

                // An unchecked idle timer always passes. When checked, the duration is compared in
                // seconds against Channel.MinimumIdleTimerDuration.
                isIdleTimerDurationValid = !_checkBoxIdleTimer.Checked || _idleTimerDuration.Value.TotalSeconds >= Channel.MinimumIdleTimerDuration.TotalSeconds;

                if (isIdleTimerDurationValid)
                {
                    _toolTipIdleTimer.Active = false;
                }
                else
                {
                    _toolTipIdleTimer.SetToolTip(_checkBoxIdleTimer, @"The idle timer duration must be at least " + Channel.MinimumIdleTimerDuration.TotalSeconds.ToString() + @" seconds.");
                    _toolTipIdleTimer.Active = true;
                }

                String scrubbedDeploymentId = RemoteConnectionPropertiesViewModel.ScrubDeploymentId(_deploymentIdTextBox.Text, false);

                // A scrubbed ID shorter than the typed text means the scrub removed characters,
                // which counts as invalid. For example, 5 typed characters scrubbed to 4 fail this
                // check even though 4 is non-empty.
                Boolean isDeploymentIdValid = scrubbedDeploymentId.Length > 0 && scrubbedDeploymentId.Length == _deploymentIdTextBox.Text.Length;

                if (isDeploymentIdValid)
                {
                    // This needs _channel, which Read sets; the lookup starts from its tree and
                    // skips that channel itself.
                    var dupChannel = CheckDeploymentId(_channel, scrubbedDeploymentId);

                    isDeploymentIdValid = dupChannel == null;

                    if (isDeploymentIdValid)
                    {
                        _toolTipDeploymentId.Active = false;
                    }
                    else
                    {
                        // The wording depends on the conflicting object's type: a Machine is named
                        // "Channel" and any other Channel is named "Takeover".
                        _toolTipDeploymentId.SetToolTip(_deploymentIdLabel, $"The ID is in conflict with the deployment ID for the {(dupChannel is Machine ? "Channel" : "Takeover")} \"{dupChannel.Name}\".");
                        _toolTipDeploymentId.Active = true;
                    }
                }
                else
                {
                    _toolTipDeploymentId.SetToolTip(_deploymentIdLabel, @"The ID must be non-empty and can only contain simple letters and digits.");
                    _toolTipDeploymentId.Active = true;
                }

                Boolean isPollingIntervalValid = _pollingIntervalControl.IsValid;

                if (isPollingIntervalValid)
                {
                    _toolTipPollingInterval.Active = false;
                }
                else
                {
                    _toolTipPollingInterval.SetToolTip(_pollingIntervalLabel, @"Polling interval must be a valid time.");
                    _toolTipPollingInterval.Active = true;
                }

                return isValid && isScalingValid && isIdleTimerDurationValid && isDeploymentIdValid && isPollingIntervalValid;
            }
        }

        #endregion

        #region Caption property

        /// <summary>
        /// Gets the caption associated with this control.
        /// </summary>
        public override String Caption
        {
            get
            {
                // For example, a name of "Lobby" gives "Lobby Properties", and an empty name gives
                // just "Properties". The text is used untrimmed.
                String caption = @"Properties";

                TextBox nameTextBox = _nameTextBox;

                if (nameTextBox != null)
                {
                    String propertyValue = nameTextBox.Text;

                    if (!String.IsNullOrEmpty(propertyValue))
                        caption = propertyValue + ' ' + caption;
                }

                return caption;
            }
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Reads the properties of the given object.
        /// </summary>
        /// <param name="value"></param>
        public override void Read(object value, IDataProviderHelper provider)
        {
            // The cast throws InvalidCastException for anything that is not a Channel. _channel is
            // stored before any editor is filled, so validation and the variables dialog refer to
            // this channel.
            Channel channel = (Channel)value;
            _channel = channel;
            
            base.Read(value, provider);

            _nameTextBox.Text = channel.Name;
            _descriptionTextBox.Text = channel.Description;
            _enabledCheckbox.Checked = channel.Enabled;
            // Setting this raises SelectedIndexChanged, which enables or disables the custom size
            // box for the loaded value.
            SelectedScalingBehavior = channel.ContentScalingBehavior;
            scalingBehaviorCustomSizeTextBox.Text = ContentManager.Util.Forms.SizeToText(_channel.ContentScalingBehaviorCustomSize, null);
            _alignmentCheckBox.Checked = channel.IsContentAligned; 
            _alignmentControl.SelectedValue = channel.ContentAlignment;
            _alwaysOnTopCheckBox.Checked = channel.IsTopMost;
            // A zero IdleTimerDuration means the timer is off; Write turns an unchecked box back
            // into TimeSpan.Zero.
            _checkBoxIdleTimer.Checked = channel.IdleTimerDuration != TimeSpan.Zero;
            _idleTimerDuration.Value = channel.IdleTimerDuration;
            _deploymentIdTextBox.Text = channel.DeploymentId;
            SetVariables(channel.Variables);
            // A negative polling interval is clamped to 0 on the channel object itself, so reading
            // changes the model.
            if (channel.SuggestedPollingInterval < 0)
            {
                channel.SuggestedPollingInterval = 0;
            }
            _pollingIntervalControl.Value = TimeSpan.FromSeconds(channel.SuggestedPollingInterval);
            deleteUnusedContentCheckBox.Checked = channel.DeleteUnusedContent;

            // Since the data has changed, the state of this tab might have changed.
            RaiseStateChanged();
        }

        /// <summary>
        /// Writes the properties of the given object.
        /// </summary>
        /// <param name="value"></param>
        public override void Write(object value)
        {
            // Values are copied as entered, with no IsValid check here. Only the name is trimmed,
            // and the deployment ID arrives uppercase because the text box uses
            // CharacterCasing.Upper.
            Channel channel = (Channel)value;
            base.Write(value);

            channel.Name = _nameTextBox.Text.Trim();
            channel.Description = _descriptionTextBox.Text;
            channel.Enabled = _enabledCheckbox.Checked;
            channel.ContentScalingBehavior = SelectedScalingBehavior;
            // Parsed whether or not CustomSize is selected, so a disabled box still contributes
            // its text.
            channel.ContentScalingBehaviorCustomSize = ContentManager.Util.Forms.SizeFromText(scalingBehaviorCustomSizeTextBox.Text, null);
            channel.IsContentAligned = _alignmentCheckBox.Checked;
            channel.ContentAlignment = _alignmentControl.SelectedValue;
            channel.IsTopMost = _alwaysOnTopCheckBox.Checked;
            channel.IdleTimerDuration = _checkBoxIdleTimer.Checked ? _idleTimerDuration.Value : TimeSpan.Zero;
            channel.DeploymentId = _deploymentIdTextBox.Text;
            // A copy of the dictionary is assigned to the channel, so later SetVariables calls
            // on this control do not clear or refill the instance the channel holds.
            channel.Variables = new Dictionary<String, String>(_variables, Event.Comparer);
            // The cast truncates to whole seconds, so 90.7 seconds is stored as 90.
            channel.SuggestedPollingInterval = (int)_pollingIntervalControl.Value.TotalSeconds;
            channel.DeleteUnusedContent = deleteUnusedContentCheckBox.Checked;
        }

        /// <summary>
        /// Climbs Parent links to the root, then walks the tree breadth-first through Nodes. It
        /// returns the first Channel, other than the given instance by reference, whose
        /// DeploymentId matches case-insensitively, or null if none matches. The given channel must
        /// not be null.
        /// </summary>
        public static Channel CheckDeploymentId(Channel channel, string deploymentId)
        {
            ILevel machine = channel;

            while (machine.Parent != null)
            {
                machine = machine.Parent;
            }

            Queue<ILevel> queue = new Queue<ILevel>();
            queue.Enqueue(machine);

            while (queue.Count > 0)
            {
                var mpCandidate = queue.Dequeue();

                // Nodes that are null are skipped, so a leaf with no child collection ends that
                // branch.
                if (mpCandidate.Nodes != null)
                {
                    foreach (var onode in mpCandidate.Nodes)
                    {
                        queue.Enqueue(onode);
                    }
                }

                // The reference check excludes only the channel being edited, so another channel
                // with an equal ID is still reported.
                if (mpCandidate is Channel candChannel && !ReferenceEquals(channel, mpCandidate))
                {
                    if (string.Equals(deploymentId, candChannel.DeploymentId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return candChannel;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Clears and refills the existing dictionary rather than replacing it, so _variables keeps
        /// its Event.Comparer key comparison. A null argument leaves it empty.
        /// </summary>
        private void SetVariables(IDictionary<String, String> values)
        {
            _variables.Clear();

            if (values != null)
            {
                foreach (var key in values.Keys)
                {
                    _variables[key] = values[key];
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles the textChanged event of the Name TextBox.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event arguments.</param>
        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        /// <summary>
        /// Handles the click event of the "Edit Variables" button.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ButtonVariables_Click(object sender, EventArgs e)
        {
            IDictionary<String, String> values;

            // A null result from the dialog leaves the current variables unchanged.
            if (null != (values = DialogHelper.ShowVariablesDialog(_channel, _nameTextBox.Text, Context, Provider.Settings, _variables, this)))
                SetVariables(values);
        }

        private void DeploymentIdTextBox_TextChanged(object sender, EventArgs e)
        {
            // HandleDeploymentIdTextBoxTextChanged assigns Text, which raises TextChanged again;
            // this flag makes that nested call return at once.
            if (_isScrubbingDeploymentIdText)
            {
                return;
            }

            try
            {
                _isScrubbingDeploymentIdText = true;

                HandleDeploymentIdTextBoxTextChanged(sender as TextBox);
            }
            finally
            {
                // Reset in finally so that an exception during scrubbing does not leave the box
                // ignoring all later edits.
                _isScrubbingDeploymentIdText = false;
            }

            // Raised once per user edit, after scrubbing, rather than also for the nested change.
            RaiseStateChanged();
        }

        /// <summary>
        /// Moves the caret by however much the scrub changed the length, wherever the removed
        /// characters were. For example, if text of 6 characters with the caret at 4 is scrubbed to
        /// 5, the caret moves to 3; the result is clamped at 0.
        /// </summary>
        internal static void HandleDeploymentIdTextBoxTextChanged(TextBox textBox)
        {
            var selStart = textBox.SelectionStart;
            int origTxtLen = textBox.TextLength;

            textBox.Text = RemoteConnectionPropertiesViewModel.ScrubDeploymentId(textBox.Text, false);

            int deltaTxtSize = textBox.TextLength - origTxtLen;

            selStart += deltaTxtSize;

            if (selStart < 0)
            {
                selStart = 0;
            }

            textBox.SelectionStart = selStart;
        }

        private void PollingIntervalControl_ValueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void CheckBoxIdleTimer_CheckedChanged(object sender, EventArgs e)
        {
            // The duration editor is usable only while the idle timer box is checked.
            _idleTimerDuration.Enabled = ((CheckBox)sender).Checked;
            RaiseStateChanged();
        }

        private void IdleTimerDuration_ValueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void AlignmentCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckAlignmentControls();
        }

        private void CheckAlignmentControls()
        {
            // Equivalent to the Checked value itself: the alignment drop-down is enabled only
            // while alignment is on.
            _alignmentDropDown.Enabled = Boolean.Equals(_alignmentCheckBox.Checked, true);
        }

        #endregion

        #region Dispose method

        /// <summary>
        /// Releases resources held by the form.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltips created in InitializeComponent, so disposing it
            // releases them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Auto-generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._deploymentIdTextBox = new System.Windows.Forms.TextBox();
            this._deploymentIdLabel = new System.Windows.Forms.Label();
            this._descriptionLabel = new System.Windows.Forms.Label();
            this._descriptionTextBox = new System.Windows.Forms.TextBox();
            this._nameLabel = new System.Windows.Forms.Label();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._toolTipDeploymentId = new System.Windows.Forms.ToolTip(this.components);
            this._toolTipName = new System.Windows.Forms.ToolTip(this.components);
            this._buttonVariables = new System.Windows.Forms.Button();
            this._pollingIntervalLabel = new System.Windows.Forms.Label();
            this._pollingIntervalControl = new ContentManager.UI.Forms.Controls.TimeSpanControl();
            this._toolTipPollingInterval = new System.Windows.Forms.ToolTip(this.components);
            this._alignmentCheckBox = new System.Windows.Forms.CheckBox();
            this._idleTimerDuration = new ContentManager.UI.Forms.Controls.TimeSpanControl();
            this._checkBoxIdleTimer = new System.Windows.Forms.CheckBox();
            this.scalingComboBox = new System.Windows.Forms.ComboBox();
            this.scalingBehaviorCustomSizeTextBox = new System.Windows.Forms.TextBox();
            this._toolTipScaling = new System.Windows.Forms.ToolTip(this.components);
            this._toolTipIdleTimer = new System.Windows.Forms.ToolTip(this.components);
            this.deleteUnusedContentCheckBox = new System.Windows.Forms.CheckBox();
            this._alignmentDropDown = new ContentManager.UI.CustomDropDownControl();
            this._alwaysOnTopCheckBox = new System.Windows.Forms.CheckBox();
            this._displayGroupBox = new System.Windows.Forms.GroupBox();
            this._deploymentGroupBox = new System.Windows.Forms.GroupBox();
            this._enabledCheckbox = new System.Windows.Forms.CheckBox();
            this._displayGroupBox.SuspendLayout();
            this._deploymentGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _deploymentIdTextBox
            // 
            this._deploymentIdTextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this._deploymentIdTextBox.Location = new System.Drawing.Point(131, 23);
            this._deploymentIdTextBox.MaxLength = 64;
            this._deploymentIdTextBox.Name = "_deploymentIdTextBox";
            this._deploymentIdTextBox.Size = new System.Drawing.Size(115, 20);
            this._deploymentIdTextBox.TabIndex = 22;
            this._deploymentIdTextBox.TextChanged += new System.EventHandler(this.DeploymentIdTextBox_TextChanged);
            // 
            // _deploymentIdLabel
            // 
            this._deploymentIdLabel.AutoSize = true;
            this._deploymentIdLabel.Location = new System.Drawing.Point(6, 26);
            this._deploymentIdLabel.Name = "_deploymentIdLabel";
            this._deploymentIdLabel.Size = new System.Drawing.Size(99, 13);
            this._deploymentIdLabel.TabIndex = 21;
            this._deploymentIdLabel.Text = "Deplo&yment ID*:";
            // 
            // _descriptionLabel
            // 
            this._descriptionLabel.AutoSize = true;
            this._descriptionLabel.Location = new System.Drawing.Point(3, 31);
            this._descriptionLabel.Name = "_descriptionLabel";
            this._descriptionLabel.Size = new System.Drawing.Size(63, 13);
            this._descriptionLabel.TabIndex = 3;
            this._descriptionLabel.Text = "&Description:";
            // 
            // _descriptionTextBox
            // 
            this._descriptionTextBox.Location = new System.Drawing.Point(72, 28);
            this._descriptionTextBox.MaxLength = 1024;
            this._descriptionTextBox.Name = "_descriptionTextBox";
            this._descriptionTextBox.Size = new System.Drawing.Size(289, 20);
            this._descriptionTextBox.TabIndex = 4;
            // 
            // _nameLabel
            // 
            this._nameLabel.AutoSize = true;
            this._nameLabel.Location = new System.Drawing.Point(3, 5);
            this._nameLabel.Name = "_nameLabel";
            this._nameLabel.Size = new System.Drawing.Size(48, 13);
            this._nameLabel.TabIndex = 0;
            this._nameLabel.Text = "&Name*:";
            // 
            // _nameTextBox
            // 
            this._nameTextBox.Location = new System.Drawing.Point(72, 2);
            this._nameTextBox.MaxLength = 128;
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.Size = new System.Drawing.Size(289, 20);
            this._nameTextBox.TabIndex = 1;
            this._nameTextBox.TextChanged += new System.EventHandler(this.NameTextBox_TextChanged);
            // 
            // _toolTipDeploymentId
            // 
            this._toolTipDeploymentId.Active = false;
            // 
            // _buttonVariables
            // 
            this._buttonVariables.Location = new System.Drawing.Point(367, 0);
            this._buttonVariables.Name = "_buttonVariables";
            this._buttonVariables.Size = new System.Drawing.Size(75, 23);
            this._buttonVariables.TabIndex = 2;
            this._buttonVariables.Text = "&Variables";
            this._buttonVariables.UseVisualStyleBackColor = true;
            this._buttonVariables.Click += new System.EventHandler(this.ButtonVariables_Click);
            // 
            // _pollingIntervalLabel
            // 
            this._pollingIntervalLabel.AutoSize = true;
            this._pollingIntervalLabel.Location = new System.Drawing.Point(6, 52);
            this._pollingIntervalLabel.Name = "_pollingIntervalLabel";
            this._pollingIntervalLabel.Size = new System.Drawing.Size(78, 13);
            this._pollingIntervalLabel.TabIndex = 24;
            this._pollingIntervalLabel.Text = "&Polling interval:";
            // 
            // _pollingIntervalControl
            // 
            this._pollingIntervalControl.AutoSize = true;
            this._pollingIntervalControl.Location = new System.Drawing.Point(131, 49);
            this._pollingIntervalControl.Name = "_pollingIntervalControl";
            this._pollingIntervalControl.Size = new System.Drawing.Size(115, 20);
            this._pollingIntervalControl.TabIndex = 25;
            this._pollingIntervalControl.ValueChanged += new System.EventHandler(this.PollingIntervalControl_ValueChanged);
            // 
            // _alignmentCheckBox
            // 
            this._alignmentCheckBox.AutoSize = true;
            this._alignmentCheckBox.Location = new System.Drawing.Point(6, 60);
            this._alignmentCheckBox.Name = "_alignmentCheckBox";
            this._alignmentCheckBox.Size = new System.Drawing.Size(194, 17);
            this._alignmentCheckBox.TabIndex = 8;
            this._alignmentCheckBox.Text = "Alig&n templates smaller than screen:";
            this._alignmentCheckBox.UseVisualStyleBackColor = true;
            this._alignmentCheckBox.CheckedChanged += new System.EventHandler(this.AlignmentCheckBox_CheckedChanged);
            // 
            // _idleTimerDuration
            // 
            this._idleTimerDuration.AutoSize = true;
            this._idleTimerDuration.Location = new System.Drawing.Point(175, 77);
            this._idleTimerDuration.Margin = new System.Windows.Forms.Padding(4);
            this._idleTimerDuration.Name = "_idleTimerDuration";
            this._idleTimerDuration.Size = new System.Drawing.Size(57, 20);
            this._idleTimerDuration.TabIndex = 13;
            this._idleTimerDuration.ValueChanged += new System.EventHandler(this.IdleTimerDuration_ValueChanged);
            // 
            // _checkBoxIdleTimer
            // 
            this._checkBoxIdleTimer.AutoSize = true;
            this._checkBoxIdleTimer.Location = new System.Drawing.Point(6, 79);
            this._checkBoxIdleTimer.Name = "_checkBoxIdleTimer";
            this._checkBoxIdleTimer.Size = new System.Drawing.Size(162, 17);
            this._checkBoxIdleTimer.TabIndex = 12;
            this._checkBoxIdleTimer.Text = "&Reset playlist if no activity for";
            this._checkBoxIdleTimer.UseVisualStyleBackColor = true;
            this._checkBoxIdleTimer.CheckedChanged += new System.EventHandler(this.CheckBoxIdleTimer_CheckedChanged);
            // 
            // scalingComboBox
            // 
            this.scalingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.scalingComboBox.FormattingEnabled = true;
            this.scalingComboBox.Location = new System.Drawing.Point(6, 30);
            this.scalingComboBox.Margin = new System.Windows.Forms.Padding(2);
            this.scalingComboBox.Name = "scalingComboBox";
            this.scalingComboBox.Size = new System.Drawing.Size(286, 21);
            this.scalingComboBox.TabIndex = 6;
            // 
            // scalingBehaviorCustomSizeTextBox
            // 
            this.scalingBehaviorCustomSizeTextBox.Enabled = false;
            this.scalingBehaviorCustomSizeTextBox.Location = new System.Drawing.Point(297, 30);
            this.scalingBehaviorCustomSizeTextBox.Name = "scalingBehaviorCustomSizeTextBox";
            this.scalingBehaviorCustomSizeTextBox.Size = new System.Drawing.Size(78, 20);
            this.scalingBehaviorCustomSizeTextBox.TabIndex = 7;
            // 
            // deleteUnusedContentCheckBox
            // 
            this.deleteUnusedContentCheckBox.AutoSize = true;
            this.deleteUnusedContentCheckBox.Location = new System.Drawing.Point(9, 75);
            this.deleteUnusedContentCheckBox.Name = "deleteUnusedContentCheckBox";
            this.deleteUnusedContentCheckBox.Size = new System.Drawing.Size(273, 17);
            this.deleteUnusedContentCheckBox.TabIndex = 28;
            this.deleteUnusedContentCheckBox.Text = "Delete &unused content upon receiving a deployment";
            this.deleteUnusedContentCheckBox.UseVisualStyleBackColor = true;
            // 
            // _alignmentDropDown
            // 
            this._alignmentDropDown.Location = new System.Drawing.Point(206, 58);
            this._alignmentDropDown.Name = "_alignmentDropDown";
            this._alignmentDropDown.Size = new System.Drawing.Size(113, 21);
            this._alignmentDropDown.TabIndex = 9;
            this._alignmentDropDown.Text = "_alignmentDropDown";
            // 
            // _alwaysOnTopCheckBox
            // 
            this._alwaysOnTopCheckBox.AutoSize = true;
            this._alwaysOnTopCheckBox.Location = new System.Drawing.Point(325, 60);
            this._alwaysOnTopCheckBox.Name = "_alwaysOnTopCheckBox";
            this._alwaysOnTopCheckBox.Size = new System.Drawing.Size(92, 17);
            this._alwaysOnTopCheckBox.TabIndex = 10;
            this._alwaysOnTopCheckBox.Text = "&Always on top";
            this._alwaysOnTopCheckBox.UseVisualStyleBackColor = true;
            // 
            // _displayGroupBox
            // 
            this._displayGroupBox.Controls.Add(this.scalingComboBox);
            this._displayGroupBox.Controls.Add(this._alwaysOnTopCheckBox);
            this._displayGroupBox.Controls.Add(this.scalingBehaviorCustomSizeTextBox);
            this._displayGroupBox.Controls.Add(this._alignmentCheckBox);
            this._displayGroupBox.Controls.Add(this._alignmentDropDown);
            this._displayGroupBox.Location = new System.Drawing.Point(3, 108);
            this._displayGroupBox.Name = "_displayGroupBox";
            this._displayGroupBox.Size = new System.Drawing.Size(436, 104);
            this._displayGroupBox.TabIndex = 27;
            this._displayGroupBox.TabStop = false;
            this._displayGroupBox.Text = "Display and Behavior";
            // 
            // _deploymentGroupBox
            // 
            this._deploymentGroupBox.Controls.Add(this._deploymentIdLabel);
            this._deploymentGroupBox.Controls.Add(this.deleteUnusedContentCheckBox);
            this._deploymentGroupBox.Controls.Add(this._deploymentIdTextBox);
            this._deploymentGroupBox.Controls.Add(this._pollingIntervalLabel);
            this._deploymentGroupBox.Controls.Add(this._pollingIntervalControl);
            this._deploymentGroupBox.Location = new System.Drawing.Point(6, 218);
            this._deploymentGroupBox.Name = "_deploymentGroupBox";
            this._deploymentGroupBox.Size = new System.Drawing.Size(433, 102);
            this._deploymentGroupBox.TabIndex = 28;
            this._deploymentGroupBox.TabStop = false;
            this._deploymentGroupBox.Text = "Deployment Properties";
            // 
            // _enabledCheckbox
            // 
            this._enabledCheckbox.AutoSize = true;
            this._enabledCheckbox.Location = new System.Drawing.Point(6, 56);
            this._enabledCheckbox.Name = "_enabledCheckbox";
            this._enabledCheckbox.Size = new System.Drawing.Size(65, 17);
            this._enabledCheckbox.TabIndex = 29;
            this._enabledCheckbox.Text = "&Enabled";
            this._enabledCheckbox.UseVisualStyleBackColor = true;
            // 
            // ChannelPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._enabledCheckbox);
            this.Controls.Add(this._deploymentGroupBox);
            this.Controls.Add(this._displayGroupBox);
            this.Controls.Add(this._idleTimerDuration);
            this.Controls.Add(this._checkBoxIdleTimer);
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            this.Controls.Add(this._buttonVariables);
            this.Controls.Add(this._descriptionLabel);
            this.Controls.Add(this._descriptionTextBox);
            this.Name = "ChannelPropertiesControl";
            this.Size = new System.Drawing.Size(445, 326);
            this._displayGroupBox.ResumeLayout(false);
            this._displayGroupBox.PerformLayout();
            this._deploymentGroupBox.ResumeLayout(false);
            this._deploymentGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Data members

        /// <summary>
        /// A working copy that the Variables dialog edits and SetVariables refills in place; Write
        /// hands the channel a new dictionary built from it.
        /// </summary>
        private Dictionary<String, String> _variables = new Dictionary<String, String>(Event.Comparer);
        private ContentAlignmentPropertyControl _alignmentControl;

        /// <summary>
        /// True only while the deployment ID text is being rewritten by the scrub step.
        /// </summary>
        private bool _isScrubbingDeploymentIdText;
        /// <summary>
        /// The channel passed to the latest Read; it is null until then, and the deployment ID
        /// conflict check depends on it.
        /// </summary>
        private Channel _channel;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox _deploymentIdTextBox;
        private System.Windows.Forms.Label _deploymentIdLabel;
        private System.Windows.Forms.Label _descriptionLabel;
        private System.Windows.Forms.TextBox _descriptionTextBox;
        private System.Windows.Forms.Label _nameLabel;
        private System.Windows.Forms.TextBox _nameTextBox;
        private System.Windows.Forms.ToolTip _toolTipDeploymentId;
        private System.Windows.Forms.ToolTip _toolTipName;
        private System.Windows.Forms.Button _buttonVariables;
        private System.Windows.Forms.Label _pollingIntervalLabel;
        private ContentManager.UI.Forms.Controls.TimeSpanControl _pollingIntervalControl;
        private System.Windows.Forms.ToolTip _toolTipPollingInterval;
        private System.Windows.Forms.CheckBox _alignmentCheckBox;
        private ContentManager.UI.Forms.Controls.TimeSpanControl _idleTimerDuration;
        private System.Windows.Forms.CheckBox _checkBoxIdleTimer;
        private System.Windows.Forms.ComboBox scalingComboBox;
        private System.Windows.Forms.TextBox scalingBehaviorCustomSizeTextBox;
        private System.Windows.Forms.ToolTip _toolTipScaling;
        private System.Windows.Forms.ToolTip _toolTipIdleTimer;
        private System.Windows.Forms.CheckBox deleteUnusedContentCheckBox;
        private CustomDropDownControl _alignmentDropDown;
        private System.Windows.Forms.CheckBox _alwaysOnTopCheckBox;
        private System.Windows.Forms.GroupBox _displayGroupBox;
        private System.Windows.Forms.GroupBox _deploymentGroupBox;
        private System.Windows.Forms.CheckBox _enabledCheckbox;

        #endregion
    }
}
