/*
 * Modal dialog that edits an in transition and an out transition through two TransitionDataControl
 * instances, with bold labels beside them in a two-row table. The out control is limited to None,
 * Fade and Slide. ShowBothTransitionControls has to be set before the form loads. If it is false,
 * OnLoad collapses the out row and the label column and shrinks the dialog. The OK and Cancel
 * buttons are the accept and cancel buttons, so they close the dialog with the matching
 * DialogResult.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI
{
    public class TransitionsDialog : Form
    {
        #region Private Fields

        /// <summary>
        /// Set once in OnLoad and never cleared; after that, ShowBothTransitionControls can no
        /// longer be changed.
        /// </summary>
        private bool _isLoaded;
        private bool _showBothTransitionControls = true;

        #endregion

        #region Public Constructors

        public TransitionsDialog()
        {
            InitializeComponent();
            // Only the out control gets a restricted list; the in control keeps whatever
            // TransitionDataControl offers by default.
            _outControl.SetAvailableTransitions(new[]
            {
                TransitionMetadata.None,
                TransitionMetadata.Fade,
                TransitionMetadata.Slide,
            });
        }

        #endregion

        #region Protected Methods

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            _isLoaded = true;
            // The layout is collapsed only here, once, which is why the property setter throws
            // after load instead of updating the layout.
            if (!ShowBothTransitionControls)
                ShowOneTransitionControl();
        }

        #endregion

        #region Public Properties

        public bool ShowBothTransitionControls
        {
            get { return _showBothTransitionControls; }
            set
            {
                // Changing the value after load would have no visible effect, so the setter throws
                // rather than let the flag and the layout disagree.
                if (_isLoaded)
                    throw new System.InvalidOperationException("Cannot set ShowBothTransitionControls after dialog is loaded.");
                _showBothTransitionControls = value;
            }
        }

        /// <summary>
        /// At the designer panel height of 243 pixels, the form loses 243 / 2 = 121 pixels by
        /// integer division, roughly the space the collapsed out row used.
        /// </summary>
        private void ShowOneTransitionControl()
        {
            CollapseOutTransitionRow();
            HideLabelColumn();
            // Adjust the height of the dialog
            Height -= _tableLayoutPanel.Height / 2;
        }

        private void CollapseOutTransitionRow()
        {
            _outLabel.Visible = _outControl.Visible = false;
            // Row 1 holds the out label and out control. Making that row absolute with height 0
            // collapses it, in addition to hiding the two controls.
            var rowStyle = _tableLayoutPanel.RowStyles[1];
            rowStyle.SizeType = SizeType.Absolute;
            rowStyle.Height = 0;
        }

        private void HideLabelColumn()
        {
            // Column 0 holds both labels, so setting its width to 0 hides the "In:" label too,
            // leaving only the in control visible.
            _tableLayoutPanel.ColumnStyles[0].Width = 0;
        }

        /// <summary>
        /// The transition data lives in the controls themselves, so reading this property returns
        /// whatever the user has currently chosen.
        /// </summary>
        public TransitionData InTransition
        {
            get { return _inControl.Data; }
            set { _inControl.Data = value; }
        }
        public TransitionData OutTransition
        {
            get { return _outControl.Data; }
            set { _outControl.Data = value; }
        }

        #endregion

        #region Disposal

        // Variables used to clean up after the control.
        private System.ComponentModel.IContainer components;

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer support methods

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._groupBox = new System.Windows.Forms.GroupBox();
            this._tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this._outControl = new TransitionDataControl();
            this._inControl = new TransitionDataControl();
            this._outLabel = new System.Windows.Forms.Label();
            this._inLabel = new System.Windows.Forms.Label();
            this._groupBox.SuspendLayout();
            this._tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(252, 286);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 10;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(333, 286);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 11;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _groupBox
            // 
            this._groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBox.Controls.Add(this._tableLayoutPanel);
            this._groupBox.Location = new System.Drawing.Point(12, 12);
            this._groupBox.Name = "_groupBox";
            this._groupBox.Size = new System.Drawing.Size(396, 268);
            this._groupBox.TabIndex = 0;
            this._groupBox.TabStop = false;
            // 
            // _tableLayoutPanel
            // 
            this._tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tableLayoutPanel.ColumnCount = 2;
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanel.Controls.Add(this._outControl, 1, 1);
            this._tableLayoutPanel.Controls.Add(this._inControl, 1, 0);
            this._tableLayoutPanel.Controls.Add(this._outLabel, 0, 1);
            this._tableLayoutPanel.Controls.Add(this._inLabel, 0, 0);
            this._tableLayoutPanel.Location = new System.Drawing.Point(6, 19);
            this._tableLayoutPanel.Name = "_tableLayoutPanel";
            this._tableLayoutPanel.RowCount = 2;
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._tableLayoutPanel.Size = new System.Drawing.Size(384, 243);
            this._tableLayoutPanel.TabIndex = 4;
            // 
            // _outControl
            // 
            this._outControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._outControl.Location = new System.Drawing.Point(43, 124);
            this._outControl.Name = "_outControl";
            this._outControl.Size = new System.Drawing.Size(338, 116);
            this._outControl.TabIndex = 7;
            // 
            // _inControl
            // 
            this._inControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._inControl.Location = new System.Drawing.Point(43, 3);
            this._inControl.Name = "_inControl";
            this._inControl.Size = new System.Drawing.Size(338, 115);
            this._inControl.TabIndex = 5;
            // 
            // _outLabel
            // 
            this._outLabel.AutoSize = true;
            this._outLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._outLabel.Location = new System.Drawing.Point(3, 127);
            this._outLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._outLabel.Name = "_outLabel";
            this._outLabel.Size = new System.Drawing.Size(31, 13);
            this._outLabel.TabIndex = 6;
            this._outLabel.Text = "&Out:";
            // 
            // _inLabel
            // 
            this._inLabel.AutoSize = true;
            this._inLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._inLabel.Location = new System.Drawing.Point(3, 6);
            this._inLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._inLabel.Name = "_inLabel";
            this._inLabel.Size = new System.Drawing.Size(22, 13);
            this._inLabel.TabIndex = 4;
            this._inLabel.Text = "&In:";
            // 
            // TransitionsDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(420, 321);
            this.Controls.Add(this._groupBox);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TransitionsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Transitions";
            this._groupBox.ResumeLayout(false);
            this._tableLayoutPanel.ResumeLayout(false);
            this._tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.GroupBox _groupBox;
        private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel;
        private TransitionDataControl _outControl;
        private TransitionDataControl _inControl;
        private System.Windows.Forms.Label _outLabel;
        private System.Windows.Forms.Label _inLabel;
    }
}
