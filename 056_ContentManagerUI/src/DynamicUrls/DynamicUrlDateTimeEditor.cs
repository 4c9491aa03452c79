/*
 * Edits a DynamicUrlDateTime as a format string plus an optional time offset. The format can be
 * typed or picked from a context menu that the decorator fills and the arrow button opens. The
 * offset control is enabled only while the checkbox is ticked.
 */
using System;
using System.ComponentModel;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.DynamicUrls
{
    public partial class DynamicUrlDateTimeEditor : System.Windows.Forms.UserControl
    {
        readonly DateFormatComboBoxDecorator _decorator = new DateFormatComboBoxDecorator();

        public DynamicUrlDateTimeEditor()
        {
            InitializeComponent();
            _decorator.Populate(formatContextMenu);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrlDateTime Value
        {
            get
            {
                // An unticked checkbox yields TimeSpan.Zero even if the offset control still holds
                // a value, so a zero offset reads back unticked.
                return new DynamicUrlDateTime {
                    Format = formatTextBox.Text,
                    Offset = offsetCheckBox.Checked ? offsetControl.Value : TimeSpan.Zero
                };
            }
            set
            {
                formatTextBox.Text = value.Format;
                offsetCheckBox.Checked = value.Offset != TimeSpan.Zero;
                offsetControl.Value = value.Offset;
                // Setting Checked to its current value raises no CheckedChanged, so the enabled
                // state is synced here directly.
                CheckTimeSpanControl();
            }
        }

        void FormatContextMenu_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {
            formatTextBox.Text = _decorator.SelectedFormat(e.ClickedItem);
        }

        void FormatButton_Click(object sender, EventArgs e)
        {
            // Drops the menu just below the button's left edge.
            formatContextMenu.Show(formatButton, new System.Drawing.Point(0, formatButton.Height));
        }

        void OffsetCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckTimeSpanControl();
        }

        void CheckTimeSpanControl()
        {
            offsetControl.Enabled = offsetCheckBox.Checked;
        }
    }
}
