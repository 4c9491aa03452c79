/*
 * Holds process-wide ticker speed and drag, swipe and Windows-touch thresholds in one singleton
 * reached through Instance, with a private constructor preventing other copies. Setters silently
 * ignore out-of-range or unchanged values rather than throwing. Only TickerSpeed raises a change
 * event, so other settings are read when needed rather than pushed.
 */
using System;

namespace Signage 
{
    public sealed class ControlMetrics 
    {
        /// <summary>
        /// Lower values mean a faster ticker, and 250 sits inside the accepted 50–1000 range.
        /// </summary>
        private int _tickerSpeed = 250;
        private double _dragThresholdX = 4;
        private double _dragThresholdY = 4;
        private double _gestureSwipeSpeedThreshold = 1.0;

        private bool _useWindowsTouch = true;

        private double _windowsTouchDragThresholdX = 4;
        private double _windowsTouchDragThresholdY = 4;
        private double _windowsTouchSwipeSpeedThreshold = 1.0;

        /// <summary>
        /// Identifies the global singleton instance of the <see cref="ControlMetrics"/> class.
        /// </summary>
        public static readonly ControlMetrics Instance = new ControlMetrics();

        private ControlMetrics() { }

        /// <summary>
        /// Gets or sets a value between 50 and 1000, where 50 is the highest speed and 1000 is the lowest speed.
        /// </summary>
        public int TickerSpeed 
        {
            get { return _tickerSpeed; }
            set 
            {
                // Out-of-range and unchanged values are dropped without error, so the event fires
                // only on a real change. For example, setting 40 keeps 250, and setting 250 again
                // raises nothing.
                if (50 <= value && value <= 1000 && _tickerSpeed != value) 
                {
                    _tickerSpeed = value;
                    OnTickerSpeedChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler TickerSpeedChanged;

        private void OnTickerSpeedChanged(EventArgs e) 
        {
            // The sender is null rather than the instance, so handlers should read
            // ControlMetrics.Instance for the new speed.
            TickerSpeedChanged?.Invoke(null, e);
        }

        public double DragThresholdX 
        {
            get { return _dragThresholdX; }
            set 
            {
                // Zero and negative thresholds are rejected silently, keeping the previous value.
                // The other threshold setters below follow the same rule.
                if (value > 0 && _dragThresholdX != value) 
                { 
                    _dragThresholdX = value; 
                }
            }
        }

        public double DragThresholdY 
        {
            get { return _dragThresholdY; }
            set 
            {
                if (value > 0 && _dragThresholdY != value) 
                { 
                    _dragThresholdY = value; 
                }
            }
        }

        public double GestureSwipeSpeedThreshold 
        {
            get { return _gestureSwipeSpeedThreshold; }
            set 
            {
                if (value > 0 && _gestureSwipeSpeedThreshold != value) 
                { 
                    _gestureSwipeSpeedThreshold = value; 
                }
            }
        }

        public bool UseWindowsTouch 
        {
            get { return _useWindowsTouch; }
            // This is the only setter with no validation and no change check.
            set { _useWindowsTouch = value; }
        }

        public double WindowsTouchDragThresholdX 
        {
            get { return _windowsTouchDragThresholdX; }
            set 
            {
                if (value > 0 && _windowsTouchDragThresholdX != value) 
                { 
                    _windowsTouchDragThresholdX = value; 
                }
            }
        }

        public double WindowsTouchDragThresholdY 
        {
            get { return _windowsTouchDragThresholdY; }
            set 
            {
                if (value > 0 && _windowsTouchDragThresholdY != value) 
                { 
                    _windowsTouchDragThresholdY = value; 
                }
            }
        }

        public double WindowsTouchSwipeSpeedThreshold 
        {
            get { return _windowsTouchSwipeSpeedThreshold; }
            set 
            {
                if (value > 0 && _windowsTouchSwipeSpeedThreshold != value) 
                { 
                    _windowsTouchSwipeSpeedThreshold = value; 
                }
            }
        }
    }
}
