/*
 * Supplies a templated control with six marker visibility properties: three for the vertical edges
 * (left, center, right) and three for the horizontal edges (top, middle, bottom). Every marker
 * defaults to Hidden. The hide methods reset one group, or all six, back to Hidden. Nothing here
 * ever shows a marker, so visible states are set by callers. HideMarkers simply runs both group
 * methods.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls;

public class SelectionChrome : Control
{
    /// <summary>
    /// Points the default style key at this type so the control takes its template from the theme
    /// style keyed by SelectionChrome; without it the control would get the plain Control style and
    /// show no template.
    /// </summary>
    static SelectionChrome()
    {
        // Provides a default template:
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionChrome),
            new FrameworkPropertyMetadata(typeof(SelectionChrome)));
    }

    /// <summary>
    /// Hidden rather than Collapsed keeps each marker's layout space while it is not drawn.
    /// </summary>
    public static readonly DependencyProperty LeftMarkerVisibilityProperty =
        DependencyProperty.Register("LeftMarkerVisibility",
            typeof(Visibility), typeof(SelectionChrome),
            new PropertyMetadata(Visibility.Hidden));

    public static readonly DependencyProperty CenterMarkerVisibilityProperty =
        DependencyProperty.Register("CenterMarkerVisibility",
            typeof(Visibility), typeof(SelectionChrome),
            new PropertyMetadata(Visibility.Hidden));

    public static readonly DependencyProperty RightMarkerVisibilityProperty =
        DependencyProperty.Register("RightMarkerVisibility",
            typeof(Visibility), typeof(SelectionChrome),
            new PropertyMetadata(Visibility.Hidden));

    public static readonly DependencyProperty TopMarkerVisibilityProperty =
        DependencyProperty.Register("TopMarkerVisibility",
            typeof(Visibility), typeof(SelectionChrome),
            new PropertyMetadata(Visibility.Hidden));

    public static readonly DependencyProperty MiddleMarkerVisibilityProperty =
        DependencyProperty.Register("MiddleMarkerVisibility",
            typeof(Visibility), typeof(SelectionChrome),
            new PropertyMetadata(Visibility.Hidden));

    public static readonly DependencyProperty BottomMarkerVisibilityProperty =
        DependencyProperty.Register("BottomMarkerVisibility",
            typeof(Visibility), typeof(SelectionChrome),
            new PropertyMetadata(Visibility.Hidden));

    /// <summary>
    /// Plain CLR wrappers over the dependency properties; bindings and styles go through the
    /// registered property, not these accessors, so logic added here would be skipped.
    /// </summary>
    public Visibility LeftMarkerVisibility
    {
        get => (Visibility)GetValue(LeftMarkerVisibilityProperty);

        set => SetValue(LeftMarkerVisibilityProperty, value);
    }

    public Visibility CenterMarkerVisibility
    {
        get => (Visibility)GetValue(CenterMarkerVisibilityProperty);

        set => SetValue(CenterMarkerVisibilityProperty, value);
    }

    public Visibility RightMarkerVisibility
    {
        get => (Visibility)GetValue(RightMarkerVisibilityProperty);

        set => SetValue(RightMarkerVisibilityProperty, value);
    }

    public Visibility TopMarkerVisibility
    {
        get => (Visibility)GetValue(TopMarkerVisibilityProperty);

        set => SetValue(TopMarkerVisibilityProperty, value);
    }

    public Visibility MiddleMarkerVisibility
    {
        get => (Visibility)GetValue(MiddleMarkerVisibilityProperty);

        set => SetValue(MiddleMarkerVisibilityProperty, value);
    }

    public Visibility BottomMarkerVisibility
    {
        get => (Visibility)GetValue(BottomMarkerVisibilityProperty);

        set => SetValue(BottomMarkerVisibilityProperty, value);
    }

    public void HideMarkers()
    {
        HideVerticalMarkers();

        HideHorizontalMarkers();
    }

    /// <summary>
    /// Covers the markers along the horizontal axis: the same Left, Center and Right set that
    /// GuideLine treats as valid for a vertical guide.
    /// </summary>
    public void HideVerticalMarkers()
    {
        LeftMarkerVisibility   = Visibility.Hidden;
        CenterMarkerVisibility = Visibility.Hidden;
        RightMarkerVisibility  = Visibility.Hidden;
    }

    public void HideHorizontalMarkers()
    {
        TopMarkerVisibility    = Visibility.Hidden;
        MiddleMarkerVisibility = Visibility.Hidden;
        BottomMarkerVisibility = Visibility.Hidden;
    }
}
