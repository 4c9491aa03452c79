/*
 * Sets IsSelected to true or false on each item of a sequence.
 */
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels
{
    public static class Selectable
    {
        public static void Select(IEnumerable<ISelectable> items)
        {
            Select(items, true);
        }

        public static void Deselect(IEnumerable<ISelectable> items)
        {
            Select(items, false);
        }

        private static void Select(IEnumerable<ISelectable> items, bool selected)
        {
            // Null input is treated as nothing to change. A null element inside the sequence would
            // still throw.
            if (items == null)
            {
                return;
            }

            foreach (ISelectable item in items)
            {
                item.IsSelected = selected;
            }
        }
    }
}
