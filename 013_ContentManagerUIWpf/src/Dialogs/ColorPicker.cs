/*
 * Connects a color picker control to the parts of its control template once that template is
 * applied. It looks up each named part, listens for toggle-button checks bubbling up from its
 * children and for mouse moves, registers bitmap effects while they are not yet added, paints the
 * color spectrum and wires the eye-dropper events. The order matters: the parts must be looked up
 * before the spectrum is painted and the eye dropper is hooked up, because those later steps use
 * the fields filled here.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.Converters;
using ZalvaTro.UtilWpf;
using Drawing = System.Drawing;

namespace ContentManager.UI.Wpf.Dialogs
{
    /// <summary>
    /// Represents a color picker control.
    /// </summary>
    public partial class ColorPicker : Control
    {
        #region method Static Constructor

        static ColorPicker()
        {
            // Points the default style key at this type, so the style defined for ColorPicker in
            // the theme resources supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            // The base call runs first, so the template is applied before its children are looked
            // up.
            base.OnApplyTemplate();

            // Get the template parts we're looking for.
            m_colorSpectrumDisplay = GetTemplateChild(ColorSpectrumDisplayName) as Rectangle;
            // Each lookup uses "as", so a part that is missing or has a different type leaves its
            // field null rather than throwing.
            m_alphaSlider = GetTemplateChild(AlphaSliderName) as AlphaSlider;
            m_customColors = GetTemplateChild(CustomColorsName) as ItemsControl;
            m_standardColors = GetTemplateChild(StandardColorsName) as ItemsControl;
            m_cmyk = GetTemplateChild(CMYKName) as ColorPicker;
            m_addCustomColorButton = GetTemplateChild(AddCustomColorButtonName) as CommandButton;
            m_eyeDropperButton = GetTemplateChild(EyeDropperButtonName) as CommandButton;            

            // Hook up event handlers.
            this.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(RadioButtonChecked));
            
            // Runs on every template application, and each run adds another subscription to this
            // handler.
            this.PreviewMouseMove += new MouseEventHandler(ColorPicker_PreviewMouseMove);            

           // Registered bitmap effects.
            if (effectsAdded == false)
            {
                // Runs only while effectsAdded is false.
                RegisterBitmapEffects();
            }
            
            // Paint the color spectrum.
            UpdateColorSpectrum();

            // Runs last so that it sees the button fields set above.
            RegisterEyeDropperEvents();            
        }

        #endregion
    }
}
