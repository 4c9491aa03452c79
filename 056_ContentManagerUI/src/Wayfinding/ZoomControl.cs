/*
 * Draws zoom-in, zoom-out and optional close buttons over a PlanViewer's owner control and turns
 * mouse presses on them into events. It has no window of its own. The owner must call DoPaint from
 * its paint handler and HandleMouseDown from its mouse handler. Button rectangles are recomputed
 * from the owner's client rectangle on every use, so they follow resizes. Most setters repaint the
 * whole owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ContentManager.UI.Properties;

namespace ContentManager.UI.Wayfinding;

public class ZoomControl
{
    private readonly PlanViewer _viewer;
    private Size _buttonSize = new Size(46, 46);
    private Point _closeButtonLocation = Point.Empty;
    private Point _zoomButtonLocation = Point.Empty;
    private bool _canClose;
    private Color _backColor = SystemColors.Control;
    /// <summary>
    /// Alpha applied to BackColor when filling button backgrounds.
    /// </summary>
    private int _opacity = 172;
    private Color _borderColor = SystemColors.WindowFrame;

    #region Props
        
    public Size ButtonSize {
        get => _buttonSize;
        set
        {
            // An empty size is ignored.
            if (!value.IsEmpty)
            {
                _buttonSize = value;
                Invalidate();
            }
        }
    }

    Rectangle OwnerBounds => _viewer.Owner.ClientRectangle;

    public Point CloseButtonLocation
    {
        get => _closeButtonLocation;
        set
        {
            _closeButtonLocation = value;
            Invalidate();
        }
    }

    /// <summary>
    /// Negative coordinates anchor from the right or bottom edge; other values anchor from the left
    /// or top. X = −10 with width 46 and owner right 500 gives 444.
    /// </summary>
    Rectangle ActualCloseButtonBounds => new Rectangle
    {
        Size = _buttonSize,
        X = CloseButtonLocation.X < 0 ? (OwnerBounds.Right - _buttonSize.Width + CloseButtonLocation.X) : OwnerBounds.Left + CloseButtonLocation.X,
        Y = CloseButtonLocation.Y < 0 ? (OwnerBounds.Bottom - _buttonSize.Height + CloseButtonLocation.Y) : OwnerBounds.Top + CloseButtonLocation.Y
    };

    public Point ZoomButtonLocation
    {
        get => _zoomButtonLocation;
        set
        {
            _zoomButtonLocation = value;
            Invalidate();
        }
    }

    /// <summary>
    /// The zoom pair is two buttons tall, so bottom anchoring subtracts twice the height. Y = −10
    /// with bottom 400 and height 46 gives 298, and zoom-out ends at 390.
    /// </summary>
    Point ActualZoomButtonLocation => new Point
    {
        X = ZoomButtonLocation.X < 0 ? (OwnerBounds.Right - _buttonSize.Width + ZoomButtonLocation.X) : OwnerBounds.Left + ZoomButtonLocation.X,
        Y = ZoomButtonLocation.Y < 0 ? (OwnerBounds.Bottom - _buttonSize.Height * 2 + ZoomButtonLocation.Y) : OwnerBounds.Top + ZoomButtonLocation.Y
    };

    Rectangle ActualZoomInButtonBounds => new Rectangle(ActualZoomButtonLocation, _buttonSize);

    Rectangle ActualZoomOutButtonBounds
    {
        get
        {
            Rectangle zoomIn = ActualZoomInButtonBounds;
            // Zoom-out sits directly below zoom-in and shares its left edge.
            return new Rectangle(new Point(zoomIn.Left, zoomIn.Bottom), _buttonSize);
        }
    }

    public bool CanClose
    {
        get => _canClose;
        set
        {
            _canClose = value;
            Invalidate();
        }
    }

    #endregion

    public ZoomControl(PlanViewer viewer)
    {
        if (viewer == null)
        {
            throw new ArgumentNullException("viewer");
        }
        _viewer = viewer;
        // The constructor repaints the owner immediately, so viewer.Owner must already be set.
        Invalidate();
    }

    private void Invalidate()
    {
        _viewer.Owner.Invalidate();
    }

    public event EventHandler CloseClick;

    protected virtual void OnCloseClick(EventArgs e)
    {
        CloseClick?.Invoke(this, e);
    }

    public event EventHandler ZoomInClick;

    protected virtual void OnZoomInClick(EventArgs e)
    {
        ZoomInClick?.Invoke(this, e);
    }

    public event EventHandler ZoomOutClick;

    protected virtual void OnZoomOutClick(EventArgs e)
    {
        ZoomOutClick?.Invoke(this, e);
    }

    public void DoPaint(PaintEventArgs e)
    {
        // A transparent colour skips the fill or the border. The brush and pen are disposed in
        // finally even if drawing throws.
        Brush b = BackColor == Color.Transparent ? null : new SolidBrush(Color.FromArgb(Opacity, BackColor));
        Pen p = BorderColor == Color.Transparent ? null : new Pen(BorderColor);
        try
        {
            DrawButton(e, ActualZoomInButtonBounds, Resources.zoomInButtonImage, b, p);
            DrawButton(e, ActualZoomOutButtonBounds, Resources.zoomOutButtonImage, b, p);
            if (CanClose)
            {
                DrawButton(e, ActualCloseButtonBounds, Resources.closeButtonImage, b, p);
            }
        }
        finally
        {
            p?.Dispose();
            b?.Dispose();
        }
    }

    private void DrawButton(PaintEventArgs e, Rectangle bounds, Image img, Brush b, Pen p)
    {
        // The order is fill, image, then border, so the border stays on top.
        if (b != null)
        {
            e.Graphics.FillRectangle(b, bounds);
        }
        e.Graphics.DrawImage(img, bounds);
        if (p != null)
        {
            e.Graphics.DrawRectangle(p, bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }
    }

    public Color BackColor {
        get => _backColor;
        set {
            _backColor = value;
            Invalidate();
        }
    }

    public int Opacity {
        get => _opacity;
        set {
            // Values outside 0–255 are ignored. Unlike BackColor, this setter and the BorderColor
            // setter do not repaint, so changes appear on the next paint.
            if (0 <= value && value <= 255)
            {
                _opacity = value;
            }
        }
    }

    public Color BorderColor {
        get => _borderColor;
        set {
            _borderColor = value;
        }
    }

    /// <returns>True to indicate event was fully handled / False to allow bubbling.</returns>
    public bool HandleMouseDown(MouseEventArgs e)
    {
        // Close is checked first and only when it is shown, so it wins over any zoom button it
        // overlaps. A hit returns true so the caller can stop handling the press.
        if (CanClose)
        {
            if (ActualCloseButtonBounds.Contains(e.Location))
            {
                OnCloseClick(EventArgs.Empty);
                return true;
            }
        }

        bool retVal;
        if (ActualZoomInButtonBounds.Contains(e.Location))
        {
            OnZoomInClick(EventArgs.Empty);
            retVal = true;
        }
        else if (ActualZoomOutButtonBounds.Contains(e.Location))
        {
            OnZoomOutClick(EventArgs.Empty);
            retVal = true;
        }
        else
        {
            // Misses return false so the owner can handle the press itself.
            retVal = false;
        }

        return retVal;
    }
}
