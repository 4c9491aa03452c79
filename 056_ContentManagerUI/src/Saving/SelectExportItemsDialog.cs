using System.Drawing;
using System.Windows.Forms;

using ContentManager.UI.Controls;

namespace ContentManager.UI.Saving
{
    /// <summary>
    /// Lists the candidates of an <see cref="IListSelector"/> with check boxes; each check is
    /// handed back to the selector as it changes.
    /// </summary>
    public class SelectExportItemsDialog : Form
    {
        private readonly IListSelector _selector;
        private readonly Label _caption = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public SelectExportItemsDialog(IListSelector selector)
        {
            _selector = selector;
            foreach (var item in selector.DisplayItems)
            {
                _list.Items.Add(item, false);
            }
            _list.ItemCheck += (s, e) => _selector.SetItemSelection(e.Index, e.NewValue == CheckState.Checked);

            Controls.Add(_list);
            Controls.Add(_caption);
            DialogLayout.Initialize(this, "Export", new Size(360, 400));
        }

        public string ListBoxCaption
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }
    }
}
