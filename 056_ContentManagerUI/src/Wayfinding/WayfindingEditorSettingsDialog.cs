/*
 * Shows a modal settings form with seven color pickers, one for each kind of drawn element, and
 * exposes each picker's color as a property. The public constructor chains to the private one, so
 * the controls exist before one shared context is handed to every picker. The properties read and
 * write the pickers directly and keep no copy. Closing with Cancel therefore does not undo
 * changes, and reading a property afterwards returns whatever the picker holds.
 */
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Controls;

namespace ContentManager.UI.Wayfinding
{
    public class WayfindingEditorSettingsDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox1;
        private Button okButton;
        private Button cancelButton;
        private Label _inactivePathColorLabel;
        private VsColorPicker _inactivePathColorPicker;
        private VsColorPicker _selectedPathColorPicker;
        private Label _selectedPathColorLabel;
        private VsColorPicker _selectedLocationColorPicker;
        private Label _selectedLocationColorLabel;
        private VsColorPicker _locationColorPicker;
        private Label _locationColorLabel;
        private VsColorPicker _intersectionColorPicker;
        private Label _intersectionColorLabel;
        private VsColorPicker _areaColorPicker;
        private Label _areaColorLabel;
        private VsColorPicker _workspaceColorPicker;
        private Label _workspaceColorLabel;

        /// <summary>
        /// The call to this() runs InitializeComponent first, so the picker fields are not null
        /// when the context is assigned.
        /// </summary>
        public WayfindingEditorSettingsDialog(ZalvaTro.Download.Context.IPlayerContext context)
            : this()
        {
            // This chained assignment gives all seven pickers the same context object, so any
            // picker added to the form has to join the chain.
            _locationColorPicker.Context = _selectedLocationColorPicker.Context =
                _inactivePathColorPicker.Context = _selectedPathColorPicker.Context =
                _intersectionColorPicker.Context =
                _areaColorPicker.Context = _workspaceColorPicker.Context = context;
        }

        /// <summary>
        /// Private, so code outside the class must go through the constructor that supplies a
        /// context.
        /// </summary>
        private WayfindingEditorSettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each color property passes straight through to its picker; setting it before the form is
        /// shown seeds the picker's starting color.
        /// </summary>
        public System.Drawing.Color LocationColor
        {
            get { return _locationColorPicker.Color; }
            set { _locationColorPicker.Color = value; }
        }

        public System.Drawing.Color SelectedLocationColor
        {
            get { return _selectedLocationColorPicker.Color; }
            set { _selectedLocationColorPicker.Color = value; }
        }

        public System.Drawing.Color InactivePathColor
        {
            get { return _inactivePathColorPicker.Color; }
            set { _inactivePathColorPicker.Color = value; }
        }

        public System.Drawing.Color SelectedPathColor
        {
            get { return _selectedPathColorPicker.Color; }
            set { _selectedPathColorPicker.Color = value; }
        }

        public System.Drawing.Color IntersectionColor
        {
            get { return _intersectionColorPicker.Color; }
            set { _intersectionColorPicker.Color = value; }
        }

        public System.Drawing.Color AreaColor
        {
            get { return _areaColorPicker.Color; }
            set { _areaColorPicker.Color = value; }
        }

        public System.Drawing.Color WorkspaceColor
        {
            get { return _workspaceColorPicker.Color; }
            set { _workspaceColorPicker.Color = value; }
        }

