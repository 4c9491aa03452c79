/*
 * Wires Ctrl+Z, Ctrl+Shift+Z and Ctrl+Y to the undo, undo-dump and redo commands of whichever
 * UndoButtonsViewModel is the current DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaTro.UtilWpf;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// Interaction logic for UndoButtons.xaml
/// </summary>
public partial class UndoButtons : UserControl
{
    public UndoButtons()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The key bindings are added every time the DataContext becomes an UndoButtonsViewModel, and
    /// the bindings for the previous view model are removed.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property == FrameworkElement.DataContextProperty)
        {
            if (e.OldValue is UndoButtonsViewModel oldViewModel)
            {
                // Bindings are matched by command identity, so only key bindings that point at the
                // old view model's three commands are removed; any other input bindings stay.
                InputBindingBehavior.RemoveBindings(this, binding =>
                    binding is KeyBinding
                    && (binding.Command == oldViewModel.UndoCommand
                        || binding.Command == oldViewModel.UndoDumpCommand
                        || binding.Command == oldViewModel.RedoCommand));
            }

            if (e.NewValue is UndoButtonsViewModel viewModel)
            {
                InputBindings.Add(new KeyBinding(viewModel.UndoCommand,     new KeyGesture(Key.Z, ModifierKeys.Control)));
                // Ctrl+Shift+Z is a gesture distinct from Ctrl+Z, so both bindings can coexist.
                InputBindings.Add(new KeyBinding(viewModel.UndoDumpCommand, new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift)));
                InputBindings.Add(new KeyBinding(viewModel.RedoCommand,     new KeyGesture(Key.Y, ModifierKeys.Control)));

                InputBindingBehavior.SetPropagateToWindow(this, true);
            }
        }

        // Calling base afterwards keeps the framework's own handling of DataContext and of every
        // other property change.
        base.OnPropertyChanged(e);
    }
}
