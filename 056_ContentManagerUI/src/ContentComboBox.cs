using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>
    /// A drop-down list of contents by name, with "(None)" first; the selection is read and set as the content's id
    /// string (null for none), the way contents name the contents they refer to (alternate, fallback, associated).
    /// </summary>
    public class ContentComboBox : ComboBox
    {
        const string NoneItem = "(None)";

        public ContentComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DisplayMember = "Name";
            Items.Add(NoneItem);
            SelectedIndex = 0;
        }

        /// <summary>Lists the given contents (by name) after "(None)", keeping the selection where it is still listed.</summary>
        public void SetContents(IEnumerable<Content> contents)
        {
            string selected = SelectedContentId;
            BeginUpdate();
            Items.Clear();
            Items.Add(NoneItem);
            Items.AddRange(contents.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).Cast<object>().ToArray());
            EndUpdate();
            SelectedContentId = selected;
        }

        /// <summary>The selected content's id (null for none); an id not listed selects "(None)".</summary>
        public string SelectedContentId
        {
            get => (SelectedItem as Content)?.UniqueId.ToString();
            set
            {
                object item = Items.OfType<Content>().FirstOrDefault(c => Guid.TryParse(value, out var id) && c.UniqueId == id);
                SelectedItem = item ?? NoneItem;
            }
        }
    }
}
