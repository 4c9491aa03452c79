/*
 * Animates a marker of concentric rings centred on one or more points of an owner control, with
 * outlined text over each point. The rings grow from BeginDiameter to EndDiameter while their
 * colour, thickness and opacity change. StartAnimation keeps the owner and starts a 60 ms WinForms
 * timer. Each tick enlarges the rings and spawns new ones at RingSpacing until RingsPerIteration
 * exist. Once all have passed the end size, the timer pauses for IterationInterval ms and then
 * starts over. Ticks only invalidate the owner, which must call DoPaint from its paint handler.
 * SetProperties stops the timer, so StartAnimation must be called again afterwards.
 */
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI.Wayfinding;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Utilities;
using Timer = System.Windows.Forms.Timer;
using DataModel;

class YouAreHereMarker : IDisposable
{

    #region Fields

    /// <summary>
    /// Fixed at true, so Invalidate sends one unioned region rather than one rectangle per
    /// location.
    /// </summary>
    static readonly bool UseRegionForInvalidation = true;
    Timer _timer;
    DateTime _iterationIntervalStartTime;
    bool _insideIterationInterval;
    int _beginDiameter = 10;
    int _endDiameter = 120;
    /// <summary>
    /// Diameters of the live rings, oldest first. Rings grown past _endDiameter stay in the list,
    /// where they count for the pause check, but they are not drawn.
    /// </summary>
    readonly List<int> _ringDiameters = new List<int>();
    /// <summary>
    /// Growth per tick, recomputed by every ResetRings.
    /// </summary>
    int _pixelsPerTick;
    const int IntervalMs = 60;
    int _beginThickness = 6;
    int _endThickness = 20;
    /// <summary>
    /// Opacity stops, spread evenly from the begin diameter (first stop) to the end diameter (last
    /// stop).
    /// </summary>
    int[] _alphas = { 40, 80, 120, 160, 160, 100, 0 };
    ITransparentControl _owner;
    /// <summary>
    /// Top-left corners of the end-diameter square around each marker, already shifted from the
    /// centres passed to SetLocations.
    /// </summary>
    Point[] _locations;
    StringFormat _stringFormat = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = 0, Alignment = StringAlignment.Center };
    #endregion


    #region Ctor | Dispose

    public YouAreHereMarker() {
    }

    public bool IsDisposed { get; private set; }

    ~YouAreHereMarker()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// When called from the finalizer, only the flag is set. The timer and StringFormat are
    /// released only on an explicit Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }
        if (disposing)
        {
            StopAnimation();
            if (_stringFormat != null)
            {
                _stringFormat.Dispose();
                _stringFormat = null;
            }
        }
        IsDisposed = true;
    }

    /// <summary>
    /// The timer is stopped first so that no tick runs against half-applied values. Alphas and
    /// TextFormat are cloned so that later edits to props do not reach the marker. BeginDiameter is
    /// assigned before EndDiameter because the EndDiameter setter compares against the current
    /// begin value.
    /// </summary>
    public void SetProperties(YouAreHereMarkerProperties props)
    {
        StopAnimation();
        IsAnimated = props.IsAnimated;
        Alphas = (int[])props.Alphas.Clone();
        BeginDiameter = props.BeginDiameter;
        BeginRingColor = props.BeginRingColor;
        BeginThickness = props.BeginThickness;
        Duration = TimeSpan.FromMilliseconds(props.Duration);
        EndDiameter = props.EndDiameter;
        EndRingColor = props.EndRingColor;
        EndThickness = props.EndThickness;
        IterationInterval = props.IterationInterval;
        OutlineColor = props.OutlineColor;
        RingSpacing = props.RingSpacing;
        RingsPerIteration = props.RingsPerIteration;
        TextFormat = (TextFormat) props.TextFormat.Clone();
        Text = props.DefaultText;
    }

    #endregion

    #region Properties
    public Color BeginRingColor { get; set; } = Color.LightSalmon;
    public Color EndRingColor { get; set; } = Color.Red;
    public Color OutlineColor { get; set; } = Color.White;
    public int RingSpacing { get; set; } = 46;
    public int RingsPerIteration { get; set; } = 5;
    public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(2500);
    public string Text { get; set; } = "YOU ARE" + Environment.NewLine + "HERE";
    public TextFormat TextFormat { get; set; } = new ("Tahoma", 9f, ZalvaTro.Base.FontStyle.Bold, Color.Red, ZalvaTro.Base.ContentAlignment.MiddleCenter);

    public bool IsDesigning { get; set; }
    public bool IsAnimated { get; set; }

    public int BeginDiameter {
        get => _beginDiameter;
        set
        {
            // Negative values are ignored; there is no check against EndDiameter here.
            if (value >= 0)
            {
                _beginDiameter = value;
            }
        }
    }

    public int EndDiameter
    {
        get => _endDiameter;
        set
        {
            // Values not above the current begin diameter are ignored. With begin 10, setting 10
            // or 5 keeps the old end diameter.
            if (value > _beginDiameter)
            {
                _endDiameter = value;
            }
        }
    }

    public int BeginThickness
    {
        get => _beginThickness;
        set
        {
            // Zero or negative thicknesses are ignored, here and in EndThickness.
            if (value > 0)
            {
                _beginThickness = value;
            }
        }
    }

    public int EndThickness
    {
        get => _endThickness;
        set
        {
            if (value > 0)
            {
                _endThickness = value;
            }
        }
    }

    public int IterationInterval { get; set; }

    public int[] Alphas {
        get => _alphas;
        set
        {
            // Null or empty arrays are ignored, so GraduatedAlpha always has at least one stop.
            // The array is stored without copying.
            if (value != null && value.Length > 0)
            {
                _alphas = value;
            }
        }
    }

    bool HaveLocations => _locations != null && _locations.Length > 0;
    #endregion

    #region Locations

    /// <summary>
    /// It is assumed the top-left of the circle at rest will be placed at the given location
    /// the BeginCircle, if present, will be slightly bigger both left and up.
    /// Both circles scale up and move a little left and up.
    /// </summary>
    /// <param name="p"></param>
    public  void SetLocation(Point p)
    {
        SetLocations(new []{p});
    }

    /// <summary>
    /// Each point is treated as a marker centre and moved up and left by half the current
    /// EndDiameter. With EndDiameter 120, the point (200, 150) is stored as (140, 90). Null clears
    /// all locations, and then nothing is drawn.
    /// </summary>
    public void SetLocations(IList<Point> points)
    {
        Point[] newLocations;
        if (points == null)
        {
            newLocations = new Point[0];
        }
        else
        {
            newLocations =
                points.Select(p => new Point(p.X - EndDiameter/2, p.Y - EndDiameter/2)).ToArray();
        }
        _locations = newLocations;
    }
    #endregion

    #region Animation

    /// <summary>
    /// Spreads growth from the begin diameter to the end diameter over half of Duration, in 60 ms
    /// ticks. With the defaults, 2 × (120 − 10) × 60 / 2500 = 5.28, which rounds to 5, so a ring
    /// reaches full size in 22 ticks, about 1.3 s. Results below 2 are raised to 2.
    /// </summary>
    void CalculatePixelsPerTick()
    {
        double totalPixelsToTraverse = (_endDiameter - _beginDiameter);
        double time = Duration.TotalMilliseconds;
        double division = 2 * totalPixelsToTraverse * IntervalMs / time;
        int pixelsPerTick = (int)Math.Round(division);
        if (pixelsPerTick < 2)
        {
            pixelsPerTick = 2;
        }
        _pixelsPerTick = pixelsPerTick;
    }

    /// <summary>
    /// A static marker keeps one full-size ring to draw. An animated marker starts empty and gets
    /// its first ring on the next tick.
    /// </summary>
    void ResetRings()
    {
        CalculatePixelsPerTick();
        _ringDiameters.Clear();
        if (!IsAnimated )
        {
            _ringDiameters.Add(_endDiameter);
        }
        _insideIterationInterval = false;
    }

    public void StartAnimation(ITransparentControl owner)
    {
        _owner = owner;
        ResetRings();
        // A timer is created only if none exists and the marker is animated outside design mode.
        // Repeated calls only replace the owner and reset the rings.
        if (_timer == null && IsAnimated && !IsDesigning)
        {
            _timer = new Timer
            {
                Interval = IntervalMs
            };
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
    }

    public void StopAnimation()
    {
        if (_timer != null)
        {
            // The field is cleared and the handler detached before Dispose, so no further tick
            // reaches Timer_Tick.
            Timer t = _timer;
            _timer = null;
            t.Tick -= Timer_Tick;
            t.Dispose();
        }

        ResetRings();
    }

    void Invalidate()
    {
        if (_owner == null)
        {
            return;
        }
        if (!HaveLocations)
        {
            return;
        }
        // Only the end-diameter square at each location is repainted. This covers every drawn
        // ring, because rings wider than _endDiameter are skipped in DrawRings.
        if (UseRegionForInvalidation)
        {
            using (Region region = new Region())
            {
                region.MakeEmpty();
                Rectangle bounds = new Rectangle { Size = new Size(_endDiameter, _endDiameter) };
                foreach (Point p in _locations)
                {
                    bounds.Location = p;
                    region.Union(bounds);
                }
                _owner.InvalidateEx(region);
            }
        }
        else
        {
            Rectangle bounds = new Rectangle { Size = new Size(_endDiameter, _endDiameter) };
            foreach (Point p in _locations)
            {
                bounds.Location = p;
                _owner.InvalidateEx(bounds);
            }
        }
    }

    void CheckForIterationInterval()
    {
        // The pause starts only when all RingsPerIteration rings exist and each one is strictly
        // larger than _endDiameter, so none is still drawn.
        if (_ringDiameters.Count >= RingsPerIteration)
        {
            bool passedCount = true;
            foreach (int diameter in _ringDiameters)
            {
                if (diameter <= _endDiameter)
                {
                    passedCount = false;
                    break;
                }
            }
            if (passedCount)
            {
                _iterationIntervalStartTime = DateTime.Now;
                _insideIterationInterval = true;
            }
        }
    }

    void AdvanceRings()
    {
        for (int i = 0; i < _ringDiameters.Count; i++)
        {
            _ringDiameters[i] += _pixelsPerTick;
        }
    }

    /// <summary>
    /// Check to see if we should add a ring.
    /// </summary>
    void CheckRingSizes()
    {
        // RingSpacing is compared to the newest ring's diameter. With the defaults (begin 10, 5 px
        // per tick, spacing 46), the newest ring must reach 50 before the next one is added at 10.
        if (_ringDiameters.Count < RingsPerIteration)
        {
            if (_ringDiameters.Count == 0 || _ringDiameters[_ringDiameters.Count - 1] > RingSpacing)
            {
                _ringDiameters.Add(_beginDiameter);
            }
        }
    }

    #endregion

    #region Drawing

    /// <summary>
    /// In design mode a plain full-size outline replaces the animated rings. The text is drawn in
    /// both modes.
    /// </summary>
    public void DoPaint(Graphics g)
    {
        if (IsDisposed)
        {
            return;
        }
        if (IsDesigning)
        {
            DrawDesigningRing(g);
        }
        else
        {
            DrawRings(g);
        }

        DrawText(g);
    }

    void DrawDesigningRing(Graphics g)
    {
        if (HaveLocations && _endDiameter > 0 )
        {
            using (Pen p = new Pen(BeginRingColor))
            {
                foreach (Point location in _locations)
                {
                    g.DrawEllipse(p, location.X, location.Y, _endDiameter, _endDiameter);
                }
            }
        }
    }

    /// <summary>
    /// Each ring is an annulus: the outer and inner ellipses go into one GraphicsPath, and the
    /// default alternate fill mode leaves the inner disc empty. Ring rectangles are relative to a
    /// marker's top-left corner. They are shifted to each location and back, so one path and one
    /// FillPath call cover all markers.
    /// </summary>
    void DrawRings(Graphics g)
    {
        if (!HaveLocations)
            return;

        using (SolidBrush b = new SolidBrush(BeginRingColor))
        {
            foreach (int diameter in _ringDiameters)
            {
                if (diameter <= _endDiameter)
                {
                    b.Color = Color.FromArgb(GraduatedAlpha(diameter), GraduatedRingColor(diameter));
                    Rectangle rect1 = RingBounds(diameter);
                    // The inner ellipse's diameter is smaller by the graduated thickness, so the
                    // visible band is half that on each side. At diameter 120 with thickness 20,
                    // the inner ellipse is 100 and the band is 10 px.
                    Rectangle rect2 = RingBounds(diameter - GraduatedThickness(diameter));
                    using (GraphicsPath path = new GraphicsPath())
                    {
                        foreach (Point location in _locations)
                        {
                            rect1.X += location.X;
                            rect1.Y += location.Y;
                            rect2.X += location.X;
                            rect2.Y += location.Y;
                            path.AddEllipse(rect1);
                            path.AddEllipse(rect2);

                            rect1.X -= location.X;
                            rect1.Y -= location.Y;
                            rect2.X -= location.X;
                            rect2.Y -= location.Y;
                        }
                        g.FillPath(b, path);
                    }
                }
            }
        }
    }

    int GraduatedThickness(int diameter)
    {
        // Linear between the begin and end thickness. Halfway, at diameter 65 with the defaults,
        // this gives 6 + (int)(0.5 × 14) = 13.
        return _beginThickness + (int)(RingProgress(diameter) * (_endThickness - _beginThickness));
    }

    int GraduatedAlpha(int diameter)
    {
        int result;

        // Maps progress onto the stop array. With the defaults at diameter 65, progress is 0.5 and
        // idx is 3.0, so stops 3 and 4 (160 and 160) give 160. Diameter 120 gives idx 6.0, the
        // last stop, so alpha is 0.
        float idx = RingProgress(diameter) * (_alphas.Length - 1);
        int lowIdx = (int)idx;
        if (lowIdx == (_alphas.Length - 1))
        {
            result = _alphas[lowIdx];
        }
        else
        {
            int highIdx = lowIdx + 1;
            float decimals = idx - lowIdx;
            int lowAlpha = _alphas[lowIdx];
            int highAlpha = _alphas[highIdx];
            result = lowAlpha + (int)(decimals * (highAlpha - lowAlpha));
        }

        if (result < 0)
        {
            result = 0;
        }
        else if (result > 255)
        {
            result = 255;
        }
        return result;
    }

    Color GraduatedRingColor(int diameter)
    {
        float progress = RingProgress(diameter);
        // Each channel is interpolated linearly from BeginRingColor to EndRingColor; the caller
        // applies alpha separately.
        byte r = (byte)(BeginRingColor.R + (int)(progress * (EndRingColor.R - BeginRingColor.R)));
        byte g = (byte)(BeginRingColor.G + (int)(progress * (EndRingColor.G - BeginRingColor.G)));
        byte b = (byte)(BeginRingColor.B + (int)(progress * (EndRingColor.B - BeginRingColor.B)));
        return Color.FromArgb(r, g, b);
    }

    Rectangle RingBounds(int diameter)
    {
        // Centres a circle of the given diameter inside the end-diameter square, relative to its
        // top-left corner. Diameter 50 with end 120 gives X = Y = 35.
        return new Rectangle
        {
            X = (_endDiameter - diameter) / 2,
            Y = (_endDiameter - diameter) / 2,
            Width = diameter,
            Height = diameter
        };
    }

    void DrawText(Graphics g)
    {
        if (!HaveLocations)
            return;

        Rectangle bounds = new Rectangle { Size = new Size(_endDiameter, _endDiameter) };
        foreach (Point p in _locations)
        {
            bounds.Location = p;
            DrawText(g, bounds);
        }
    }

    /// <summary>
    /// A new Font is created and disposed on each call. The text is measured wrapped to the
    /// square's width and centred in the square. It is then drawn with brushes of OutlineColor and
    /// TextFormat.ForeColor.
    /// </summary>
    void DrawText(Graphics g, Rectangle bounds)
    {
        if (string.IsNullOrEmpty(Text))
        {
            return;
        }
        using (Font font = FontFromTextFormat(TextFormat))
        {
            SizeF textSize = g.MeasureString(Text, font, bounds.Width, _stringFormat);
            RectangleF textBounds = new RectangleF { Size = textSize, X = bounds.Left + (bounds.Width - textSize.Width) / 2, Y = bounds.Top + (bounds.Height - textSize.Height) / 2 };
            using (Brush b1 = new SolidBrush(OutlineColor))
            using (Brush b2 = new SolidBrush(TextFormat.ForeColor))
            {
                Utilities.UiUtil.DrawOutlineString(Text, g, b1, b2, font, textBounds, _stringFormat);
            }
        }
    }

    float RingProgress(int diameter)
    {
        // The result is 0 at the begin diameter and 1 at the end diameter. Larger rings give
        // values above 1, but they are not drawn. When the end is not above the begin, the result
        // is fixed at 1.
        return _endDiameter > _beginDiameter ? (((float) (diameter - _beginDiameter)) / ((float)(_endDiameter - _beginDiameter))) : 1f;
    }

    #endregion

    #region Event handlers

    void Timer_Tick(object sender, EventArgs e)
    {
        // During the pause nothing grows and the owner is not invalidated. Once more than
        // IterationInterval ms have passed, ResetRings empties the rings and ends the pause, and
        // growth resumes on the next tick.
        if (_insideIterationInterval)
        {
            TimeSpan sinceIterationStart = DateTime.Now - _iterationIntervalStartTime;
            TimeSpan iterationIntervalLength = TimeSpan.FromMilliseconds(IterationInterval);
            if (sinceIterationStart > iterationIntervalLength)
            {
                ResetRings();
            }
        }
        else
        {
            AdvanceRings();
            CheckForIterationInterval();
            if (!_insideIterationInterval)
            {
                CheckRingSizes();
            }
            Invalidate();
        }
    }
    #endregion

    /// <summary>
    /// The family name is parsed through FontConverter only to obtain its FontFamily, and the
    /// temporary font is disposed. The returned font, sized in points with the converted style,
    /// must be disposed by the caller.
    /// </summary>
    static Font FontFromTextFormat(TextFormat tf)
    {
        var fc = new FontConverter();
        using Font fTypeFace = fc.ConvertFromString(tf.FamilyName) as Font;
        FontFamily ff = fTypeFace!.FontFamily;
        var style = ZalvaTro.UtilWpf.ViewModels.Fonts.TextFormatUtil.ConvertFromBaseStyleToSystemStyle(tf.Style);

        return new Font(ff, tf.SizeInPoints, style, GraphicsUnit.Point);
    }
}
