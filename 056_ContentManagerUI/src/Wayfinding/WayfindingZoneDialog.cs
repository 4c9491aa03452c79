/*
 * Lets the user choose a from zone and a to zone from two drop-down lists, or a single zone once
 * SetSingleZone hides the second row. A null zone is shown as the NullZone text, which is
 * translated on every path in and out, so callers deal in null and the lists hold "(none)".
 * Assigning an available list resets the selection to its first item. For that reason the
 * available zones have to be set before the selected zone.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
    public class WayfindingZoneDialog : Form
    {
        /// <summary>
        /// Display text standing in for a null zone; a real zone named exactly this would be read
        /// back as null.
        /// </summary>
        public const string NullZone = "(none)";

        private System.ComponentModel.IContainer components;
        private GroupBox _groupBox;
        private ComboBox _toZoneComboBox;
        private Label _toZoneLabel;
        private ComboBox _fromZoneComboBox;
        private Label _fromZoneLabel;
        private Button okButton;
        private Button cancelButton;

        public WayfindingZoneDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only relabels the first row and hides the second; SelectedToZone still reads the hidden
        /// list.
        /// </summary>
        public void SetSingleZone()
        {
            _fromZoneLabel.Text = "&Zone:";
            _toZoneLabel.Visible = _toZoneComboBox.Visible = false;
        }

        /// <summary>
        /// Builds a new list on each call, e.g. items {"(none)", "A"} give [null, "A"].
        /// </summary>
        private List<string> AvailableZones(ComboBox cb)
        {
            var result = new List<string>();
            foreach (var item in cb.Items)
            {
                var zone = item.ToString();
                if (zone == NullZone)
                    zone = null;
                result.Add(zone);
            }
            return result;
        }

        /// <summary>
        /// A null sequence leaves the list empty with index -1; {"A"} selects "A" and disables the
        /// list, since a single choice cannot change, while an empty list stays enabled.
        /// </summary>
        void SetAvailableZones(ComboBox cb, IEnumerable<string> value)
        {
            cb.BeginUpdate();
            cb.Items.Clear();
            if (value != null)
                foreach (var zone in value)
                    cb.Items.Add(zone ?? NullZone);
            cb.EndUpdate();
            cb.SelectedIndex = (cb.Items.Count == 0) ? -1 : 0;
            cb.Enabled = cb.Items.Count != 1;
        }

        public IEnumerable<string> AvailableFromZones
        {
            get { return AvailableZones(_fromZoneComboBox); }
            set { SetAvailableZones(_fromZoneComboBox, value); }
        }

        public IEnumerable<string> AvailableToZones
        {
            get { return AvailableZones(_toZoneComboBox); }
            set { SetAvailableZones(_toZoneComboBox, value); }
        }

        /// <summary>
        /// The as cast yields null when nothing is selected, so no selection and "(none)" both
        /// return null.
        /// </summary>
        string SelectedZone(ComboBox cb)
        {
            string zone = cb.SelectedItem as string;
            if (zone == NullZone)
                zone = null;
            return zone;
        }

        /// <summary>
        /// A null value selects "(none)" only if that entry was among the available zones.
        /// </summary>
        void SetSelectedZone(ComboBox cb, string value)
        {
            if (value == null)
                value = NullZone;
            cb.SelectedItem = value;
        }

        public string SelectedFromZone
        {
            get { return SelectedZone(_fromZoneComboBox); }
            set { SetSelectedZone(_fromZoneComboBox, value); }
        }

        public string SelectedToZone
        {
            get { return SelectedZone(_toZoneComboBox); }
            set { SetSelectedZone(_toZoneComboBox, value); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Inside the group box, label and list pairs take tab indexes 0/1 and 2/3, so each label's
        /// mnemonic focuses its list.
        /// </summary>
        private void InitializeComponent()
        {
            this._groupBox = new GroupBox();
            this._fromZoneLabel = new Label();
            this._fromZoneComboBox = new ComboBox();
            this._toZoneComboBox = new ComboBox();
            this._toZoneLabel = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this._groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _groupBox
            // 
            this._groupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._groupBox.Controls.Add(this._toZoneComboBox);
            this._groupBox.Controls.Add(this._toZoneLabel);
            this._groupBox.Controls.Add(this._fromZoneComboBox);
            this._groupBox.Controls.Add(this._fromZoneLabel);
            this._groupBox.Location = new Point(12, 12);
            this._groupBox.Name = "_groupBox";
            this._groupBox.Size = new Size(260, 80);
            this._groupBox.TabIndex = 0;
            this._groupBox.TabStop = false;
            // 
            // _fromZoneLabel
            // 
            this._fromZoneLabel.AutoSize = true;
            this._fromZoneLabel.Location = new Point(6, 22);
            this._fromZoneLabel.Name = "_fromZoneLabel";
            this._fromZoneLabel.Size = new Size(59, 13);
            this._fromZoneLabel.TabIndex = 0;
            this._fromZoneLabel.Text = "&From zone:";
            // 
            // _fromZoneComboBox
            // 
            this._fromZoneComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._fromZoneComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._fromZoneComboBox.FormattingEnabled = true;
            this._fromZoneComboBox.Location = new Point(71, 19);
            this._fromZoneComboBox.Name = "_fromZoneComboBox";
            this._fromZoneComboBox.Size = new Size(183, 21);
            this._fromZoneComboBox.TabIndex = 1;
            // 
            // _toZoneComboBox
            // 
            this._toZoneComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._toZoneComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._toZoneComboBox.FormattingEnabled = true;
            this._toZoneComboBox.Location = new Point(71, 46);
            this._toZoneComboBox.Name = "_toZoneComboBox";
            this._toZoneComboBox.Size = new Size(183, 21);
            this._toZoneComboBox.TabIndex = 3;
            // 
            // _toZoneLabel
            // 
            this._toZoneLabel.AutoSize = true;
            this._toZoneLabel.Location = new Point(6, 49);
            this._toZoneLabel.Name = "_toZoneLabel";
            this._toZoneLabel.Size = new Size(49, 13);
            this._toZoneLabel.TabIndex = 2;
            this._toZoneLabel.Text = "&To zone:";
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(116, 98);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(197, 98);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // WayfindingZoneDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(284, 133);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this._groupBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WayfindingZoneDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Choose Zones";
            this._groupBox.ResumeLayout(false);
            this._groupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
