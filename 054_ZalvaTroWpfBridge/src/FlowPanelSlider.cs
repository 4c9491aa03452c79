/*
 * Moves a panel into or out of view by animating a TranslateTransform offset, sized from the
 * container's current ActualWidth or ActualHeight. ExecuteIn starts the panel one container length
 * away on the side opposite the direction and eases it to offset 0. ExecuteOut eases it from its
 * current offset to one container length away in the direction. Both use a cubic ease-in-out
 * lasting AnimationDuration, 200 ms unless set otherwise.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalvaTro.WpfBridge;

class FlowPanelSlider {
    public FlowPanelSlider(FrameworkElement panel, FrameworkElement container) {
        // Both references are required; a null argument throws immediately.
        _panel = panel ?? throw new ArgumentNullException(nameof(panel));
        _container = container ?? throw new ArgumentNullException(nameof(container));
    }

    readonly FrameworkElement _panel;
    readonly FrameworkElement _container;

    public Duration AnimationDuration { get; set; } = TimeSpan.FromMilliseconds(200);

    public void ExecuteIn(SlideDirection direction) {
        double from;
        DependencyProperty property;

        switch (direction) {
            case SlideDirection.HorizontalLeft: {
                // For example, with a container 400 wide, HorizontalLeft slides in from +400 to 0,
                // and ExecuteOut takes it from its current offset to -400.
                from = _container.ActualWidth;
                property = TranslateTransform.XProperty;
                break;
            }
            case SlideDirection.HorizontalRight: {
                from = -_container.ActualWidth;
                property = TranslateTransform.XProperty;
                break;
            }
            case SlideDirection.VerticalUp: {
                from = _container.ActualHeight;
                property = TranslateTransform.YProperty;
                break;
            }
            case SlideDirection.VerticalDown: {
                from = -_container.ActualHeight;
                property = TranslateTransform.YProperty;
                break;
            }
            default: {
                throw new ArgumentException($"Unexpected {nameof(SlideDirection)} value: {direction}");
            }
        }

        // Sliding in re-enables the panel and makes it visible, undoing ExecuteOut, which only
        // disables it.
        _panel.IsEnabled = true;
        _panel.Visibility = Visibility.Visible;

        var animation = new DoubleAnimation(from, 0, AnimationDuration) {
            EasingFunction = new CubicEase() {
                EasingMode = EasingMode.EaseInOut
            }
        };
        EnsureRenderTransformCreated();
        // BeginAnimation replaces any animation already running on this property. The in-slide
        // always restarts from the explicit from value.
        _panel.RenderTransform.BeginAnimation(property, animation);
    }

    public void ExecuteOut(SlideDirection direction) {
        double to;
        DependencyProperty property;

        switch (direction) {
            case SlideDirection.HorizontalLeft: {
                to = -_container.ActualWidth;
                property = TranslateTransform.XProperty;
                break;
            }
            case SlideDirection.HorizontalRight: {
                to = _container.ActualWidth;
                property = TranslateTransform.XProperty;
                break;
            }
            case SlideDirection.VerticalUp: {
                to = -_container.ActualHeight;
                property = TranslateTransform.YProperty;
                break;
            }
            case SlideDirection.VerticalDown: {
                to = _container.ActualHeight;
                property = TranslateTransform.YProperty;
                break;
            }
            default: {
                throw new ArgumentException($"Unexpected {nameof(SlideDirection)} value: {direction}");
            }
        }

        _panel.IsEnabled = false;

        // With no from value given, the out-slide starts wherever the offset currently is,
        // including mid-way through an earlier slide.
        var animation = new DoubleAnimation(to, AnimationDuration) {
            EasingFunction = new CubicEase() {
                EasingMode = EasingMode.EaseInOut
            }
            // Note: Do not hide after out animation (in case user clicks "Back" to undo operation).
        };
        EnsureRenderTransformCreated();
        _panel.RenderTransform.BeginAnimation(property, animation);
    }

    void EnsureRenderTransformCreated() {
        // An existing TranslateTransform is kept, so its offsets carry over. Any other transform
        // is replaced.
        if (!(_panel.RenderTransform is TranslateTransform)) {
            _panel.RenderTransform = new TranslateTransform();
        }
    }
}
