/*
 * Dialog that edits one hot spot sequence, made of spots drawn in the embedded
 * HotSpotSequenceControl, a script and an access code. The caller sets OtherHotSpots and
 * SelectedHotSpot, shows the form, then reads SelectedHotSpot back and checks WantsDelete.
 * CheckOkButton runs whenever spots, script, other sequences or the selected sequence change. It
 * enables OK only when there is at least one spot, a non-blank script and no overlap with another
 * sequence. The access code comes from a text box or, when IsAccessCodeSetByButton is true, from
 * AccessCodeRequested handlers reached through a button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.PlayerManagerLink;
using HotSpotUtil = ZalvaTro.WpfBridge.HotSpotUtil;

namespace ContentManager.UI
{
    public class HotSpotSequenceForm : Form
    {
        /// <summary>
        /// May stay null, which the overlap check treats as no overlap.
        /// </summary>
        private IEnumerable<PlayerHotSpotSequence> _otherHotSpots;
        /// <summary>
        /// Holds the code in button mode; it is changed only by the SelectedHotSpot setter and the
        /// access code button.
        /// </summary>
        private string _accessCodeFromButton;

        protected bool _wantsDelete;
        private bool _isAccessCodeSetByButton;

        public HotSpotSequenceForm()
        {
            InitializeComponent();

            // Keeps the gap between label and text box and moves the pair to the button's left
            // edge, so they take the button's place when it is hidden. With the designer values,
            // label 166 and text box 244 give an offset of 78; the button at 12 puts the label at
            // 12 and the text box at 90.
            int textBoxOffset = _accessCodeTextBox.Left - _accessCodeLabel.Left;

            _accessCodeLabel.Left = _accessCodeButton.Left;
            _accessCodeTextBox.Left = _accessCodeLabel.Left + textBoxOffset;

            IsAccessCodeSetByButton = false;

            AcceptButton = this._okButton;
            CancelButton = this._cancelButton;

            // No spots exist yet, so OK starts disabled.
            CheckOkButton();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            foreach (KeyValuePair<string, string> defaultMacroItem in HotSpotUtil.DefaultMacroItems)
            {
                // Each item shows the macro's key as its caption and keeps the text to insert in
                // Tag.
                this.macroMenuStrip.Items.Add(new ToolStripMenuItem(defaultMacroItem.Key, null, MacroMenuItem_Click) { Tag = defaultMacroItem.Value });
            }
        }

        private void MacroMenuItem_Click(object sender, EventArgs e)
        {
            string macroText = (string)((ToolStripMenuItem)sender).Tag + Environment.NewLine;

            try
            {
                // The macro goes in at the caret without replacing any selected text, and the
                // caret then moves past it. Setting Text raises TextChanged, which re-runs
                // CheckOkButton.
                int insertPosition = this._scriptTextBox.SelectionStart;
                this._scriptTextBox.Text = this._scriptTextBox.Text.Insert(insertPosition, macroText);
                this._scriptTextBox.SelectionStart = insertPosition + macroText.Length;
            }
            catch
            {
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<PlayerHotSpotSequence> OtherHotSpots
        {
            get { return _otherHotSpots; }
            set
            {
                _otherHotSpots = value;

                // Rechecks the button because new neighbours can add or remove an overlap.
                CheckOkButton();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlayerHotSpotSequence SelectedHotSpot
        {
            get
            {
                // A new object is built on every read, and the spots are copied to an array. The
                // access code is taken from whichever source the current mode uses.
                PlayerHotSpotSequence result = new PlayerHotSpotSequence
                {
                    AccessCode = IsAccessCodeSetByButton ? _accessCodeFromButton : _accessCodeTextBox.Text,
                    Spots = _hotSpotSequenceControl.Spots.ToArray(),
                    Script = this._scriptTextBox.Text
                };

                return result;
            }
            set
            {
                // Set IsAccessCodeSetByButton before assigning here, otherwise the code is stored
                // in the source the other mode reads; value must not be null.
                if (IsAccessCodeSetByButton)
                {
                    _accessCodeFromButton = value.AccessCode;
                }
                else
                {
                    _accessCodeTextBox.Text = value.AccessCode;
                }

                _hotSpotSequenceControl.Spots = value.Spots;
                this._scriptTextBox.Text = value.Script;

                // The Spots and Text setters may already have triggered the check, but this call
                // also covers a script that did not change and so raised no TextChanged.
                CheckOkButton();
            }
        }

        private void CheckOkButton()
        {
            bool overlap = _hotSpotSequenceControl.Overlaps(_otherHotSpots);

            this._errorLabel.Visible = overlap;

            // For example, two spots, script "x" and no overlap enable OK; a whitespace-only
            // script or any overlap disables it.
            this._okButton.Enabled = _hotSpotSequenceControl.Spots.Any() && !overlap && !string.IsNullOrWhiteSpace(this._scriptTextBox.Text);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanDelete
        {
            get { return this._deleteButton.Visible; }
            set { this._deleteButton.Visible = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool WantsDelete
        {
            get { return _wantsDelete; }
        }

        /// <summary>
        /// The delete button also carries DialogResult.OK, so it closes the dialog like OK and
        /// bypasses the OK enable rules; callers tell the two apart through WantsDelete, which is
        /// never reset.
        /// </summary>
        private void _deleteButton_Click(object sender, EventArgs e)
        {
            _wantsDelete = true;
        }

        private void _hotSpotSequenceControl_SpotsChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        private void _scriptTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        /// <summary>
        /// Handlers get the current button-mode code in Value and may replace it.
        /// </summary>
        public event EventHandler<FieldEventArgs<string>> AccessCodeRequested;

        protected virtual void OnAccessCodeRequested(FieldEventArgs<string> e)
        {
            AccessCodeRequested?.Invoke(this, e);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsAccessCodeSetByButton
        {
            get { return _isAccessCodeSetByButton; }
            set
            {
                _isAccessCodeSetByButton = value;
                this._accessCodeButton.Visible = value;
                // Only one source is visible at a time: the button in button mode, or the label
                // and text box otherwise.
                this._accessCodeLabel.Visible = this._accessCodeTextBox.Visible = !value;
            }
        }

        private void _accessCodeButton_Click(object sender, EventArgs e)
        {
            FieldEventArgs<string> args = new FieldEventArgs<string>(_accessCodeFromButton);

            OnAccessCodeRequested(args);

            // Whatever Value holds after the handlers have run becomes the stored code.
            _accessCodeFromButton = args.Value;
        }

        private void _macroButton_Click(object sender, EventArgs e)
        {
            // Opens the macro menu directly under the button by offsetting it by the button's
            // height.
            this.macroMenuStrip.Show(this._macroButton, 0, this._macroButton.Height);
        }

        /// <summary>
        /// Owns macroMenuStrip, which is created with this container and disposed with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this._hotSpotGroupBox = new System.Windows.Forms.GroupBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._deleteButton = new System.Windows.Forms.Button();
            this._scriptGroupBox = new System.Windows.Forms.GroupBox();
            this._macroButton = new System.Windows.Forms.Button();
            this._scriptTextBox = new System.Windows.Forms.TextBox();
            this._accessCodeButton = new System.Windows.Forms.Button();
            this.macroMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._accessCodeTextBox = new System.Windows.Forms.TextBox();
            this._accessCodeLabel = new System.Windows.Forms.Label();
            this._errorLabel = new System.Windows.Forms.Label();
            this._hotSpotSequenceControl = new ContentManager.UI.HotSpotSequenceControl();
            this._hotSpotGroupBox.SuspendLayout();
            this._scriptGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _hotSpotGroupBox
            // 
            this._hotSpotGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._hotSpotGroupBox.Controls.Add(this._errorLabel);
            this._hotSpotGroupBox.Controls.Add(this._hotSpotSequenceControl);
            this._hotSpotGroupBox.Location = new System.Drawing.Point(12, 12);
            this._hotSpotGroupBox.Name = "_hotSpotGroupBox";
            this._hotSpotGroupBox.Size = new System.Drawing.Size(383, 174);
            this._hotSpotGroupBox.TabIndex = 0;
            this._hotSpotGroupBox.TabStop = false;
            this._hotSpotGroupBox.Text = "Hot spots";
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(239, 403);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 40;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(320, 403);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 50;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _deleteButton
            // 
            this._deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._deleteButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._deleteButton.Location = new System.Drawing.Point(158, 403);
            this._deleteButton.Name = "_deleteButton";
            this._deleteButton.Size = new System.Drawing.Size(75, 23);
            this._deleteButton.TabIndex = 30;
            this._deleteButton.Text = "&Delete";
            this._deleteButton.UseVisualStyleBackColor = true;
            this._deleteButton.Click += new System.EventHandler(this._deleteButton_Click);
            // 
            // _scriptGroupBox
            // 
            this._scriptGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._scriptGroupBox.Controls.Add(this._macroButton);
            this._scriptGroupBox.Controls.Add(this._scriptTextBox);
            this._scriptGroupBox.Location = new System.Drawing.Point(12, 192);
            this._scriptGroupBox.Name = "_scriptGroupBox";
            this._scriptGroupBox.Size = new System.Drawing.Size(383, 160);
            this._scriptGroupBox.TabIndex = 10;
            this._scriptGroupBox.TabStop = false;
            this._scriptGroupBox.Text = "Script to execute";
            // 
            // _macroButton
            // 
            this._macroButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._macroButton.Image = global::ContentManager.UI.Properties.Resources.DownArrow;
            this._macroButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._macroButton.Location = new System.Drawing.Point(6, 126);
            this._macroButton.Name = "_macroButton";
            this._macroButton.Size = new System.Drawing.Size(75, 23);
            this._macroButton.TabIndex = 1;
            this._macroButton.Text = "&Macro";
            this._macroButton.UseVisualStyleBackColor = true;
            this._macroButton.Click += new System.EventHandler(this._macroButton_Click);
            // 
            // _scriptTextBox
            // 
            this._scriptTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._scriptTextBox.Location = new System.Drawing.Point(6, 19);
            this._scriptTextBox.Multiline = true;
            this._scriptTextBox.Name = "_scriptTextBox";
            this._scriptTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._scriptTextBox.Size = new System.Drawing.Size(371, 101);
            this._scriptTextBox.TabIndex = 0;
            this._scriptTextBox.TextChanged += new System.EventHandler(this._scriptTextBox_TextChanged);
            // 
            // _accessCodeButton
            // 
            this._accessCodeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._accessCodeButton.Location = new System.Drawing.Point(12, 367);
            this._accessCodeButton.Name = "_accessCodeButton";
            this._accessCodeButton.Size = new System.Drawing.Size(102, 23);
            this._accessCodeButton.TabIndex = 20;
            this._accessCodeButton.Text = "&Access Code...";
            this._accessCodeButton.UseVisualStyleBackColor = true;
            this._accessCodeButton.Click += new System.EventHandler(this._accessCodeButton_Click);
            // 
            // macroMenuStrip
            // 
            this.macroMenuStrip.Name = "macroMenuStrip";
            this.macroMenuStrip.Size = new System.Drawing.Size(61, 4);
            // 
            // _accessCodeTextBox
            // 
            this._accessCodeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._accessCodeTextBox.Location = new System.Drawing.Point(244, 369);
            this._accessCodeTextBox.Name = "_accessCodeTextBox";
            this._accessCodeTextBox.Size = new System.Drawing.Size(100, 20);
            this._accessCodeTextBox.TabIndex = 22;
            // 
            // _accessCodeLabel
            // 
            this._accessCodeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._accessCodeLabel.AutoSize = true;
            this._accessCodeLabel.Location = new System.Drawing.Point(166, 372);
            this._accessCodeLabel.Name = "_accessCodeLabel";
            this._accessCodeLabel.Size = new System.Drawing.Size(72, 13);
            this._accessCodeLabel.TabIndex = 21;
            this._accessCodeLabel.Text = "&Access code:";
            // 
            // _errorLabel
            // 
            this._errorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._errorLabel.ForeColor = System.Drawing.Color.Red;
            this._errorLabel.Location = new System.Drawing.Point(8, 83);
            this._errorLabel.Name = "_errorLabel";
            this._errorLabel.Size = new System.Drawing.Size(367, 21);
            this._errorLabel.TabIndex = 1;
            this._errorLabel.Text = "Error: another hot spot sequence overlaps this sequence";
            this._errorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _hotSpotSequenceControl
            // 
            this._hotSpotSequenceControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._hotSpotSequenceControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._hotSpotSequenceControl.DefaultHotSpotHeight = 50D;
            this._hotSpotSequenceControl.DefaultHotSpotWidth = 50D;
            this._hotSpotSequenceControl.Location = new System.Drawing.Point(6, 19);
            this._hotSpotSequenceControl.Name = "_hotSpotSequenceControl";
            this._hotSpotSequenceControl.Size = new System.Drawing.Size(371, 149);
            this._hotSpotSequenceControl.TabIndex = 0;
            this._hotSpotSequenceControl.SpotsChanged += new System.EventHandler(this._hotSpotSequenceControl_SpotsChanged);
            // 
            // HotSpotSequenceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 438);
            this.Controls.Add(this._accessCodeLabel);
            this.Controls.Add(this._accessCodeTextBox);
            this.Controls.Add(this._accessCodeButton);
            this.Controls.Add(this._scriptGroupBox);
            this.Controls.Add(this._deleteButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._hotSpotGroupBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HotSpotSequenceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Hot Spot Sequence";
            this._hotSpotGroupBox.ResumeLayout(false);
            this._scriptGroupBox.ResumeLayout(false);
            this._scriptGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox _hotSpotGroupBox;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _deleteButton;
        private System.Windows.Forms.GroupBox _scriptGroupBox;
        private System.Windows.Forms.TextBox _scriptTextBox;
        private System.Windows.Forms.Button _accessCodeButton;
        private HotSpotSequenceControl _hotSpotSequenceControl;
        private System.Windows.Forms.Button _macroButton;
        private System.Windows.Forms.ContextMenuStrip macroMenuStrip;
        private System.Windows.Forms.TextBox _accessCodeTextBox;
        private System.Windows.Forms.Label _accessCodeLabel;
        private System.Windows.Forms.Label _errorLabel;
    }
}
