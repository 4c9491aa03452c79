using System;
using System.Windows.Forms;
using static ContentManager.DataModel.DeploymentData;

namespace ContentManager.UI.Deployment
{
    /// <summary>
    /// Asks when deployed content starts to play and how the playing content is interrupted.
    /// </summary>
    internal class DeploymentAdvancedDialog : Form, IDeploymentDialog
    {
        private readonly RadioButton _immediatelyRadioButton;
        private readonly RadioButton _whenRadioButton;
        private readonly DateTimePicker _whenPicker;
        private readonly ComboBox _interruptionComboBox;

        private static readonly RestartBehavior[] Behaviors = { RestartBehavior.Immediate, RestartBehavior.WhenSequenceRegionContentEnds, RestartBehavior.WhenTemplateEnds };
        private static readonly string[] BehaviorTexts = { "Immediately", "When the sequence region's content ends", "When the template ends" };

        public DeploymentAdvancedDialog()
        {
            Text = "Advanced Deployment Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(380, 170);

            _immediatelyRadioButton = new RadioButton { Text = "Play content immediately", Left = 12, Top = 12, Width = 350, Checked = true };
            _whenRadioButton = new RadioButton { Text = "Play content at:", Left = 12, Top = 40, Width = 120 };
            _whenPicker = new DateTimePicker { Left = 136, Top = 38, Width = 230, Format = DateTimePickerFormat.Custom, CustomFormat = "g", Value = DateTime.Now, Enabled = false };
            _whenRadioButton.CheckedChanged += (s, e) => _whenPicker.Enabled = _whenRadioButton.Checked;
            var interruptionLabel = new Label { Text = "Interrupt playing content:", Left = 12, Top = 78, Width = 150 };
            _interruptionComboBox = new ComboBox { Left = 166, Top = 74, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            _interruptionComboBox.Items.AddRange(BehaviorTexts);
            _interruptionComboBox.SelectedIndex = 0;
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 210, Top = 130, Width = 75 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 291, Top = 130, Width = 75 };
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { _immediatelyRadioButton, _whenRadioButton, _whenPicker, interruptionLabel, _interruptionComboBox, okButton, cancelButton });
        }

        public bool PlayContentImmediately
        {
            get => _immediatelyRadioButton.Checked;
            set
            {
                _immediatelyRadioButton.Checked = value;
                _whenRadioButton.Checked = !value;
            }
        }

        public DateTime PlayContentWhen
        {
            get => _whenPicker.Value;
            set => _whenPicker.Value = value;
        }

        public RestartBehavior InterruptionBehavior
        {
            get => Behaviors[_interruptionComboBox.SelectedIndex];
            set => _interruptionComboBox.SelectedIndex = Array.IndexOf(Behaviors, value);
        }
    }
}
