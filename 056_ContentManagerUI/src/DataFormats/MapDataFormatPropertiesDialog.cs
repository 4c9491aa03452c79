/*
 * A dialog that lets the user pick which map content a MapDataFormat refers to. The public
 * constructor collects every MapContent the context's DataHelper can find, sorts it by name, and
 * lists the names in the combo box in that same order. Read selects the entry whose UniqueId
 * matches the format's ContentId, and Write stores the selected entry's UniqueId back. OK is
 * enabled only while an entry is selected. Read therefore relies on the constructor having filled
 * the list first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.DataFormats
{
    public class MapDataFormatPropertiesDialog : DataFormatPropertiesPopulator
    {
        private IContainer components;
        private GroupBox groupBox1;
        private Button okButton;
        private Button cancelButton;
        private Label mapLabel;
        private ComboBox mapContentComboBox;

        public MapDataFormatPropertiesDialog(IPlayerContext context)
            : this()
        {
            PopulateComboBox(context);
            CheckControls();
        }

        private MapDataFormatPropertiesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parallel to the combo box items: combo index i always names _mapContent[i]. For example,
        /// maps "B" then "A" sort to A, B, so index 1 means B.
        /// </summary>
        private readonly List<MapContent> _mapContent = new List<MapContent>();

        private void CheckControls()
        {
            // SelectedIndex is -1 when nothing is chosen, which includes an empty list.
            okButton.Enabled = mapContentComboBox.SelectedIndex >= 0;
        }

        /// <summary>
        /// Fills the map combo box.
        /// </summary>
        /// <param name="context">The current player's data.</param>
        private void PopulateComboBox(IPlayerContext context)
        {
            // BeginUpdate and EndUpdate suppress repainting while the items are rebuilt.
            mapContentComboBox.BeginUpdate();

            mapContentComboBox.Items.Clear();
            _mapContent.Clear();
            foreach (Guid g in context.DataHelper.FindContents())
            {
                // The as cast yields null for any content that is not a MapContent, and those
                // entries are skipped.
                MapContent c = context.DataHelper.FindContent(g) as MapContent;
                if (c != null)
                    _mapContent.Add(c);
            }
            // Sorting must happen before the names are added, or the parallel index invariant
            // breaks. Duplicate names appear twice and are told apart only by position.
            _mapContent.Sort((c1, c2) => string.Compare(c1.Name, c2.Name));

            foreach (MapContent mc in _mapContent)
                mapContentComboBox.Items.Add(mc.Name);
            mapContentComboBox.EndUpdate();
        }

        public override void Read(DataFormat df)
        {
            var mdf = (MapDataFormat)df;

            // FindIndex returns -1 when no map matches ContentId, and that clears the selection.
            // The index-changed handler then re-checks the OK button.
            mapContentComboBox.SelectedIndex = _mapContent.FindIndex(mc => mc.UniqueId == mdf.ContentId);
        }

        public override void Write(DataFormat df)
        {
            var mdf = (MapDataFormat)df;

            // With no selection, the format's existing ContentId is left untouched.
            if (mapContentComboBox.SelectedIndex >= 0)
            {
                var mc = _mapContent[mapContentComboBox.SelectedIndex];

                mdf.ContentId = mc.UniqueId;
            }

        }

        private void MapContentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        /// <summary>
        /// components may be null because InitializeComponent never creates it.
        /// </summary>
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MapDataFormatPropertiesDialog));

            groupBox1 = new GroupBox();
            mapContentComboBox = new ComboBox();
            mapLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();

            groupBox1.SuspendLayout();
            SuspendLayout();
            //
            // groupBox1
            //
            groupBox1.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            groupBox1.Controls.Add(mapContentComboBox);
            groupBox1.Controls.Add(mapLabel);
            groupBox1.Location = new System.Drawing.Point(12, 13);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(243, 101);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            //
            // mapContentComboBox
            //
            mapContentComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
            mapContentComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            mapContentComboBox.FormattingEnabled = true;
            mapContentComboBox.Location = new System.Drawing.Point(43, 19);
            mapContentComboBox.Name = "mapContentComboBox";
            mapContentComboBox.Size = new System.Drawing.Size(194, 21);
            mapContentComboBox.TabIndex = 1;
            mapContentComboBox.SelectedIndexChanged += MapContentComboBox_SelectedIndexChanged;
            //
            // mapLabel
            //
            mapLabel.AutoSize = true;
            mapLabel.Location = new System.Drawing.Point(6, 22);
            mapLabel.Name = "mapLabel";
            mapLabel.Size = new System.Drawing.Size(31, 13);
            mapLabel.TabIndex = 8;
            mapLabel.Text = "&Map:";
            //
            // okButton
            //
            okButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(99, 120);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            //
            // cancelButton
            //
            cancelButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(180, 120);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            //
            // MapDataFormatPropertiesDialog
            //
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(267, 155);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            Name = "MapDataFormatPropertiesDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Map Properties";

            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