        /// <summary>
        /// Disposes the designer's component container only on an explicit Dispose, not from a
        /// finalizer; the base form disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels and pickers are paired in tab order (label N, picker N+1, e.g. 0 and 1 for
        /// location), so a label's ampersand mnemonic moves focus to its picker; rows sit 33 pixels
        /// apart from y=19 to y=217.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this._workspaceColorPicker = new VsColorPicker();
            this._workspaceColorLabel = new Label();
            this._areaColorPicker = new VsColorPicker();
            this._areaColorLabel = new Label();
            this._intersectionColorPicker = new VsColorPicker();
            this._intersectionColorLabel = new Label();
            this._selectedLocationColorPicker = new VsColorPicker();
            this._selectedLocationColorLabel = new Label();
            this._locationColorPicker = new VsColorPicker();
            this._locationColorLabel = new Label();
            this._selectedPathColorPicker = new VsColorPicker();
            this._selectedPathColorLabel = new Label();
            this._inactivePathColorPicker = new VsColorPicker();
            this._inactivePathColorLabel = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this._workspaceColorPicker);
            this.groupBox1.Controls.Add(this._workspaceColorLabel);
            this.groupBox1.Controls.Add(this._areaColorPicker);
            this.groupBox1.Controls.Add(this._areaColorLabel);
            this.groupBox1.Controls.Add(this._intersectionColorPicker);
            this.groupBox1.Controls.Add(this._intersectionColorLabel);
            this.groupBox1.Controls.Add(this._selectedLocationColorPicker);
            this.groupBox1.Controls.Add(this._selectedLocationColorLabel);
            this.groupBox1.Controls.Add(this._locationColorPicker);
            this.groupBox1.Controls.Add(this._locationColorLabel);
            this.groupBox1.Controls.Add(this._selectedPathColorPicker);
            this.groupBox1.Controls.Add(this._selectedPathColorLabel);
            this.groupBox1.Controls.Add(this._inactivePathColorPicker);
            this.groupBox1.Controls.Add(this._inactivePathColorLabel);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(336, 250);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // _workspaceColorPicker
            // 
            this._workspaceColorPicker.Location = new Point(130, 217);
            this._workspaceColorPicker.Name = "_workspaceColorPicker";
            this._workspaceColorPicker.Size = new Size(194, 27);
            this._workspaceColorPicker.TabIndex = 15;
            // 
            // _workspaceColorLabel
            // 
            this._workspaceColorLabel.AutoSize = true;
            this._workspaceColorLabel.Location = new Point(6, 222);
            this._workspaceColorLabel.Name = "_workspaceColorLabel";
            this._workspaceColorLabel.Size = new Size(91, 13);
            this._workspaceColorLabel.TabIndex = 14;
            this._workspaceColorLabel.Text = "&Workspace color:";
            // 
            // _areaColorPicker
            // 
            this._areaColorPicker.Location = new Point(130, 184);
            this._areaColorPicker.Name = "_areaColorPicker";
            this._areaColorPicker.Size = new Size(194, 27);
            this._areaColorPicker.TabIndex = 13;
            // 
            // _areaColorLabel
            // 
            this._areaColorLabel.AutoSize = true;
            this._areaColorLabel.Location = new Point(6, 189);
            this._areaColorLabel.Name = "_areaColorLabel";
            this._areaColorLabel.Size = new Size(58, 13);
            this._areaColorLabel.TabIndex = 12;
            this._areaColorLabel.Text = "&Area color:";
            // 
            // _intersectionColorPicker
            // 
            this._intersectionColorPicker.Location = new Point(130, 151);
            this._intersectionColorPicker.Name = "_intersectionColorPicker";
            this._intersectionColorPicker.Size = new Size(194, 27);
            this._intersectionColorPicker.TabIndex = 11;
            // 
            // _intersectionColorLabel
            // 
            this._intersectionColorLabel.AutoSize = true;
            this._intersectionColorLabel.Location = new Point(6, 156);
            this._intersectionColorLabel.Name = "_intersectionColorLabel";
            this._intersectionColorLabel.Size = new Size(91, 13);
            this._intersectionColorLabel.TabIndex = 10;
            this._intersectionColorLabel.Text = "&Intersection color:";
            // 
            // _selectedLocationColorPicker
            // 
            this._selectedLocationColorPicker.Location = new Point(130, 52);
            this._selectedLocationColorPicker.Name = "_selectedLocationColorPicker";
            this._selectedLocationColorPicker.Size = new Size(194, 27);
            this._selectedLocationColorPicker.TabIndex = 3;
            // 
            // _selectedLocationColorLabel
            // 
            this._selectedLocationColorLabel.AutoSize = true;
            this._selectedLocationColorLabel.Location = new Point(6, 57);
            this._selectedLocationColorLabel.Name = "_selectedLocationColorLabel";
            this._selectedLocationColorLabel.Size = new Size(118, 13);
            this._selectedLocationColorLabel.TabIndex = 2;
            this._selectedLocationColorLabel.Text = "&Selected location color:";
            // 
            // _locationColorPicker
            // 
            this._locationColorPicker.Location = new Point(130, 19);
            this._locationColorPicker.Name = "_locationColorPicker";
            this._locationColorPicker.Size = new Size(194, 27);
            this._locationColorPicker.TabIndex = 1;
            // 
            // _locationColorLabel
            // 
            this._locationColorLabel.AutoSize = true;
            this._locationColorLabel.Location = new Point(6, 24);
            this._locationColorLabel.Name = "_locationColorLabel";
            this._locationColorLabel.Size = new Size(77, 13);
            this._locationColorLabel.TabIndex = 0;
            this._locationColorLabel.Text = "&Location color:";
            // 
            // _selectedPathColorPicker
            // 
            this._selectedPathColorPicker.Location = new Point(130, 118);
            this._selectedPathColorPicker.Name = "_selectedPathColorPicker";
            this._selectedPathColorPicker.Size = new Size(194, 27);
            this._selectedPathColorPicker.TabIndex = 7;
            // 
            // _selectedPathColorLabel
            // 
            this._selectedPathColorLabel.AutoSize = true;
            this._selectedPathColorLabel.Location = new Point(6, 123);
            this._selectedPathColorLabel.Name = "_selectedPathColorLabel";
            this._selectedPathColorLabel.Size = new Size(102, 13);
            this._selectedPathColorLabel.TabIndex = 6;
            this._selectedPathColorLabel.Text = "Selec&ted path color:";
            // 
            // _inactivePathColorPicker
            // 
            this._inactivePathColorPicker.Location = new Point(130, 85);
            this._inactivePathColorPicker.Name = "_inactivePathColorPicker";
            this._inactivePathColorPicker.Size = new Size(194, 27);
            this._inactivePathColorPicker.TabIndex = 5;
            // 
            // _inactivePathColorLabel
            // 
            this._inactivePathColorLabel.AutoSize = true;
            this._inactivePathColorLabel.Location = new Point(6, 90);
            this._inactivePathColorLabel.Name = "_inactivePathColorLabel";
            this._inactivePathColorLabel.Size = new Size(58, 13);
            this._inactivePathColorLabel.TabIndex = 4;
            this._inactivePathColorLabel.Text = "&Path color:";
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(192, 268);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 20;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(273, 268);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 21;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // WayfindingEditorSettingsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(360, 303);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.Name = "WayfindingEditorSettingsDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Editor Settings";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
