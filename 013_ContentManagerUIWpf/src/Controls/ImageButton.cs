/*
 * A Button with three image dependency properties for its normal, disabled and hover appearance.
 * The class itself only stores these images and never reads them to pick one. Its default style is
 * looked up by the ImageButton type key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.Controls
{
    public class ImageButton : Button
    {
        #region fields and properties

        public static readonly DependencyProperty SourceProperty;
        public static readonly DependencyProperty SourceDisabledProperty;
        public static readonly DependencyProperty SourceHoverProperty;

        static ImageButton()
        {
            // Registered without metadata, so each image property defaults to null until it is
            // set.
            SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageButton));
            SourceDisabledProperty = DependencyProperty.Register("SourceDisabled", typeof(ImageSource), typeof(ImageButton));
            SourceHoverProperty = DependencyProperty.Register("SourceHover", typeof(ImageSource), typeof(ImageButton));
            // Overriding the default style key makes WPF look up a theme style keyed by
            // ImageButton instead of using Button's, and that style is where these images can be
            // used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public ImageSource Source
        {
            get
            {
                // The as cast returns null when the property is unset or holds no ImageSource.
                return GetValue(SourceProperty) as ImageSource;
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        public ImageSource SourceDisabled
        {
            get
            {
                return GetValue(SourceDisabledProperty) as ImageSource;
            }
            set
            {
                SetValue(SourceDisabledProperty, value);
            }
        }

        public ImageSource SourceHover
        {
            get
            {
                return GetValue(SourceHoverProperty) as ImageSource;
            }
            set
            {
                SetValue(SourceHoverProperty, value);
            }
        }
        #endregion
    }
}
