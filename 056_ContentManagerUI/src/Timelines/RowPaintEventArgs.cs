/*
 * Carries a row index, a drawing surface and that row's rectangle to a row paint handler. All
 * three are plain settable values with no checks.
 */
namespace ContentManager.UI.Timelines
{
    using System;
    using System.Drawing;

    public class RowPaintEventArgs : System.EventArgs
    {
        private int _index;
        private System.Drawing.Graphics _graphics;
        private Rectangle bounds;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public Graphics Graphics
        {
            get { return _graphics; }
            set { _graphics = value; }
        }

        public Rectangle Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }
    }
}
