using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// A property grid that the Tab key walks through: Tab selects the next property (Shift+Tab the previous one), and
    /// past the last (or before the first) the focus moves on to the next control as usual.
    /// </summary>
    public class TabbablePropertyGrid : PropertyGrid
    {
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Tab && (keyData & (Keys.Control | Keys.Alt)) == 0 && SelectedGridItem != null)
            {
                var items = VisibleProperties();
                int index = items.IndexOf(SelectedGridItem);
                int next = (keyData & Keys.Shift) != 0 ? index - 1 : index + 1;
                if (index >= 0 && next >= 0 && next < items.Count)
                {
                    items[next].Select();
                    return true;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>The properties shown, in display order (the children of expanded items included).</summary>
        List<GridItem> VisibleProperties()
        {
            var root = SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            var result = new List<GridItem>();
            void Add(GridItemCollection items)
            {
                foreach (GridItem item in items)
                {
                    if (item.GridItemType == GridItemType.Property)
                        result.Add(item);
                    if (item.GridItemType != GridItemType.Property || item.Expanded)
                        Add(item.GridItems);
                }
            }
            Add(root.GridItems);
            return result;
        }
    }
}
