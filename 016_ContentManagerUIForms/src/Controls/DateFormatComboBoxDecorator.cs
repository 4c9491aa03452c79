/*
 * Fills a combo box or a context menu with one entry per suggested date format, each showing a
 * fixed sample date rendered in that format, and maps the user's choice back to the format string.
 * For the combo box, an item's index must match the format's index in _dateFormats, so Populate
 * must run before SetSelectedFormat or SelectedFormat. Context menu items carry their format in
 * Tag instead.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using ComboBox = System.Windows.Forms.ComboBox;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripItem = System.Windows.Forms.ToolStripItem;

namespace ContentManager.UI.Forms.Controls {
    public class DateFormatComboBoxDecorator {
        readonly List<string> _dateFormats = new List<string>();
        /// <summary>
        /// The sample is 2 January, 16:08:09 of the current year. Month, day, hour, minute and
        /// second all differ, so each field stays distinguishable in a preview.
        /// </summary>
        private readonly System.DateTime _exampleDateTime = new System.DateTime(System.DateTime.Now.Year, 1, 2, 16, 8, 9);

        public DateFormatComboBoxDecorator() {
            _dateFormats.Clear();
            _dateFormats.AddRange(DateTextConverter.SuggestedFormats);
        }

        public void Populate(ComboBox c) {
            var sampleText = _exampleDateTime.ToString(CultureInfo.CurrentCulture);
            c.SuspendLayout();
            c.Items.Clear();
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            var dtc = new DateTextConverter();
            foreach (string dateFormat in _dateFormats) {
                dtc.Format = dateFormat;
                var displayText = DateTextConverterUtil.ConvertedOverride(dtc, sampleText, new BasicContext());
                c.Items.Add(displayText);
            }
            c.ResumeLayout();
        }

        public void Populate(ContextMenuStrip c) {
            var sampleText = _exampleDateTime.ToString(CultureInfo.CurrentCulture);
            c.SuspendLayout();
            c.Items.Clear();
            var dtc = new DateTextConverter();
            foreach (string dateFormat in _dateFormats) {
                dtc.Format = dateFormat;
                var displayText = DateTextConverterUtil.ConvertedOverride(dtc, sampleText, new BasicContext());
                c.Items.Add(displayText).Tag = dateFormat;
            }
            c.ResumeLayout();
        }

        public void SetSelectedFormat(ComboBox c, string value) {
            if (value != null) {
                // For an unknown format IndexOf gives -1, which clears the selection and leads
                // into the branch that appends that format.
                c.SelectedIndex = _dateFormats.IndexOf(value);
                if (c.SelectedIndex < 0 && c.Items.Count > 0) {
                    c.SuspendLayout();
                    var displayText = DateTextConverterUtil.ConvertedOverride(new DateTextConverter { Format = value }, _exampleDateTime.ToString(), new BasicContext());
                    c.Items.Add(displayText);
                    // Appending to both lists together keeps item indexes and format indexes
                    // aligned for SelectedFormat.
                    _dateFormats.Add(value);
                    c.SelectedIndex = c.Items.IndexOf(displayText);
                    c.ResumeLayout();
                }
            } else {
                // A null format selects the first suggested format.
                c.SelectedIndex = 0;
            }
        }

        public string SelectedFormat(ComboBox c) {
            if (c.SelectedIndex < 0) {
                return string.Empty;
            }
            return _dateFormats[c.SelectedIndex];
        }

        public string SelectedFormat(ToolStripItem item) {
            return (string)item.Tag;
        }
    }
}
