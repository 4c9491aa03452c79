/*
 * Shows a floor plan image scaled into the control, with route legs drawn over it, and lets the
 * user pan by dragging with the left button and zoom in animated steps. The visible part of the
 * image is WindowBounds, in image pixels, and it is drawn into ViewportBounds, the device area.
 * Panning, zooming, resizing and fitting all work by replacing WindowBounds. Each new window
 * passes ValidatedWindowBounds, which keeps the image against the view edges. Zoom and resize
 * windows also pass ValidatedZoomLevel, which falls back to the whole-image fit once the image
 * would be smaller than the control. Zoom animation precomputes a step for each edge, and timer
 * ticks apply those steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.Forms;
using ContentManager.UI.ViewModels.Wayfinding;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using static Logging;
using ContentManager.Util;

namespace ContentManager.UI.Wayfinding
{
    public class FloorPlanViewer : PlanViewer
    {
        /// <summary>
        /// Mouse position, in device pixels, that the next pan step is measured from.
        /// </summary>
        private PointD _mouseDownLocation;
        private bool _isPanning;
        private Image _mapImage;
        /// <summary>
        /// _windowBegin is the window when the animation starts, and _dleft through _dbottom are
        /// how far each edge moves per step. CalculateAnimBounds fills them and every timer tick
        /// reads them.
        /// </summary>
        private Rectangle _windowBegin;
        private double _dleft;
        private double _dright;
        private double _dtop;
        private double _dbottom;
        private double _maxZoomFactor = 4;

        #region Properties

        private Color _pathColor = Color.Lime;
        private float _pathThickness = 6;
        private DashStyle _pathStyle = DashStyle.Dash;

        private Color _egressColor = Color.Yellow;
        private float _egressThickness = 6;
        private DashStyle _egressStyle = DashStyle.Dot;

        #endregion

        public FloorPlanViewer(Control owner) : base(owner)
        {
        }

        public void StopPanning() => _isPanning = false;
        
        public Color PathColor
        {
            get { return _pathColor; }
            set
            {
                _pathColor = value;
                Invalidate();
            }
        }

        public float PathThickness
        {
            get { return _pathThickness; }
            set
            {
                _pathThickness = value;
                Invalidate();
            }
        }

        public DashStyle PathStyle
        {
            get { return _pathStyle; }
            set
            {
                _pathStyle = value;
                Invalidate();
            }
        }
        public Color EgressColor
        {
            get { return _egressColor; }
            set
            {
                _egressColor = value;
                Invalidate();
            }
        }

        public float EgressThickness
        {
            get { return _egressThickness; }
            set
            {
                _egressThickness = value;
                Invalidate();
            }
        }

        public DashStyle EgressStyle
        {
            get { return _egressStyle; }
            set
            {
                _egressStyle = value;
                Invalidate();
            }
        }

        public Image MapImage
        {
            get
            {
                return _mapImage;
            }
            set
            {
                // Only a new reference repaints; assigning the same image again does nothing.
                if (_mapImage != value)
                {
                    _mapImage = value;
                    InvalidateEx();
                }
            }
        }

        public double MaxZoomFactor
        {
            get { return _maxZoomFactor; }
            // Values below 1 are silently ignored, so the limit never drops under 1.
            set { if (value >= 1) _maxZoomFactor = value;}
        }

        public override void DoPaint(PaintEventArgs e)
        {
            if (IsDisposed) return;
            if (MapImage != null)
            {
                // WindowBounds is the source rectangle in image pixels and ViewportBounds the
                // destination in device pixels, so DrawImage scales the visible window to fill the
                // viewport.
                Rectangle bounds = ContentManager.Util.Forms.RectangleIToGdiRectangle(WindowBounds);
                var lpBounds = ContentManager.Util.Forms.RectangleIToGdiRectangle(ViewportBounds);
                if (lpBounds.IsEmpty || bounds.IsEmpty) return;
                var units = GraphicsUnit.Pixel;
                try
                {
                    // The source is shifted by the image's own bounds origin, so a window at 0,0
                    // starts at the image's first pixel.
                    bounds.Offset(Point.Round(MapImage.GetBounds(ref units).Location));
                    e.Graphics.DrawImage(MapImage, lpBounds, bounds, GraphicsUnit.Pixel);
                }
                catch (Exception ex)
                {
                    // A failed paint is logged as a warning and not raised to the caller.
                    Logger.Warn("Couldn't paint floor plan.", ex);
                }
            }
        }

        public override void DrawRoute(System.Drawing.Graphics g, IEnumerable<RouteLegAnimator> animators)
        {
            // Both pens live only for this call. Each leg animator paints with the path pen, the
            // egress pen and the viewer's CoordinateSystem.
            using (var pen = new Pen(PathColor, PathThickness))
            {
                pen.DashStyle = PathStyle;
                pen.Alignment = PenAlignment.Center;
                using (var egressPen = new Pen(EgressColor, EgressThickness))
                {
                    egressPen.DashStyle = EgressStyle;
                    foreach (var routeLegAnimator in animators)
                            routeLegAnimator.DoPaint(g, CoordinateSystem, pen, egressPen);
                }
            }
        }

        private RectangleI ZoomedWindowBounds(double factor)
        {
            var result = WindowBounds;
            // A factor above 1 grows the window, which zooms out, and one below 1 shrinks it. For
            // example, factor 1.5 on a 1000-wide window gives a deltaWidth of 500, and half of it,
            // 250, is passed to Inflate.
            double deltaWidth = result.Width*(factor - 1);
            double deltaHeight = result.Height*(factor - 1);
            result.Inflate((int) (deltaWidth/2), (int) (deltaHeight/2));
            return ValidatedZoomLevel(ValidatedWindowBounds(result));
        }

        private RectangleI ValidatedZoomLevel(RectangleI windowBounds)
        {
            if (MapImage != null)
            {
                double right, bottom;
                CoordinateSystem.PixelsToDevice(MapImage.Width, MapImage.Height, windowBounds, out right, out bottom);

                var deviceBounds = ClientRectangle;
                // This casts the device position of the image's bottom-right pixel to int. If that
                // pixel lies inside the client area in both directions, the whole image is already
                // smaller than the control, so the window is replaced by the one that fits the
                // whole image.
                if ((int)right < deviceBounds.Right && (int)bottom < deviceBounds.Bottom)
                    windowBounds = FittingWindowBounds;
            }
            return windowBounds;
        }

        private double ZoomFactor
        {
            get
            {
                var result = CoordinateSystem.ZoomFactor;
                // The larger of the two axis factors is taken as the single zoom level.
                return Math.Max(result.X, result.Y);
            }
        }
        /// <summary>
        /// Prepare delta anim values
        /// </summary>
        /// <param name="factor"></param>
        private void CalculateAnimBounds(double factor)
        {
            _windowBegin = ContentManager.Util.Forms.RectangleIToGdiRectangle(WindowBounds);
            var zoomFactor = ZoomFactor;
            // The new zoom level would be zoomFactor/factor. For example, at zoom 3 a zoom-in
            // factor of 0.667 would give 4.5, which is above 4, so factor becomes 0.75 and the
            // result stops at exactly 4.
            if (zoomFactor/factor > MaxZoomFactor)
                factor = zoomFactor/MaxZoomFactor;
            var zoomedWindow = ZoomedWindowBounds(factor);
            int end = StepsPerZoomAnimation;
            // Each edge's total travel is split evenly over the steps. For example, a left edge
            // going from 100 to 20 in 8 steps moves by -10 per step.
            _dleft = (double) (zoomedWindow.Left - _windowBegin.Left)/end;
            _dright = (double) (zoomedWindow.Right - _windowBegin.Right)/end;
            _dtop = (double) (zoomedWindow.Top - _windowBegin.Top)/end;
            _dbottom = (double) (zoomedWindow.Bottom - _windowBegin.Bottom)/end;
            
        }

        public void ZoomAnimated(double factor, Action afterAnimationAction)
        {
            // The step count is set before the bounds are computed, because CalculateAnimBounds
            // divides by it.
            StepsPerZoomAnimation = 8;
            InternalZoomAnimated(factor, afterAnimationAction);
        }

        private void InternalZoomAnimated(double factor, Action afterAnimationAction)
        {
            // Any running animation is stopped before _windowBegin and the per-step deltas are
            // overwritten.
            StopAnimation();
            CalculateAnimBounds(factor);
            //Schedule anim
            StartAnimationTimer(afterAnimationAction);
        }

        protected override void AnimationTimerTick()
        {
            // Ticks after the owner is disposing, or before it has a handle, change nothing.
            if (!Owner.IsDisposed && !Owner.Disposing && Owner.IsHandleCreated)
            {
                int animStep = IncrementZoomAnimationStepCount();
                // Each edge is computed from the start window and not from the last tick, so
                // rounding errors don't add up. Adding 0.5 rounds positive values to the nearest
                // pixel. For example, step 3 with a start of 100 and -10 per step gives 70.
                int nextWindowLeft = (int)(_windowBegin.Left + animStep * _dleft + 0.5);
                int nextWindowRight = (int)(_windowBegin.Right + animStep * _dright + 0.5);
                int nextWindowTop = (int)(_windowBegin.Top + animStep * _dtop + 0.5);
                int nextWindowBottom = (int)(_windowBegin.Bottom + animStep * _dbottom + 0.5);
                WindowBounds = RectangleI.FromLTRB(nextWindowLeft, nextWindowTop, nextWindowRight, nextWindowBottom);
                InvalidateEx();
                CheckAnimationEnd();
            }
        }

        public override void HandleMouseDown(MouseEventArgs e, out bool handled)
        {
            // The base handler gets the first chance, and panning starts only if it declined the
            // event.
            base.HandleMouseDown(e, out handled);
            if (handled)
                return;
            // No pan starts while an animation is also changing WindowBounds.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && !IsAnimating)
            {
                handled = true;
                _isPanning = true;
                _mouseDownLocation = new PointD(e.X, e.Y);
            }
        }

        private RectangleI ValidatedWindowBounds(RectangleI windowBounds)
        {

            var result = windowBounds;
            if (MapImage == null)
                return result;
            double tmp1, tmp2;
            CoordinateSystem.PixelsToDevice(MapImage.Width, MapImage.Height, result, out tmp1, out tmp2);
            int right = ClientRectangle.Right, bottom = ClientRectangle.Bottom;
            // If the image's right edge lands left of the client's right edge, X is recomputed
            // from the image width so the window stops at the image's right side. The bottom edge
            // gets the same treatment.
            if ((int)tmp1 < right)
                // map width is too small
                result.X = MapImage.Width - MathUtil.MulDiv(result.Width, right - ViewportBounds.X - CoordinateSystem.HalfPixelWidth, ViewportBounds.Width);
            if ((int)tmp2 < bottom)
                // map height is too small
                result.Y = MapImage.Height - MathUtil.MulDiv(result.Height, bottom - ViewportBounds.Y - CoordinateSystem.HalfPixelHeight, ViewportBounds.Height); 
            double tmp3, tmp4;
            CoordinateSystem.PixelsToDevice(0, 0, result, out tmp3, out tmp4);

            // This check runs after the right and bottom corrections. So when the image is
            // narrower or shorter than the view, the left or top alignment wins.
            if ((int)tmp3 > 0)
                result.X = MathUtil.MulDiv(ViewportBounds.X + CoordinateSystem.HalfPixelWidth, result.Width, ViewportBounds.Width); // map is too left
            if ((int)tmp4 > 0)
                result.Y = MathUtil.MulDiv(ViewportBounds.Y + CoordinateSystem.HalfPixelHeight, result.Height, ViewportBounds.Height); //map is too top
            
            return result;
        }
        
        /// <summary>
        /// Perform once each time the mouse is moved while panning
        /// </summary>
        private void PerformPan(MouseEventArgs e)
        {
            var zoomFactor = CoordinateSystem.ZoomFactor;
            // The device movement is converted to image pixels and truncated. For example, at zoom
            // 2 a 5-pixel drag gives an offset of 2.
            int offsetDeviceX = (int)((e.X - _mouseDownLocation.X) / zoomFactor.X);
            int offsetDeviceY = (int)((e.Y - _mouseDownLocation.Y) / zoomFactor.Y);

            var windowBounds = WindowBounds;
            // The offset is negated so the image follows the cursor: dragging right moves the
            // window left.
            windowBounds.Offset(-offsetDeviceX, -offsetDeviceY);
            WindowBounds = ValidatedWindowBounds(windowBounds);
            
            InvalidateEx();

            // The anchor advances by the movement applied, so the next move applies only the change
            // since this one and any remainder below one image pixel carries over.
            _mouseDownLocation = new PointD(_mouseDownLocation.X + offsetDeviceX * zoomFactor.X, _mouseDownLocation.Y + offsetDeviceY * zoomFactor.Y);
        }

        public override void HandleMouseMove(MouseEventArgs e, out bool handled)
        {
            // An active pan takes the move before the base handler sees it.
            if (!IsAnimating && _isPanning)
            {
                handled = true;
                PerformPan(e);
                return;
            }
            base.HandleMouseMove(e, out handled);
        }

        public override void HandleMouseUp(MouseEventArgs e, out bool handled)
        {
            // Any left-button release outside an animation ends panning and is consumed, even if
            // no pan had started. Other buttons go to the base handler.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && !IsAnimating)
            {
                handled = true;
                StopPanning();
                InvalidateEx();
                return;
            }
            base.HandleMouseUp(e, out handled);
        }

        #region Zoom Related Members

        public void InteractiveZoomIn()
        {
            // A factor of 1/1.5 shrinks the window, which shows less of the image at a larger
            // size. InteractiveZoomOut uses 1.5 to do the reverse.
            ZoomAnimated(1.0f / 1.5f, AfterInteractiveZoom);
        }

        public void InteractiveZoomOut()
        {
            ZoomAnimated(1.5, AfterInteractiveZoom);
        }

        private void AfterInteractiveZoom()
        {
        }

        #endregion

        #region Other

        private RectangleI FittingWindowBounds
        {
            get
            {
               // This needs a non-null MapImage. The window keeps the viewport's aspect ratio and
               // shows the entire image. For example, a viewport of 800x600 and an image of
               // 2000x1000 give xratio 0.4 and yratio 0.6, so the window is 2000 wide and 600/0.4
               // = 1500 high.
               var result = default(RectangleI);
               double xratio = (double)ViewportBounds.Width / MapImage.Width;
               double yratio = (double)ViewportBounds.Height / MapImage.Height;
               if (xratio < yratio) // Width is the constrained dimension
               {
                    result.Width = MapImage.Width;
                    result.Height = (int)(ViewportBounds.Height / xratio + 0.5);
               }
               else
               {
                    result.Height = MapImage.Height;
                    result.Width = (int)(ViewportBounds.Width / yratio + 0.5);
               }
               return result;
            }
        }

        public void EnsureMapFits()
        {
            if (Bounds.Width > 0)
            {
                if (Bounds.Height > 0)
                {
                    if (MapImage != null)
                    { 
                        // The viewport is refreshed first because FittingWindowBounds reads it.
                        UpdateViewportBounds();
                        WindowBounds = FittingWindowBounds;
                    }
                }
            }
        }

        private void UpdateViewportBounds()
        {
            ViewportBounds = ContentManager.Util.Forms.GdiRectangleToRectangleI(ClientRectangle);
        }

        #endregion

        #region WindowsFormMethods

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                // Clearing the image through the setter drops the reference and calls InvalidateEx
                // before the base disposal runs.
                MapImage = null;
            }
            base.Dispose(disposing);
        }
        
        protected override void OnResize()
        {
            // The window is recalibrated before base.OnResize, so the base resize handling already
            // sees the new window.
            RecalibrateWindowBounds();
            base.OnResize();
        }

        private void RecalibrateWindowBounds()
        {
            if (Bounds.Width > 0)
            {
                if (Bounds.Height > 0)
                {
                    if (MapImage != null)
                    {
                        UpdateViewportBounds();
                        var windowBounds = WindowBounds;
                        // The current scale is kept on the constrained axis, and the other side is
                        // resized to the new viewport shape. For example, a 1000x1000 window in a
                        // viewport resized to 800x400 gives xratio 0.8 and yratio 0.4, so the
                        // height stays at 1000 and the width becomes 800/0.4 = 2000.
                        double xratio = (double)ViewportBounds.Width / windowBounds.Width;
                        double yratio = (double)ViewportBounds.Height / windowBounds.Height;
                        if (xratio < yratio) // Width is the constrained dimension
                        {
                            windowBounds.Height = (int)(ViewportBounds.Height / xratio + 0.5);
                        }
                        else
                        {
                            windowBounds.Width = (int)(ViewportBounds.Width / yratio + 0.5);
                        }

                        WindowBounds = ValidatedZoomLevel(ValidatedWindowBounds(windowBounds));
                    }
                }
            }
        }
        #endregion
    }
}
