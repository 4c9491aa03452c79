using System;
using System.Windows;
using System.Windows.Input;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// Attached behaviour that hands an element's input bindings (its keyboard shortcuts) on to the window it is shown
/// in, so they work wherever the focus is in that window; they are taken off again when the element is unloaded.
/// </summary>
public static class InputBindingBehavior
{
    public static readonly DependencyProperty PropagateToWindowProperty = DependencyProperty.RegisterAttached(
        "PropagateToWindow", typeof(bool), typeof(InputBindingBehavior), new PropertyMetadata(false, OnPropagateToWindowChanged));

    // The window the bindings were handed to (an unloaded element no longer finds it).
    private static readonly DependencyProperty TargetWindowProperty = DependencyProperty.RegisterAttached(
        "TargetWindow", typeof(Window), typeof(InputBindingBehavior));

    public static bool GetPropagateToWindow(DependencyObject element) => (bool)element.GetValue(PropagateToWindowProperty);

    public static void SetPropagateToWindow(DependencyObject element, bool value) => element.SetValue(PropagateToWindowProperty, value);

    /// <summary>
    /// Takes the element's bindings that match off the element, and off the window they were handed on to.
    /// </summary>
    public static void RemoveBindings(FrameworkElement element, Func<InputBinding, bool> match)
    {
        var window = element.GetValue(TargetWindowProperty) as Window;
        for (int i = element.InputBindings.Count - 1; i >= 0; i--)
        {
            InputBinding binding = element.InputBindings[i];
            if (match(binding))
            {
                window?.InputBindings.Remove(binding);
                element.InputBindings.RemoveAt(i);
            }
        }
    }

    private static void OnPropagateToWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        element.Loaded -= OnLoaded;
        element.Unloaded -= OnUnloaded;
        if ((bool)e.NewValue)
        {
            element.Loaded += OnLoaded;
            element.Unloaded += OnUnloaded;
            if (element.IsLoaded)
            {
                OnLoaded(element, null!);
            }
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        var window = Window.GetWindow(element);
        if (window == null || ReferenceEquals(window, element))
        {
            return;
        }
        element.SetValue(TargetWindowProperty, window);
        foreach (InputBinding binding in element.InputBindings)
        {
            if (!window.InputBindings.Contains(binding))
            {
                window.InputBindings.Add(binding);
            }
        }
    }

    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        if (element.GetValue(TargetWindowProperty) is not Window window)
        {
            return;
        }
        element.ClearValue(TargetWindowProperty);
        foreach (InputBinding binding in element.InputBindings)
        {
            window.InputBindings.Remove(binding);
        }
    }
}
