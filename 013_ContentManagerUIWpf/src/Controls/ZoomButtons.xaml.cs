/*
 * Binds Ctrl-based zoom shortcuts to the commands of a ZoomButtonsViewModel each time the
 * DataContext changes. Unlike the undo control, it passes a predicate that matches every binding,
 * so removal does not depend on what the old value was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaTro.UtilWpf;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// Interaction logic for ZoomButtons.xaml
/// </summary>
public partial class ZoomButtons : UserControl
{
    public ZoomButtons()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property == FrameworkElement.DataContextProperty)
        {
            // Bindings from an earlier view model are cleared, here and in the window, before the
            // new ones are added.
            InputBindingBehavior.RemoveBindings(this, _ => true);
            // When the new value is not a ZoomButtonsViewModel, or is null, the control is left
            // with no zoom shortcuts after the clearing above.
            if (e.NewValue is ZoomButtonsViewModel viewModel)
            {
                // Each command gets two gestures, one from the main keyboard and one from the
                // numeric keypad, so Ctrl with plus, minus, 1, 2 or 3 works on either.
                InputBindings.Add(new KeyBinding(viewModel.ZoomInCommand, new KeyGesture(Key.OemPlus,  ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomInCommand, new KeyGesture(Key.Add,      ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomOutCommand, new KeyGesture(Key.OemMinus, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomOutCommand, new KeyGesture(Key.Subtract, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomActualCommand, new KeyGesture(Key.D1, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomActualCommand, new KeyGesture(Key.NumPad1, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomTwiceCommand, new KeyGesture(Key.D2, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomTwiceCommand, new KeyGesture(Key.NumPad2, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomThriceCommand, new KeyGesture(Key.D3, ModifierKeys.Control)));
                InputBindings.Add(new KeyBinding(viewModel.ZoomThriceCommand, new KeyGesture(Key.NumPad3, ModifierKeys.Control)));

                InputBindingBehavior.SetPropagateToWindow(this, true);
            }
        }

        // Base is still called for every property, not just DataContext, so normal framework
        // handling continues.
        base.OnPropertyChanged(e);
    }
}
