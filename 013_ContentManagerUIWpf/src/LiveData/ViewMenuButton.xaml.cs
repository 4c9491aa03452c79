/*
 * Keeps the view menu's keyboard shortcuts, Ctrl+R for ShowRulersCommand and Ctrl+OemSemicolon for
 * ShowGuideLinesCommand, bound to the current ViewMenuButtonViewModel as the DataContext changes.
 */
using ContentManager.UI.ViewModels.LiveData;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.LiveData
{
    public partial class ViewMenuButton
    {
        public ViewMenuButton()
        {
            this.InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Removing the old model's two commands first keeps its shortcuts from staying on the
            // control after the DataContext switches.
            if (e.Property == FrameworkElement.DataContextProperty &&
                (e.OldValue is ViewMenuButtonViewModel oldViewModel))
            {
                InputBindingBehavior.RemoveBindings(this, binding =>
                    binding.Command == oldViewModel.ShowRulersCommand || binding.Command == oldViewModel.ShowGuideLinesCommand);
            }

            if (e.Property == FrameworkElement.DataContextProperty &&
                (e.NewValue is ViewMenuButtonViewModel viewModel))
            {
                this.InputBindings.Add(new KeyBinding(viewModel.ShowRulersCommand, Key.R, ModifierKeys.Control));
                this.InputBindings.Add(new KeyBinding(viewModel.ShowGuideLinesCommand, Key.OemSemicolon, ModifierKeys.Control));

                // Set only when a view model is present; the flag is left as it is when the
                // DataContext is cleared.
                InputBindingBehavior.SetPropagateToWindow(this, true);
            }

            base.OnPropertyChanged(e);
        }
    }
}
