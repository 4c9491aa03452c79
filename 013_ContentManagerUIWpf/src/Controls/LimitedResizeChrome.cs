/*
 * The visual part of LimitedResizeAdorner: a Control whose look comes from a style keyed by its
 * own type. It exposes HighlightVisibility, hidden by default, to toggle a highlight.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
    /// <summary>
    /// Provides the visuals used by <seealso cref="LimitedResizeAdorner"/>
    /// </summary>
    public class LimitedResizeChrome : Control
    {
        /// <summary>
        /// Hidden, unlike Collapsed, still reserves layout space for any element that uses this
        /// value, so showing the highlight does not shift layout.
        /// </summary>
        public static readonly DependencyProperty HighlightVisibilityProperty =
            DependencyProperty.Register("HighlightVisibility", typeof(Visibility), typeof(LimitedResizeChrome), new PropertyMetadata(Visibility.Hidden));

        static LimitedResizeChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LimitedResizeChrome), new FrameworkPropertyMetadata(typeof(LimitedResizeChrome)));
        }

        public Visibility HighlightVisibility
        {
            get => (Visibility) GetValue(HighlightVisibilityProperty);
            set => SetValue(HighlightVisibilityProperty, value);
        }
    }
}
