using System;
using System.Collections.Generic;
using System.Windows;

namespace ContentManager.UI.Wpf.Controls
{
    /// <summary>
    /// A region that accepts dropped drag elements and converts rectangles between its own
    /// coordinates and absolute ones.
    /// </summary>
    public interface ITransferContainer
    {
        Boolean IsHighlighted { get; set; }

        Rect TranslateToAbsolute(Rect relative);
        Rect TranslateToRelative(Rect absolute);

        /// <summary>
        /// Determines whether the absolute rectangle 
        /// is at least partially within the region 
        /// </summary>        
        Boolean Contains(Rect absolute);

        /// <summary>
        /// Each element comes with its offset from the drop point.
        /// </summary>
        void Add(IEnumerable<Tuple<IDragElement, Vector>> elements, Point location);
        void Remove(IEnumerable<IDragElement> elements);
        /// <summary>
        /// Returns the given elements in the container's new order.
        /// </summary>
        IEnumerable<IDragElement> Reorder(IEnumerable<IDragElement> elements);
    }
}
