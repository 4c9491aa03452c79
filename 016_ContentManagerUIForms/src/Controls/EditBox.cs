/*
 * Declares three contracts: an in-place field editor whose string value and hosted control can be
 * shown, hidden and formatted, and which signals commit or cancel; an element that reports whether
 * it may be resized horizontally or vertically; and an element whose location, size, bounds,
 * parent and tag can be read or moved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Controls
{
    public interface IFieldEditor
    {
        #region Methods
        void Show();

        void Hide();

        void SetTextFormat(TextFormat textFormat, IPlayerContext context);

        bool HandlesKeyCode(Keys keyCode);
        #endregion

        #region Public Properties
        string Value { get; set; }

        Control Control { get; }
        #endregion

        #region Events
        event EventHandler EditCommit;

        event EventHandler EditCancel;
        #endregion
    }

    public interface IResizeTogglable
    {
        #region Public Properties
        bool CanResizeHorizontal { get; }

        bool CanResizeVertical { get; }
        #endregion
    }

    public interface ITrackable
    {
        #region Public Properties
        Point Location { get; set; }

        Size Size { get; set; }

        Rectangle Bounds { get; set; }

        Control Parent { get; }

        object Tag { get; set; }
        #endregion
    }
}
