/*
 * Tree-grid node that paints its cell light green while Highlighted is set and the node is not
 * selected, so the selection coloring still shows.
 */
using System.Drawing;
using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridColorNode : TreeViewNode, IStyledNode
    {
        public FlyGridColorNode(object value, int imageIndex) : base(value, imageIndex) { }

        public bool Highlighted { get; set; }

        #region IStyledNode Members

        public void OnBeginPaint(CellDrawInfo info)
        {
            if (Highlighted && !Selected)
            {
                info.customBackColor = Color.LightGreen;
            }
        }

        public void OnEndPaint(CellDrawInfo info)
        {
            // Clears the override set in OnBeginPaint, so the cell info has no custom back color
            // once painting ends.
            info.customBackColor = Color.Empty;
        }

        #endregion
    }
}
