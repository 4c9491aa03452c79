/*
 * Exposes display strings and lets a caller set the selection of each item by index.
 */
using System.Collections.Generic;

namespace ContentManager.UI.Saving
{
    public interface IListSelector
    {
        IEnumerable<string> DisplayItems { get; }

        void SetItemSelection(int index, bool isSelected);
    }
}
