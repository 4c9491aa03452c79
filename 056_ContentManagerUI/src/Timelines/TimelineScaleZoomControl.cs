/*
 * A slider that mirrors and drives the zoom of a TimelineScaleControl. Its value encodes both the
 * scale index and a position inside that scale. Each usable index gets TickFrequency steps, and
 * the position within those steps says how far the current range lies between the scale's tightest
 * and loosest zoom. Moving the slider builds a new range centred on the current middle date, and
 * the scale control's Change event moves the slider back; two flags stop each direction from
 * re-triggering the other.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Timelines;

public class TimelineScaleZoomControl : TrackBar
{
    TimelineScaleControl _timelineScaleControl;
    /// <summary>
    /// These flags prevent feedback. Setting Value would otherwise call UpdateScaleControl, and
    /// SetStartAndEndDate would raise Change back into UpdateFromScaleControl.
    /// </summary>
    bool _updatingFromScaleControl;
    bool _updatingScaleControl;
    IContainer components = null;
    public TimelineScaleControl TimelineScaleControl
    {
        get { return _timelineScaleControl; }
        set
        {
            TearDownScaleControl();
            _timelineScaleControl = value;
            SetUpScaleControl();
        }
    }

    protected virtual void TearDownScaleControl()
    {
        if (_timelineScaleControl != null)
        {
            _timelineScaleControl.Change -= TimelineScaleControl_Change;
        }
    }

    protected virtual void SetUpScaleControl()
    {
        if (_timelineScaleControl != null)
        {
            _timelineScaleControl.Change += TimelineScaleControl_Change;
            // Maximum is reset from the attached control so that each usable scale index gets its
            // own TickFrequency band: 14 scales with 2 visible give 13 bands of 100, so a Maximum
            // of 1300.
            Maximum = TickCount * TickFrequency;
            UpdateFromScaleControl();
        }
    }

    protected virtual void TimelineScaleControl_Change(object sender, EventArgs e)
    {
        UpdateFromScaleControl();
    }

    protected virtual DateTime DateAtCenter(TimelineScale scale)
    {
        int w = _timelineScaleControl.ClientSize.Width;
        return scale.DateTimeAt(w / 2, w);
    }

    protected virtual void UpdateFromScaleControl()
    {
        if (_timelineScaleControl != null && !_updatingScaleControl)
        {
            _updatingFromScaleControl = true;
            try
            {
                TimelineScale s = _timelineScaleControl.CurrentScale;
                DateTime dt = DateAtCenter(s);
                double filledUnitWidth = s.TicksPerUnit(dt);
                // These give the span of the whole control at the scale's maximum and at its
                // minimum pixels per unit. v is where the real span lies between those two,
                // clamped to the 0 to 1 range.
                double minUnitWidth = filledUnitWidth / s.MaxPixelsPerUnit;
                double maxUnitWidth = filledUnitWidth / s.MinPixelsPerUnit;
                double lowValue = _timelineScaleControl.DisplayRectangle.Width * minUnitWidth;
                double highValue = _timelineScaleControl.DisplayRectangle.Width * maxUnitWidth;
                double v = ((_timelineScaleControl.EndDate - _timelineScaleControl.StartDate).Ticks - lowValue) / (highValue - lowValue);
                v = v < 0 ? 0 : (v > 1 ? 1 : v);
                // For example, ScaleIndex 3 with v at 0.25 gives 300 + 25 = 325.
                Value = TickFrequency * _timelineScaleControl.ScaleIndex + (int)(v * TickFrequency);
            }
            finally
            {
                _updatingFromScaleControl = false;
            }
        }
    }

    protected virtual void UpdateScaleControl()
    {
        if (_timelineScaleControl != null && !_updatingFromScaleControl)
        {
            _updatingScaleControl = true;
            try
            {
                // Integer division maps Value back to its band. The top value equals Maximum and
                // would give TickCount, so it is clamped to the last index. A Value of 250 gives
                // index 2 and a fraction of 0.5.
                int scaleIndex = (TickCount * Value) / Maximum;
                if (scaleIndex >= TickCount)
                {
                    scaleIndex = TickCount - 1;
                }
                TimelineScale s = _timelineScaleControl.Scales[scaleIndex];

                // The centre date is read from the current scale so that the middle date stays in
                // place, while the unit length comes from the chosen scale.
                DateTime dt = DateAtCenter(_timelineScaleControl.CurrentScale);
                double filledUnitWidth = s.TicksPerUnit(dt);

                double minUnitWidth = filledUnitWidth / s.MaxPixelsPerUnit;
                double maxUnitWidth = filledUnitWidth / s.MinPixelsPerUnit;

                double value = (double)Value / TickFrequency - scaleIndex;
                value = value < 0 ? 0 : (value > 1 ? 1 : value);

                // Interpolates the time one pixel covers, then spreads half the control's width of
                // it on each side of the centre.
                double unitWidth = minUnitWidth + value * (maxUnitWidth - minUnitWidth);
                long offset = Convert.ToInt64(_timelineScaleControl.DisplayRectangle.Width * unitWidth / 2);
                DateTime newStartDate = dt.AddTicks(-offset);
                DateTime newEndDate = dt.AddTicks(offset);
                _timelineScaleControl.SetStartAndEndDate(newStartDate, newEndDate);
                _timelineScaleControl.Update();
            }
            finally
            {
                _updatingScaleControl = false;
            }
        }
    }

    protected virtual int TickCount
    {
        get
        {
            // Counts the scale indexes that still leave VisibleScaleCount rows.
            return _timelineScaleControl.Scales.Count - _timelineScaleControl.VisibleScaleCount + 1;
        }
    }

    public TimelineScaleZoomControl()
    {
        InitializeComponent();

        Width = 300;
        Orientation = System.Windows.Forms.Orientation.Horizontal;
        Minimum = 0;
        Maximum = 1000;
        TickFrequency = 100;
        LargeChange = TickFrequency;
    }

    protected override void OnValueChanged(EventArgs e)
    {
        base.OnValueChanged(e);
        UpdateScaleControl();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    void InitializeComponent()
    {
        components = new Container();
    }
}
