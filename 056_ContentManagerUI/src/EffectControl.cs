/*
 * Shows the current effect as read-only text beside a "..." button. The button opens the effect
 * dialog with the current name and attributes, and on acceptance replaces EffectData and raises
 * Changed. Setting EffectData from code only refreshes the text and raises no event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms;

namespace ContentManager.UI
{
    /// <summary>
    /// Control for selecting an effect.
    /// </summary>
    public class EffectControl : UserControl
    {
        /// <summary>
        /// Null means no effect is set.
        /// </summary>
        private EffectData _effectData;

        private IContainer components = null;
        private Button effectButton;
        private TextBox effectTextBox;

        public EffectControl()
        {
            InitializeComponent();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EffectData EffectData
        {
            get { return _effectData; }
            set
            {
                _effectData = value;
                // Raises no Changed, so assigning from code does not notify listeners.
                UpdateEffectTextBox();
            }
        }

        public event EventHandler Changed;

        protected virtual void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        private void UpdateEffectTextBox()
        {
            effectTextBox.Text = _effectData == null ? "<none>" : _effectData.ToString();
        }

        private void effectButton_Click(object sender, EventArgs e)
        {
            // With no effect set, the dialog receives null for both name and attributes; nothing
            // changes unless it returns true.
            if (DialogHelper.ShowEffectDialog(_effectData?.Name, _effectData?.Attributes, this, out var newName, out var newFormat))
            {
                // An empty name from the dialog clears the effect. Changed is raised so
                // listeners learn of the edit.
                EffectData = string.IsNullOrEmpty(newName) ?
                    null :
                    new EffectData { Name = newName, Attributes = newFormat };
                OnChanged(EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            effectButton = new Button();
            effectTextBox = new TextBox();
            SuspendLayout();

            effectButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            effectButton.Location = new Point(185, 0);
            effectButton.Name = "effectButton";
            effectButton.Size = new Size(27, 20);
            effectButton.TabIndex = 67;
            effectButton.Text = "...";
            effectButton.UseVisualStyleBackColor = true;
            effectButton.Click += effectButton_Click;

            effectTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            effectTextBox.Location = new Point(0, 0);
            effectTextBox.Margin = new Padding(0);
            effectTextBox.Name = "effectTextBox";
            effectTextBox.ReadOnly = true;
            effectTextBox.Size = new Size(184, 20);
            effectTextBox.TabIndex = 66;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(effectButton);
            Controls.Add(effectTextBox);
            Name = "EffectControl";
            Size = new Size(212, 26);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
