using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Progressives
{
    /// <summary>
    /// Edits one slot topper rule of a scheduled template: the event (jackpot hit, high meter, lost contact), the
    /// levels and minimum amount it needs, and what it plays: a content of one of the template's regions, another
    /// template of the playlist, or a takeover channel (by name).
    /// </summary>
    public class SlotTopperRuleControl : UserControl
    {
        readonly ComboBox _eventComboBox = NewComboBox();
        readonly TextBox _levelsTextBox = new TextBox { Width = 200 };
        readonly NumericUpDown _minimumUpDown = new NumericUpDown { Width = 120, DecimalPlaces = 2, Maximum = 1000000000m };
        readonly ComboBox _navigationComboBox = NewComboBox();
        readonly ComboBox _regionComboBox = NewComboBox();
        readonly ComboBox _contentComboBox = NewComboBox();
        readonly ComboBox _templateComboBox = NewComboBox();
        readonly TextBox _channelTextBox = new TextBox { Width = 200 };
        SlotTopperRule _rule = new SlotTopperRule();
        ScheduledFormatTemplate _sourceScheduledFormatTemplate;
        bool _reading;

        public SlotTopperRuleControl()
        {
            _eventComboBox.Items.AddRange(new object[] { "Jackpot Hit", "High Meter", "Lost Contact" });
            _navigationComboBox.Items.AddRange(new object[] { "Play Content", "Play Template", "Play Takeover" });
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            AddRow(table, "Event:", _eventComboBox);
            AddRow(table, "Levels:", _levelsTextBox);
            AddRow(table, "Minimum amount:", _minimumUpDown);
            AddRow(table, "Action:", _navigationComboBox);
            AddRow(table, "Region:", _regionComboBox);
            AddRow(table, "Content:", _contentComboBox);
            AddRow(table, "Template:", _templateComboBox);
            AddRow(table, "Takeover channel:", _channelTextBox);
            Controls.Add(table);

            _regionComboBox.SelectedIndexChanged += (s, e) => { FillContents(); OnChange(); };
            _navigationComboBox.SelectedIndexChanged += (s, e) => { CheckNavigationControls(); OnChange(); };
            foreach (var control in new Control[] { _eventComboBox, _contentComboBox, _templateComboBox })
                ((ComboBox)control).SelectedIndexChanged += (s, e) => OnChange();
            _levelsTextBox.TextChanged += (s, e) => OnChange();
            _channelTextBox.TextChanged += (s, e) => OnChange();
            _minimumUpDown.ValueChanged += (s, e) => OnChange();
            InitializeQueryControl();
        }

        static ComboBox NewComboBox() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };

        static void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount++);
        }

        /// <summary>Raised when the user changes the rule.</summary>
        public event EventHandler Change;

        public IDataLookupHelper DataHelper { get; set; }

        public SlotTopperContent SlotTopperContent { get; set; }

        /// <summary>The scheduled template the rules belong to (its regions and its playlist's templates are offered).</summary>
        public ScheduledFormatTemplate SourceScheduledFormatTemplate
        {
            get => _sourceScheduledFormatTemplate;
            set
            {
                _sourceScheduledFormatTemplate = value;
                _reading = true;
                _regionComboBox.Items.Clear();
                _templateComboBox.Items.Clear();
                if (value != null)
                {
                    _regionComboBox.Items.AddRange(value.ScheduledContents.Cast<object>().ToArray());
                    if (value.Parent is Playlist playlist)
                        _templateComboBox.Items.AddRange(playlist.ScheduledFormatTemplates.Cast<object>().ToArray());
                }
                _reading = false;
            }
        }

        /// <summary>The rule as edited (a new rule each time it is read).</summary>
        public SlotTopperRule SlotTopperRule
        {
            get
            {
                var rule = (SlotTopperRule)_rule.Clone();
                rule.RuleEvent = (SlotTopperRuleEvent)Math.Max(0, _eventComboBox.SelectedIndex);
                rule.Levels = _levelsTextBox.Text.Trim();
                rule.MinimumValue = (long)(_minimumUpDown.Value * 100);
                rule.NavigationType = (SlotTopperNavigationType)Math.Max(0, _navigationComboBox.SelectedIndex);
                rule.ContentUniqueTemplateId = _sourceScheduledFormatTemplate?.ContentUniqueId ?? Guid.Empty;
                rule.RegionId = (_regionComboBox.SelectedItem as ScheduledContent)?.UniqueId ?? Guid.Empty;
                rule.ContentId = (_contentComboBox.SelectedItem as ScheduledContent)?.UniqueId ?? Guid.Empty;
                rule.TemplateId = (_templateComboBox.SelectedItem as ScheduledContent)?.UniqueId ?? Guid.Empty;
                rule.ChannelId = DataHelper?.FindChannelByName(_channelTextBox.Text.Trim())?.UniqueId ?? Guid.Empty;
                return rule;
            }
            set
            {
                _rule = value ?? new SlotTopperRule();
                _reading = true;
                _eventComboBox.SelectedIndex = (int)_rule.RuleEvent;
                _levelsTextBox.Text = _rule.Levels;
                _minimumUpDown.Value = Math.Min(_minimumUpDown.Maximum, Math.Max(0, _rule.MinimumValue / 100m));
                _navigationComboBox.SelectedIndex = (int)_rule.NavigationType;
                _regionComboBox.SelectedItem = Find(_regionComboBox, _rule.RegionId);
                FillContents();
                _contentComboBox.SelectedItem = Find(_contentComboBox, _rule.ContentId);
                _templateComboBox.SelectedItem = Find(_templateComboBox, _rule.TemplateId);
                _channelTextBox.Text = _rule.ChannelId == Guid.Empty ? string.Empty : DataHelper?.FindChannel(_rule.ChannelId)?.Name;
                _reading = false;
                CheckNavigationControls();
            }
        }

        /// <summary>Starts a new rule: a jackpot hit playing a content.</summary>
        public void InitializeQueryControl() => SlotTopperRule = new SlotTopperRule();

        /// <summary>A rule must name what it plays.</summary>
        public bool IsValid()
        {
            var rule = SlotTopperRule;
            switch (rule.NavigationType)
            {
                case SlotTopperNavigationType.PlayContent: return rule.RegionId != Guid.Empty && rule.ContentId != Guid.Empty;
                case SlotTopperNavigationType.PlayTemplate: return rule.TemplateId != Guid.Empty;
                default: return rule.ChannelId != Guid.Empty;
            }
        }

        static object Find(ComboBox comboBox, Guid id) =>
            comboBox.Items.Cast<ScheduledContent>().FirstOrDefault(x => x.UniqueId == id);

        void FillContents()
        {
            _contentComboBox.Items.Clear();
            if (_regionComboBox.SelectedItem is ScheduledContent region)
                _contentComboBox.Items.AddRange(region.ScheduledContents.Cast<object>().ToArray());
        }

        void CheckNavigationControls()
        {
            var navigation = (SlotTopperNavigationType)Math.Max(0, _navigationComboBox.SelectedIndex);
            _regionComboBox.Enabled = _contentComboBox.Enabled = navigation == SlotTopperNavigationType.PlayContent;
            _templateComboBox.Enabled = navigation == SlotTopperNavigationType.PlayTemplate;
            _channelTextBox.Enabled = navigation == SlotTopperNavigationType.SwitchToChannel;
        }

        void OnChange()
        {
            if (!_reading)
                Change?.Invoke(this, EventArgs.Empty);
        }
    }
}
