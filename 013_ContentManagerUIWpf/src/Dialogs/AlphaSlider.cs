using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalvaTro.UtilWpf.Converters;

namespace ContentManager.UI.Wpf.Dialogs
{
    /// <summary>
    /// Represents a Slider which allows a user to adjust the alpha value of 
    /// a specified color.
    /// </summary>
    public class AlphaSlider : Slider
    {
        #region Fields

        /// <summary>
        /// Without this key the control would use the plain Slider style, and PART_SpectrumDisplay
        /// would never be found.
        /// </summary>
        static AlphaSlider()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlphaSlider), new FrameworkPropertyMetadata(typeof(AlphaSlider)));
        }

        /// <summary>
        /// Stays Transparent until the slider value first changes.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(AlphaSlider), new PropertyMetadata(Colors.Transparent));

        /// <summary>
        /// Name of the spectrum display template part.
        /// </summary>
        private const string SpectrumDisplayName = "PART_SpectrumDisplay";

        /// <summary>
        /// The rectangle in which to render the color spectrum.
        /// </summary>
        private Rectangle m_spectrumDisplay;
        private LinearGradientBrush pickerBrush;
        
        #endregion

        #region Properties

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// If the template has no rectangle with that part name, the field stays null and no
        /// gradient is painted.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get the template parts we're looking for.
            m_spectrumDisplay = GetTemplateChild(SpectrumDisplayName) as Rectangle;

            // Paint the color spectrum.
            UpdateColorSpectrum();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            // Only the alpha channel carries the slider value, and RGB is always black. For
            // example, a value of 0.5 gives alpha 128.
            Color c = Color.FromArgb((byte)(newValue* 256), 0, 0, 0);
            SetValue(SelectedColorProperty, c);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Calls methods to fill the color spectrum display.
        /// </summary>
        private void UpdateColorSpectrum()
        {
            // Guards CreateSpectrum, which assumes the part exists.
            if (m_spectrumDisplay != null)
            {
                CreateSpectrum();
            }
        }

        /// <summary>
        /// Draws from opaque black at the right end (start point x=1, offset 0) to fully
        /// transparent at the left. Corners are rounded to a 5 pixel radius.
        /// </summary>
        private void CreateSpectrum()
        {
            pickerBrush = new LinearGradientBrush{
                StartPoint = new Point(1, 0.5),
                EndPoint = new Point(0, 0.5),
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation};

            pickerBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 0, 0), 0));
            pickerBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 1));

            m_spectrumDisplay.Fill = pickerBrush;
            m_spectrumDisplay.RadiusX = 5;
            m_spectrumDisplay.RadiusY = 5;
        }

        #endregion
    }
}
