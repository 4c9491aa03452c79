/*
 * Builds a FieldEditor control for a field view model and binds its canvas position, size, text,
 * selection and visibility two-way to that view model, so changes on either side reach the other.
 * Width and Height pass through DimensionConverter, which gives 1 for a null size and otherwise
 * passes the value to Clamp with 1 and double.MaxValue as the bounds.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;
using ZalvaTro.UtilWpf.Converters;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.LiveData
{
    public static class FieldEditorFactory
    {
        public static FieldEditor Create(FieldEditorViewModel viewModel, List<FontFamilyExtended> customFonts)
        {
            // DataContext is set to the view model so that each relative Binding path below
            // resolves against it.
            FieldEditor editor = new(customFonts)
            {
                DataContext = viewModel
            };

            editor.SetBinding(System.Windows.Controls.Canvas.LeftProperty,
                             new Binding("Left") { Mode = BindingMode.TwoWay });
            editor.SetBinding(System.Windows.Controls.Canvas.TopProperty,
                             new Binding("Top") { Mode = BindingMode.TwoWay });
            // Converting to the control uses a Minimum of 1; ConvertBack hands the control's width
            // back unchanged.
            editor.SetBinding(System.Windows.FrameworkElement.WidthProperty,
                             new Binding("Width")
                             {
                                 Mode = BindingMode.TwoWay,
                                 Converter = new DimensionConverter(1d)
                             });
            editor.SetBinding(System.Windows.FrameworkElement.HeightProperty,
                             new Binding("Height")
                             {
                                 Mode = BindingMode.TwoWay,
                                 Converter = new DimensionConverter(1d)
                             });
            editor.SetBinding(FieldEditor.TextProperty,
                             new Binding("Text") { Mode = BindingMode.TwoWay });
            editor.SetBinding(Controls.MoveResizeContent.IsSelectedProperty,
                             new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            // IsVisible maps through BoolToVisibilityConverter, and because the binding is
            // two-way, that converter's back conversion decides what reaches the view model.
            editor.SetBinding(System.Windows.Controls.Canvas.VisibilityProperty,
                             new Binding("IsVisible")
                             {
                                 Mode = BindingMode.TwoWay,
                                 Converter = new BoolToVisibilityConverter()
                             });

            return editor;
        }
    }

    internal class DimensionConverter : IValueConverter
    {
        public DimensionConverter(double minimum)
        {
            Minimum = minimum;
        }

        private double Minimum { get; }

        #region IValueConverter Members

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A null source yields Minimum, which is 1 for the editors built above.
            if (value is null)
            {
                return Minimum;
            }
            else
            {
                // The unboxing cast expects a boxed double, and any other boxed type, such as an
                // int, throws InvalidCastException.
                return ZalvaTro.Base.MathUtil.Clamp((double)value, Minimum, double.MaxValue);
            }
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // No bound is applied on the way back, so the view model receives whatever size the
            // control reports.
            return value;
        }

        #endregion
    }
}
