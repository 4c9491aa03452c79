using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawing = System.Drawing;

namespace ContentManager.UI.Wpf.Dialogs
{
    /// <summary>
    /// A button of the colour picker's template (add custom colour, eye dropper).
    /// </summary>
    public class CommandButton : Button
    {
    }

    /// <summary>
    /// The colour picker's state and template parts: the selected colour, the user's custom colours,
    /// the hue spectrum (drag over it to pick), the alpha slider, the standard and custom colour
    /// swatches (radio buttons; checking one picks its colour) and the eye dropper (click it, then
    /// click anywhere on the screen).
    /// </summary>
    public partial class ColorPicker
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private const string ColorSpectrumDisplayName = "PART_ColorSpectrumDisplay";
        private const string AlphaSliderName = "PART_AlphaSlider";
        private const string CustomColorsName = "PART_CustomColors";
        private const string StandardColorsName = "PART_StandardColors";
        private const string CMYKName = "PART_CMYK";
        private const string AddCustomColorButtonName = "PART_AddCustomColorButton";
        private const string EyeDropperButtonName = "PART_EyeDropperButton";

        private static bool effectsAdded;

        private Rectangle m_colorSpectrumDisplay;
        private AlphaSlider m_alphaSlider;
        private ItemsControl m_customColors;
        private ItemsControl m_standardColors;
        private ColorPicker m_cmyk;
        private CommandButton m_addCustomColorButton;
        private CommandButton m_eyeDropperButton;
        private bool m_isPickingFromScreen;

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ObservableCollection<SolidColorBrush> CustomColors { get; } = new ObservableCollection<SolidColorBrush>();

        public ObservableCollection<SolidColorBrush> StandardColors { get; } = new ObservableCollection<SolidColorBrush>(
            new[] { Colors.Black, Colors.White, Colors.Gray, Colors.Red, Colors.Orange, Colors.Yellow, Colors.Green, Colors.Cyan, Colors.Blue, Colors.Magenta }
                .Select(c => new SolidColorBrush(c)));

        /// <summary>
        /// A checked swatch picks its colour.
        /// </summary>
        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ToggleButton { Background: SolidColorBrush brush })
            {
                SelectedColor = brush.Color;
            }
        }

        /// <summary>
        /// Dragging over the spectrum picks the hue under the mouse, keeping the selected alpha.
        /// </summary>
        private void ColorPicker_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (m_colorSpectrumDisplay == null || e.LeftButton != MouseButtonState.Pressed || !m_colorSpectrumDisplay.IsMouseOver)
            {
                return;
            }
            double width = m_colorSpectrumDisplay.ActualWidth;
            if (width <= 0)
            {
                return;
            }
            var spectrum = ColorUtilities.GenerateHsvSpectrum();
            double x = Math.Max(0, Math.Min(width, e.GetPosition(m_colorSpectrumDisplay).X));
            Color hue = spectrum[(int)Math.Round(x / width * (spectrum.Count - 1))];
            hue.A = SelectedColor.A;
            SelectedColor = hue;
        }

        /// <summary>
        /// The picker's effects are plain WPF ones, so there is nothing to register beyond noting it
        /// was done once.
        /// </summary>
        private static void RegisterBitmapEffects()
        {
            effectsAdded = true;
        }

        private void UpdateColorSpectrum()
        {
            if (m_colorSpectrumDisplay == null)
            {
                return;
            }
            var spectrum = ColorUtilities.GenerateHsvSpectrum();
            var brush = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
            for (int i = 0; i < spectrum.Count; i++)
            {
                brush.GradientStops.Add(new GradientStop(spectrum[i], (double)i / (spectrum.Count - 1)));
            }
            m_colorSpectrumDisplay.Fill = brush;

            if (m_standardColors != null)
            {
                m_standardColors.ItemsSource = StandardColors;
            }
            if (m_customColors != null)
            {
                m_customColors.ItemsSource = CustomColors;
            }
            if (m_alphaSlider != null)
            {
                m_alphaSlider.Value = SelectedColor.A / 256.0;
                m_alphaSlider.ValueChanged += (s, e) =>
                {
                    Color color = SelectedColor;
                    color.A = (byte)Math.Min(255, e.NewValue * 256);
                    SelectedColor = color;
                };
            }
            if (m_addCustomColorButton != null)
            {
                m_addCustomColorButton.Click += (s, e) => CustomColors.Add(new SolidColorBrush(SelectedColor));
            }
        }

        /// <summary>
        /// The eye dropper captures the mouse; the next click anywhere takes the screen pixel under it.
        /// </summary>
        private void RegisterEyeDropperEvents()
        {
            if (m_eyeDropperButton == null)
            {
                return;
            }
            m_eyeDropperButton.Click += (s, e) =>
            {
                m_isPickingFromScreen = Mouse.Capture(this, CaptureMode.SubTree);
                Cursor = Cursors.Cross;
            };
            PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (!m_isPickingFromScreen || ReferenceEquals(e.OriginalSource, m_eyeDropperButton))
                {
                    return;
                }
                m_isPickingFromScreen = false;
                Cursor = null;
                ReleaseMouseCapture();
                Point screen = PointToScreen(e.GetPosition(this));
                using var bitmap = new Drawing.Bitmap(1, 1);
                using (var graphics = Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen((int)screen.X, (int)screen.Y, 0, 0, new Drawing.Size(1, 1));
                }
                Drawing.Color pixel = bitmap.GetPixel(0, 0);
                SelectedColor = Color.FromArgb(255, pixel.R, pixel.G, pixel.B);
                e.Handled = true;
            };
        }
    }
}
