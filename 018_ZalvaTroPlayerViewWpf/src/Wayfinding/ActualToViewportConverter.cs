/*
 * Converts a point in actual coordinates to a viewport position along one axis. The coordinate
 * system first maps the actual point to device coordinates. The chosen device component is then
 * shifted by the pan offset, multiplied by the zoom scale and moved back by half an optional
 * render length. The IMultiValueConverter entry expects its values in the order built by
 * ActualToViewportBindingBuilder, and the static overloads compute the same result directly in
 * code.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ZalvaTro.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class ActualToViewportConverter : IMultiValueConverter
    {
        private readonly CoordinateSystem _coordSystem;
        private readonly CoordinateComponent _whichCoord;

        public ActualToViewportConverter(CoordinateSystem coordSystem, CoordinateComponent whichCoord)
        {
            _coordSystem = coordSystem;
            _whichCoord = whichCoord;
        }

        /// <summary>
        /// Precondition: the first four values must be boxed doubles, because they are unboxed
        /// directly.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var actualX = (double) values[0];
            var actualY = (double) values[1];

            var offset = (double) values[2];
            var scale = (double) values[3];

            double renderLength;
            // The optional fifth value is a rendered length. Infinity or NaN is treated as 0,
            // which means no centring shift.
            if (values.Length > 4)
            {
                renderLength = (double) values[4];
                if (double.IsInfinity(renderLength) || double.IsNaN(renderLength))
                    renderLength = 0d;
            }
            else
            {
                renderLength = 0d;
            }

            return Convert(actualX, actualY, _coordSystem, _whichCoord, offset, scale, renderLength);
        }

        /// <summary>
        /// Worked example: device component 100, offset -20, scale 2 and render length 10 give (100
        /// - 20) * 2 - 10 / 2 = 155.
        /// </summary>
        public static double Convert(double actualX, double actualY, CoordinateSystem coordSystem,
            CoordinateComponent whichCoord, double offset, double scale, double renderLength = 0)
        {
            coordSystem.ActualToDevice(actualX, actualY, out var deviceX, out var deviceY);

            var deviceComp = (whichCoord == CoordinateComponent.X ? deviceX : deviceY);

            var position = (deviceComp + offset) * scale - renderLength / 2;

            return position;
        }

        /// <summary>
        /// Applies the same offset-and-scale formula to both axes at once, with no render-length
        /// centring.
        /// </summary>
        public static Point Convert(Point actualP, CoordinateSystem coordSystem, Point offset, double scale)
        {
            coordSystem.ActualToDevice(actualP.X, actualP.Y, out var deviceX, out var deviceY);

            var position = new Point((deviceX + offset.X) * scale, (deviceY + offset.Y) * scale);

            return position;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
