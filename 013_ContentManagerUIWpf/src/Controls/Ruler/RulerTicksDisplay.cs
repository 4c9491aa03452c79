/*
 * Draws a ruler's tick marks and numeric labels as Line and TextBlock children of a canvas, once
 * on load and again on each later resize. Ticks are laid out in unscaled units and placed at the
 * unit value times ZoomScale in pixels. One drawing routine serves both orientations by swapping
 * width and height and by taking callbacks that place ticks and labels for each orientation. Each
 * redraw clears and rebuilds all children.
 */
using ZalvaTro.Base;
using Orientation = System.Windows.Controls.Orientation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ContentManager.UI.Wpf.Controls.Ruler;

public class RulerTicksDisplay : Canvas
{
    public static readonly DependencyProperty OrientationProperty =
         DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(RulerTicksDisplay),
            new FrameworkPropertyMetadata(Orientation.Horizontal));

    public static readonly DependencyProperty ZoomScaleProperty =
        DependencyProperty.Register(
            nameof(ZoomScale),
            typeof(double),
            typeof(RulerTicksDisplay),
            new FrameworkPropertyMetadata(1.0));

    public RulerTicksDisplay()
    {
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;

        Loaded += This_Loaded;
    }

    public Orientation Orientation
    {
        get => (Orientation) GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public double ZoomScale
    {
        get => (double) GetValue(ZoomScaleProperty);
        set => SetValue(ZoomScaleProperty, value);
    }

    private void This_Loaded(object sender, RoutedEventArgs e)
    {
        DrawRuler();

        // The resize handler is attached only here, so size changes before the first load are not
        // drawn separately; the load itself draws at the size current then.
        SizeChanged += This_SizeChanged;
    }

    private void This_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        DrawRuler();
    }

    private void DrawRuler()
    {
        if (Orientation == Orientation.Horizontal)
        {
            DrawRuler(ActualWidth, ActualHeight, SetTickPosition, SetTickTextPositionHorizontal);
        }
        else
        {
            DrawRuler(ActualHeight, ActualWidth, SetTickPositionSwapped, SetTickTextPositionVertical);
        }
    }

    /// <summary>
    /// pixelCount is the extent along the ruler and length is its thickness. Every tick hangs from
    /// the far edge, running from length minus the tick length to length.
    /// </summary>
    private void DrawRuler(double pixelCount, double length, Action<Line, double, double, double, double> setTickPosition, Action<TextBlock, double> setTickTextPosition)
    {
        Children.Clear();
        double scale = ZoomScale;
        int increment = GetIncrement(scale);
        int minorTickFrequency = increment / 10;

        // The loop counts units up to the visible extent plus one minor step, so a tick that falls
        // exactly on the far edge is still drawn. A scale of 0 or less skips the division. For
        // example, a width of 500 at scale 2 gives a step of 5 and i from 0 to 250, which puts one
        // tick every 10 pixels.
        for (int i = 0; i < (scale > 0.0 ? pixelCount / scale : pixelCount) + minorTickFrequency; i += minorTickFrequency)
        {
            int tickLength = GetLength(i, increment);

            var tick = new Line
            {
                Stroke = Ruler.TickColor,
                StrokeThickness = 1.0
            };
            setTickPosition(tick, scale * i, scale * i, length - tickLength, length);

            // Major ticks get a label showing the unscaled unit value, and the zero tick is left
            // unlabeled.
            if (i > 0 && i % increment == 0)
            {
                var tickText = Ruler.CreateTextBlock();

                tickText.Text = i.ToString("0");

                if (Orientation == Orientation.Vertical)
                {
                    tickText.RenderTransform = Ruler.TextRotate;
                }

                Children.Add(tickText);
                tickText.Measure(Ruler.InfiniteSize);
                setTickTextPosition(tickText, scale * i);
            }

            Children.Add(tick);
        }
    }

    private static void SetTickTextPositionHorizontal(TextBlock tickText, double position)
    {
        SetLeft(tickText, position + 3);
        SetTop(tickText, 2);
    }

    private static void SetTickTextPositionVertical(TextBlock tickText, double position)
    {
        SetLeft(tickText, 2);
        SetTop(tickText, position - 3);
    }

    private static void SetTickPosition(Line tick, double x1, double x2, double y1, double y2)
    {
        tick.X1 = x1;
        tick.X2 = x2;
        tick.Y1 = y1;
        tick.Y2 = y2;
    }

    private static void SetTickPositionSwapped(Line tick, double x1, double x2, double y1, double y2)
    {
        SetTickPosition(tick, y1, y2, x1, x2);
    }

    /// <summary>
    /// Major ticks, at multiples of increment, span the full thickness of the ruler rounded to
    /// whole pixels. All other ticks are 5 pixels long.
    /// </summary>
    private int GetLength(int pos, int increment)
    {
        int tickLength = 5;

        if (pos % increment == 0)
        {
            tickLength = Orientation == Orientation.Horizontal ? Convert.ToInt32(ActualHeight) : Convert.ToInt32(ActualWidth); 
        }

        return tickLength;
    }

    /// <summary>
    /// Picks the labeled interval in units so that labels stay spaced apart in pixels. A scale
    /// above 1 gives 50, above 0.5 gives 100, above 0.25 gives 200 and above 0 gives 400, while 0
    /// or less falls back to 100. Minor ticks fall at a tenth of this interval.
    /// </summary>
    private static int GetIncrement(double zoomScale)
    {
        if (DoubleUtil.GreaterThan(zoomScale, 1.0))
        {
            return 50;
        }
        else if (DoubleUtil.GreaterThan(zoomScale, 0.50))
        {
            return 100;
        }
        else if (DoubleUtil.GreaterThan(zoomScale, 0.25))
        {
            return 200;
        }
        else if (DoubleUtil.GreaterThan(zoomScale, 0.0))
        {
            return 400;
        }

        return 100;
    }
}
