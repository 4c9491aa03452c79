/*
 * A Canvas whose desired size reaches the farthest right and bottom edges of its children, rather
 * than the constraint. Each edge is a child's Left or Top plus its desired size.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    public class CanvasAutoSize : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            var result = constraint;

            // An unset (NaN) or infinite Left counts as 0. For example, children at Left 10 with
            // width 50 and Left 0 with width 40 give 60, and no children give 0. A non-finite
            // maximum keeps the constraint width.
            var maxWidth = InternalChildren.OfType<UIElement>().Select(x =>
            {
                var x1 = (double) x.GetValue(LeftProperty);
                if (double.IsNaN(x1) || double.IsInfinity(x1))
                {
                    x1 = 0;
                }

                return x.DesiredSize.Width + x1;
            }).DefaultIfEmpty(0).Max();

            if (!double.IsNaN(maxWidth) && !double.IsInfinity(maxWidth))
            {
                result.Width = maxWidth;
            }

            var maxHeight = InternalChildren.OfType<UIElement>().Select(y =>
            {
                var y1 = (double) y.GetValue(TopProperty);
                if (double.IsNaN(y1) || double.IsInfinity(y1))
                {
                    y1 = 0;
                }

                return y.DesiredSize.Height + y1;
            }).DefaultIfEmpty(0).Max();

            if (!double.IsNaN(maxHeight) && !double.IsInfinity(maxHeight))
            {
                result.Height = maxHeight;
            }

            return result;
        }
    }
}
