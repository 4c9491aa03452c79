/*
 * Dialog for editing an ordered list of slot topper rules. _slotTopperRules holds the rules, and
 * ruleListBox holds one placeholder item per rule in the same order; DrawItem renders each rule's
 * text from the list by index. Selecting an item loads that rule into slotTopperRuleControl, and
 * edits are copied back into the list at _lastSelectedIndex. Handlers reset that index to -1
 * before rearranging the list so the editor's contents are not written into a shifted slot. The OK
 * button is enabled only while the list is empty or the editor reports a valid rule.
 */
using ContentManager.DataModel;
using ContentManager.UI.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ContentManager.UI.Progressives
{
    public class SlotTopperRulesDialog : Form
    {
        private ScheduledFormatTemplate _scheduledFormatTemplate;

        #region Visual Studio Data

        private IContainer components;
        private ListBox ruleListBox;
        private Button deleteRuleButton;
        private Button newRuleButton;
        private Label rulesLabel;
        private Button upButton;
        private Button downButton;
        private Button cancelButton;
        private Button okButton;
        private SlotTopperRuleControl slotTopperRuleControl;
        private Label noRuleLabel;
        private TableLayoutPanel mainLayoutPanel;
        private TableLayoutPanel sequenceLayoutPanel;
        private FlowLayoutPanel sequenceButtonsLayoutPanel;
        private FlowLayoutPanel buttonsLayoutPanel;
        private Panel panel1;

        #endregion

        public SlotTopperContent SlotTopperContent { get; set; }

        private readonly List<Rule> _slotTopperRules = new List<Rule>();

        /// <summary>
        /// Sets or gets the Rules to be associated with the Playlist. If null, an empty
        /// List is set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<Rule> SlotTopperRules
        {
            get
            {
                return _slotTopperRules;
            }
            set
            {

                // Replaces the whole list, and each element must be a SlotTopperRule or the cast
                // in the loop throws. The list box gets one placeholder object per rule because
                // its text is drawn from _slotTopperRules.
                ruleListBox.BeginUpdate();
                _slotTopperRules.Clear();
                ruleListBox.Items.Clear();
                if (value != null)
                {
                    foreach (SlotTopperRule rule in value)
                    {
                        _slotTopperRules.Add(rule);
                        ruleListBox.Items.Add(new object());
                    }
                }
                ruleListBox.EndUpdate();
                if (ruleListBox.Items.Count > 0)
                {
                    // Selecting the first rule raises SelectedIndexChanged, which loads that rule
                    // into the editor.
                    ruleListBox.SelectedIndex = 0;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScheduledFormatTemplate ScheduledFormatTemplate
        {
            get
            {
                return _scheduledFormatTemplate;
            }
            set
            {
                _scheduledFormatTemplate = value;
                // DrawItem reads the editor's template to find the parent playlist, so this should
                // be set before rules are drawn.
                slotTopperRuleControl.SourceScheduledFormatTemplate = value;
            }
        }

        public SlotTopperRulesDialog(IDataLookupHelper dataHelper)
            : this()
        {
            slotTopperRuleControl.DataHelper = dataHelper;
            // Only this constructor subscribes to the editor's Change event; with the
            // parameterless one, edits reach the list only on a selection change or OK.
            slotTopperRuleControl.Change += slotTopperRuleControl_Change;
        }

        public SlotTopperRulesDialog()
        {
            InitializeComponent();
            CheckSelectedRule();
        }

        /// <summary>
        /// Index of the rule currently loaded in the editor; it is -1 when none is loaded or while
        /// the list is being rearranged and the editor's contents must not be written back.
        /// </summary>
        int _lastSelectedIndex = -1;
        void CheckSelectedRule()
        {
            // Saves edits to the previously loaded rule before the editor is loaded with the new
            // selection.
            UpdateLastSelectedRule();
            _lastSelectedIndex = -1;
            if (ruleListBox.SelectedIndex < 0)
            {
                slotTopperRuleControl.Visible = false;
                noRuleLabel.Visible = true;
                deleteRuleButton.Enabled = false;
                upButton.Enabled = false;
                downButton.Enabled = false;
            }
            else
            {
                slotTopperRuleControl.Visible = true;
                noRuleLabel.Visible = false;
                slotTopperRuleControl.SlotTopperRule = (SlotTopperRule)_slotTopperRules[ruleListBox.SelectedIndex];
                deleteRuleButton.Enabled = true;
                upButton.Enabled = ruleListBox.SelectedIndex > 0;
                // Example: with three rules and index 2 selected, Move Up is enabled and Move Down
                // is not.
                downButton.Enabled = ruleListBox.SelectedIndex < ruleListBox.Items.Count - 1;
            }
            CheckOkButton();
            // Set last, once the previous rule is saved and the editor is loaded, so this index is
            // tracked for later edits.
            _lastSelectedIndex = ruleListBox.SelectedIndex;
        }

        private void UpdateLastSelectedRule()
        {
            // Copies the editor's rule into the tracked slot only when a slot is tracked and the
            // editor is enabled.
            if (_lastSelectedIndex >= 0 && slotTopperRuleControl.Enabled)
            {
                _slotTopperRules[_lastSelectedIndex] = slotTopperRuleControl.SlotTopperRule;
            }
        }

        private void CheckOkButton()
        {
            // If there are no rules one is a valid that is, the schedule with no rules in it.
            // Otherwise, the current rule has a issue and therefore ok button shouldn't be enabled.
            okButton.Enabled = _slotTopperRules.Count == 0 || slotTopperRuleControl.IsValid();
        }

        void newRuleButton_Click(object sender, EventArgs e)
        {
            slotTopperRuleControl.InitializeQueryControl();
            SlotTopperRule newRule = slotTopperRuleControl.SlotTopperRule;
            newRule.Levels = "Any";
            _slotTopperRules.Add(newRule);
            ruleListBox.Items.Add(new object());
            // Keeps the selection change below from writing the editor, which now holds the new
            // rule, over the previously selected rule.
            _lastSelectedIndex = -1;
            ruleListBox.SelectedIndex = ruleListBox.Items.Count - 1;
        }

        void okButton_Click(object sender, EventArgs e)
        {
            // Saves pending edits, and the button's DialogResult of OK then closes the dialog.
            UpdateLastSelectedRule();
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        void deleteRuleButton_Click(object sender, EventArgs e)
        {
            int index = ruleListBox.SelectedIndex;
            if (index >= 0)
            {
                _lastSelectedIndex = -1;
                _slotTopperRules.RemoveAt(index);
                ruleListBox.Items.RemoveAt(index);
                // Chooses the neighbour to select after removal. Example: deleting index 2 selects
                // 1; deleting index 0 with rules left selects the new index 0; deleting the only
                // rule selects -1, which shows the no-rule label.
                if (index == 0 && ruleListBox.Items.Count > 0)
                {
                    index = 1;
                }
                ruleListBox.SelectedIndex = index - 1;
                // Called explicitly because the selected index may stay the same (for example at
                // 0), and then SelectedIndexChanged does not fire.
                CheckSelectedRule();
            }
        }

        void upButton_Click(object sender, EventArgs e)
        {
            int index = ruleListBox.SelectedIndex;
            if (index >= 0)
            {
                _lastSelectedIndex = -1;
                // Swaps the rule with its predecessor in the list only; the placeholder items need
                // no swap because they are identical and drawn by index.
                SlotTopperRule rule1 = (SlotTopperRule)_slotTopperRules[index - 1];
                _slotTopperRules[index - 1] = _slotTopperRules[index];
                _slotTopperRules[index] = rule1;
                ruleListBox.SelectedIndex = index - 1;
                CheckSelectedRule();
            }
        }

        void downButton_Click(object sender, EventArgs e)
        {
            int index = ruleListBox.SelectedIndex;
            if (index >= 0)
            {
                _lastSelectedIndex = -1;
                // Same swap as Move Up, done with the following rule instead.
                SlotTopperRule rule1 = (SlotTopperRule)_slotTopperRules[index + 1];
                _slotTopperRules[index + 1] = _slotTopperRules[index];
                _slotTopperRules[index] = rule1;
                ruleListBox.SelectedIndex = index + 1;
                CheckSelectedRule();
            }
        }

        private void ruleListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckSelectedRule();
        }

        private void slotTopperRuleControl_Change(object sender, EventArgs e)
        {
            UpdateLastSelectedRule();
            // Redraws the list so the selected item's text reflects the edit.
            ruleListBox.Invalidate();
            CheckOkButton();
        }

        private void ruleListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            if (_slotTopperRules.Count > 0 && e.Index >= 0)
            {
                using (Brush textHighlighter = new SolidBrush(e.ForeColor))
                {
                    SlotTopperRule rule = (SlotTopperRule)_slotTopperRules[e.Index];
                    StringBuilder displayString = new StringBuilder();

                    // Text is found only when the template's parent is a Playlist holding a
                    // template whose ContentUniqueId matches the rule's; otherwise an empty string
                    // is drawn.
                    if (slotTopperRuleControl.SourceScheduledFormatTemplate.Parent is Playlist parentPlaylist)
                    {
                        try
                        {
                            foreach (var sft in parentPlaylist.ScheduledFormatTemplates)
                            {
                                if (sft.ContentUniqueId == rule.ContentUniqueTemplateId)
                                {
                                    displayString.Append(rule.ToString(sft));
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Error("Unknown exception while trying to select the correct template that matches the SlotTopperRule", ex);
                        }
                    }
                    // Draw the text
                    e.Graphics.DrawString(displayString.ToString(), e.Font, textHighlighter, e.Bounds);
                }
            }
            e.DrawFocusRectangle();
        }

        private void SlotTopperRulesDialog_Load(object sender, EventArgs e)
        {
            // Passes the content to the editor at load, so SlotTopperContent must be set before
            // the dialog is shown.
            slotTopperRuleControl.SlotTopperContent = SlotTopperContent;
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ruleListBox = new ListBox();
            deleteRuleButton = new Button();
            newRuleButton = new Button();
            rulesLabel = new Label();
            upButton = new Button();
            downButton = new Button();
            cancelButton = new Button();
            okButton = new Button();
            noRuleLabel = new Label();
            slotTopperRuleControl = new SlotTopperRuleControl();
            mainLayoutPanel = new TableLayoutPanel();
            sequenceLayoutPanel = new TableLayoutPanel();
            sequenceButtonsLayoutPanel = new FlowLayoutPanel();
            buttonsLayoutPanel = new FlowLayoutPanel();
            panel1 = new Panel();
            mainLayoutPanel.SuspendLayout();
            sequenceLayoutPanel.SuspendLayout();
            sequenceButtonsLayoutPanel.SuspendLayout();
            buttonsLayoutPanel.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // ruleListBox
            // 
            ruleListBox.Dock = DockStyle.Fill;
            ruleListBox.DrawMode = DrawMode.OwnerDrawFixed;
            ruleListBox.FormattingEnabled = true;
            ruleListBox.ItemHeight = 17;
            ruleListBox.Location = new Point(5, 0);
            ruleListBox.Margin = new Padding(5, 0, 0, 0);
            ruleListBox.MinimumSize = new Size(140, 50);
            ruleListBox.Name = "ruleListBox";
            ruleListBox.Size = new Size(476, 130);
            ruleListBox.TabIndex = 1;
            ruleListBox.DrawItem += ruleListBox_DrawItem;
            ruleListBox.SelectedIndexChanged += ruleListBox_SelectedIndexChanged;
            // 
            // deleteRuleButton
            // 
            deleteRuleButton.Location = new Point(3, 30);
            deleteRuleButton.Margin = new Padding(3, 0, 3, 3);
            deleteRuleButton.Name = "deleteRuleButton";
            deleteRuleButton.Size = new Size(91, 27);
            deleteRuleButton.TabIndex = 6;
            deleteRuleButton.Text = "&Delete";
            deleteRuleButton.UseVisualStyleBackColor = true;
            deleteRuleButton.Click += deleteRuleButton_Click;
            // 
            // newRuleButton
            // 
            newRuleButton.Location = new Point(3, 0);
            newRuleButton.Margin = new Padding(3, 0, 3, 3);
            newRuleButton.Name = "newRuleButton";
            newRuleButton.Size = new Size(90, 27);
            newRuleButton.TabIndex = 5;
            newRuleButton.Text = "&New";
            newRuleButton.UseVisualStyleBackColor = true;
            newRuleButton.Click += newRuleButton_Click;
            // 
            // rulesLabel
            // 
            rulesLabel.AutoSize = true;
            rulesLabel.Location = new Point(3, 5);
            rulesLabel.Margin = new Padding(3, 5, 3, 3);
            rulesLabel.Name = "rulesLabel";
            rulesLabel.Size = new Size(145, 15);
            rulesLabel.TabIndex = 0;
            rulesLabel.Text = "R&ule Evaluation Sequence:";
            // 
            // upButton
            // 
            upButton.Location = new Point(3, 60);
            upButton.Margin = new Padding(3, 0, 3, 3);
            upButton.Name = "upButton";
            upButton.Size = new Size(91, 27);
            upButton.TabIndex = 7;
            upButton.Text = "Move Up";
            upButton.UseVisualStyleBackColor = true;
            upButton.Click += upButton_Click;
            // 
            // downButton
            // 
            downButton.Location = new Point(3, 90);
            downButton.Margin = new Padding(3, 0, 3, 3);
            downButton.Name = "downButton";
            downButton.Size = new Size(91, 27);
            downButton.TabIndex = 8;
            downButton.Text = "Move Down";
            downButton.UseVisualStyleBackColor = true;
            downButton.Click += downButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(100, 3);
            cancelButton.Margin = new Padding(4, 3, 4, 3);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(88, 27);
            cancelButton.TabIndex = 40;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += cancelButton_Click;
            // 
            // okButton
            // 
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(4, 3);
            okButton.Margin = new Padding(4, 3, 4, 3);
            okButton.Name = "okButton";
            okButton.Size = new Size(88, 27);
            okButton.TabIndex = 30;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;
            // 
            // noRuleLabel
            // 
            noRuleLabel.Dock = DockStyle.Fill;
            noRuleLabel.Location = new Point(0, 0);
            noRuleLabel.Margin = new Padding(4, 0, 4, 0);
            noRuleLabel.Name = "noRuleLabel";
            noRuleLabel.Size = new Size(578, 352);
            noRuleLabel.TabIndex = 114;
            noRuleLabel.Text = "No rules have been created. Click the New button above to create a rule.";
            noRuleLabel.TextAlign = ContentAlignment.TopCenter;
            // 
            // slotTopperRuleControl
            // 
            slotTopperRuleControl.BorderStyle = BorderStyle.FixedSingle;
            slotTopperRuleControl.DataHelper = null;
            slotTopperRuleControl.Dock = DockStyle.Fill;
            slotTopperRuleControl.Location = new Point(0, 0);
            slotTopperRuleControl.Margin = new Padding(5);
            slotTopperRuleControl.Name = "slotTopperRuleControl";
            slotTopperRuleControl.Padding = new Padding(5);
            slotTopperRuleControl.Size = new Size(578, 352);
            slotTopperRuleControl.SlotTopperContent = null;
            slotTopperRuleControl.TabIndex = 20;
            // 
            // mainLayoutPanel
            // 
            mainLayoutPanel.ColumnCount = 1;
            mainLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainLayoutPanel.Controls.Add(rulesLabel, 0, 0);
            mainLayoutPanel.Controls.Add(sequenceLayoutPanel, 0, 1);
            mainLayoutPanel.Controls.Add(buttonsLayoutPanel, 0, 3);
            mainLayoutPanel.Controls.Add(panel1, 0, 2);
            mainLayoutPanel.Dock = DockStyle.Fill;
            mainLayoutPanel.Location = new Point(0, 0);
            mainLayoutPanel.Name = "mainLayoutPanel";
            mainLayoutPanel.RowCount = 4;
            mainLayoutPanel.RowStyles.Add(new RowStyle());
            mainLayoutPanel.RowStyles.Add(new RowStyle());
            mainLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            mainLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            mainLayoutPanel.Size = new Size(584, 551);
            mainLayoutPanel.TabIndex = 115;
            // 
            // sequenceLayoutPanel
            // 
            sequenceLayoutPanel.ColumnCount = 2;
            sequenceLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            sequenceLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            sequenceLayoutPanel.Controls.Add(ruleListBox, 0, 0);
            sequenceLayoutPanel.Controls.Add(sequenceButtonsLayoutPanel, 1, 0);
            sequenceLayoutPanel.Dock = DockStyle.Fill;
            sequenceLayoutPanel.Location = new Point(0, 23);
            sequenceLayoutPanel.Margin = new Padding(0);
            sequenceLayoutPanel.Name = "sequenceLayoutPanel";
            sequenceLayoutPanel.RowCount = 1;
            sequenceLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            sequenceLayoutPanel.Size = new Size(584, 130);
            sequenceLayoutPanel.TabIndex = 105;
            // 
            // sequenceButtonsLayoutPanel
            // 
            sequenceButtonsLayoutPanel.AutoSize = true;
            sequenceButtonsLayoutPanel.Controls.Add(newRuleButton);
            sequenceButtonsLayoutPanel.Controls.Add(deleteRuleButton);
            sequenceButtonsLayoutPanel.Controls.Add(upButton);
            sequenceButtonsLayoutPanel.Controls.Add(downButton);
            sequenceButtonsLayoutPanel.Dock = DockStyle.Fill;
            sequenceButtonsLayoutPanel.FlowDirection = FlowDirection.TopDown;
            sequenceButtonsLayoutPanel.Location = new Point(484, 0);
            sequenceButtonsLayoutPanel.Margin = new Padding(3, 0, 3, 3);
            sequenceButtonsLayoutPanel.Name = "sequenceButtonsLayoutPanel";
            sequenceButtonsLayoutPanel.Size = new Size(97, 127);
            sequenceButtonsLayoutPanel.TabIndex = 108;
            sequenceButtonsLayoutPanel.WrapContents = false;
            // 
            // buttonsLayoutPanel
            // 
            buttonsLayoutPanel.AutoSize = true;
            buttonsLayoutPanel.Controls.Add(okButton);
            buttonsLayoutPanel.Controls.Add(cancelButton);
            buttonsLayoutPanel.Dock = DockStyle.Right;
            buttonsLayoutPanel.Location = new Point(389, 514);
            buttonsLayoutPanel.Name = "buttonsLayoutPanel";
            buttonsLayoutPanel.Size = new Size(192, 34);
            buttonsLayoutPanel.TabIndex = 106;
            // 
            // panel1
            // 
            panel1.Controls.Add(slotTopperRuleControl);
            panel1.Controls.Add(noRuleLabel);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(3, 156);
            panel1.Name = "panel1";
            panel1.Size = new Size(578, 352);
            panel1.TabIndex = 107;
            // 
            // SlotTopperRulesDialog
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(584, 551);
            Controls.Add(mainLayoutPanel);
            Icon = Resources.ContentManagerClient;
            Margin = new Padding(4, 3, 4, 3);
            Name = "SlotTopperRulesDialog";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Progressive Jackpot Rules";
            Load += SlotTopperRulesDialog_Load;
            mainLayoutPanel.ResumeLayout(false);
            mainLayoutPanel.PerformLayout();
            sequenceLayoutPanel.ResumeLayout(false);
            sequenceLayoutPanel.PerformLayout();
            sequenceButtonsLayoutPanel.ResumeLayout(false);
            buttonsLayoutPanel.ResumeLayout(false);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
