/*
 * Turns the canvas's actual width and height into one edge coordinate of one rectangle shape, for
 * binding to Canvas.Left or Canvas.Top. Each instance is fixed to one shape and one side, so every
 * conversion computes the full bounds and returns only its own edge. Shapes that are not
 * rectangles yield null, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using ContentManager.DataModel;

namespace ZalvaTro.WpfBridge.Controls
{
    internal class HotSpotPositionConverter : IMultiValueConverter
    {
        public enum Side
        {
            Left,
            Top,
            Right,
            Bottom,
        }

        private readonly PlayerHotSpotShape _shape;
        private readonly Side _side;

        public HotSpotPositionConverter(PlayerHotSpotShape shape, Side side)
        {
            _shape = shape;
            _side = side;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (_shape is not PlayerHotSpotRectangle rectangle)
            {
                return null;
            }

            var actualWidth = (double) values[0];
            var actualHeight = (double) values[1];

            // An unmeasured canvas can report NaN or infinity. Such values become 0, so GetBounds
            // always receives finite sizes.
            if (double.IsInfinity(actualWidth) || double.IsNaN(actualWidth))
            {
                actualWidth = 0;
            }

            if (double.IsInfinity(actualHeight) || double.IsNaN(actualHeight))
            {
                actualHeight = 0;
            }

            rectangle.GetBounds(actualWidth, actualHeight, out var left, out var top, out var right, out var bottom);

            // Only the edge chosen at construction is returned; a Side value outside the four
            // cases throws.
            switch (_side)
            {
                case Side.Left:
                    return left;

                case Side.Top:
                    return top;

                case Side.Right:
                    return right;

                case Side.Bottom:
                    return bottom;

                default:
                    throw new InvalidOperationException("Unknown side value: " + _side);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
