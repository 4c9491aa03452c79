using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.DynamicUrls
{
    /// <summary>
    /// Edits one name/value pair of plain text, such as a request header, in two text boxes side
    /// by side.
    /// </summary>
    public class QueryContainerControlPairEditor : UserControl
    {
        private const int InterControlPadding = 1;

        private readonly TextBox nameTextBox;
        private readonly TextBox valueTextBox;

        public QueryContainerControlPairEditor()
        {
            nameTextBox = new TextBox { Name = "nameTextBox", TabIndex = 0 };
            valueTextBox = new TextBox { Name = "valueTextBox", TabIndex = 1 };
            Controls.Add(valueTextBox);
            Controls.Add(nameTextBox);
            CheckControlSizes();
        }

        /// <summary>
        /// The name box takes four tenths of the width, the value box the rest.
        /// </summary>
        private void CheckControlSizes()
        {
            int usableWidth = ClientSize.Width - InterControlPadding;
            nameTextBox.Location = new Point(0, InterControlPadding);
            nameTextBox.Width = (usableWidth * 4) / 10;
            valueTextBox.Location = new Point(nameTextBox.Right + InterControlPadding, InterControlPadding);
            valueTextBox.Width = usableWidth - nameTextBox.Width;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            CheckControlSizes();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public KeyValuePair<string, string> QueryNameAndValue
        {
            get => new KeyValuePair<string, string>(nameTextBox.Text, valueTextBox.Text);
            set
            {
                nameTextBox.Text = value.Key;
                valueTextBox.Text = value.Value;
            }
        }
    }
}
