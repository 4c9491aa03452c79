/*
 * Mirrors the same-named Control members, so a WinForms control can implement it without extra
 * code.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    public interface ITrackable
    {
        Point Location { get; set; }

        Size Size { get; set; }

        Rectangle Bounds { get; set; }

        Control Parent { get; }

        object Tag { get; set; }
    }
}
