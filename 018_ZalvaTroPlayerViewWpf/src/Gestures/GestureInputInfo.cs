/*
 * Wraps a WPF mouse, touch or manipulation-started event so gesture code can read position,
 * timestamp and the handled flag, and control capture, without checking the input type itself. The
 * constructor chosen fixes the source type, and each method then branches on that type.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static Logging;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Manages access to input properties regardless of the underlying source of input.
    /// </summary>
    public class GestureInputInfo
    {
        #region Properties
        protected readonly InputEventArgs _sourceArgs;
        #endregion

        #region Constructor(s)
        public GestureInputInfo(MouseEventArgs e)
        {
            _sourceArgs = e;
        }

        public GestureInputInfo(TouchEventArgs e)
        {
            _sourceArgs = e;
        }

        public GestureInputInfo(ManipulationStartedEventArgs e)
        {
            _sourceArgs = e;
        }
        #endregion

        /// <summary>
        /// True for mouse and touch sources, false for manipulation-started sources.
        /// </summary>
        public bool IsMock => 
            _sourceArgs is MouseEventArgs || 
            _sourceArgs is TouchEventArgs;

        /// <summary>
        /// Reads and writes the wrapped routed event's own flag, so setting it marks the original
        /// WPF event as handled.
        /// </summary>
        public bool Handled
        {
            get { return _sourceArgs.Handled; }
            set { _sourceArgs.Handled = value; }
        }

        public long Timestamp
        {
            get { return _sourceArgs.Timestamp; }
        }

        #region Methods
        public Point GetPosition(IInputElement relativeTo)
        {
            if (_sourceArgs is MouseEventArgs mouse)
                return mouse.GetPosition(relativeTo);

            if (_sourceArgs is TouchEventArgs touch)
                return touch.GetTouchPoint(relativeTo).Position;

            // A manipulation can have several manipulators; only the first one's position is used,
            // and an empty set is logged and yields (0, 0).
            if (_sourceArgs is ManipulationStartedEventArgs manipulation)
            {
                IManipulator manipulator = manipulation.Manipulators.FirstOrDefault();
                if (manipulator == null)
                {
                    Logger.Error("GestureInputEventArgs.GetPosition: no manipulators in event args. Returning (0, 0).");
                    return new Point(0, 0);
                }

                return manipulator.GetPosition(relativeTo);
            }

            Logger.Error("GestureInputEventArgs.GetPosition: unknown source args type: \"" + _sourceArgs.GetType() + "\". Returning (0, 0).");
            return new Point(0, 0);
        }

        /// <summary>
        /// Mouse input captures the mouse, and touch input captures only that event's touch device.
        /// Manipulation input captures nothing.
        /// </summary>
        public void Capture(UIElement element)
        {
            if (_sourceArgs is MouseEventArgs)
            {
                element.CaptureMouse();
                return;
            }

            if (_sourceArgs is TouchEventArgs touchArgs)
            {
                element.CaptureTouch(touchArgs.TouchDevice);
            }
        }

        public void ReleaseCapture(UIElement element)
        {
            if (_sourceArgs is MouseEventArgs)
            {
                element.ReleaseMouseCapture();
                return;
            }

            if (_sourceArgs is TouchEventArgs touchArgs)
            {
                element.ReleaseTouchCapture(touchArgs.TouchDevice);
            }
        }

        public bool IsCaptured(UIElement element)
        {
            if (_sourceArgs is MouseEventArgs)
                return element.IsMouseCaptured;

            // For touch this checks whether any touch is captured on the element, not just this
            // event's device; manipulation sources always report false.
            return _sourceArgs is TouchEventArgs && element.AreAnyTouchesCaptured;
        } 
        #endregion
    }
}
