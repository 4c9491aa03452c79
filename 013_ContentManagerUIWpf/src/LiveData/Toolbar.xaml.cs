/*
 * Keeps the toolbar's preview keyboard shortcuts bound to the current ToolbarViewModel, swapping
 * them whenever the DataContext changes.
 */
using ContentManager.UI.ViewModels.LiveData;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.LiveData
{
    public partial class Toolbar
    {
        public Toolbar()
        {
            this.InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Bindings are matched by command reference, so the old model's commands are removed
            // before the new ones are added; a DataContext that is not a ToolbarViewModel leaves
            // no preview shortcuts.
            if (e.Property == FrameworkElement.DataContextProperty &&
                (e.OldValue is ToolbarViewModel oldViewModel))
            {
                InputBindingBehavior.RemoveBindings(this, binding =>
                    binding.Command == oldViewModel.PreviewCommand || binding.Command == oldViewModel.PreviewClearCacheCommand);
            }

            if (e.Property == FrameworkElement.DataContextProperty &&
                (e.NewValue is ToolbarViewModel viewModel))
            {
                // Ctrl+Space previews; adding Shift clears the cache first. The previous model's
                // bindings were removed above.
                this.InputBindings.Add(new KeyBinding(viewModel.PreviewCommand, Key.Space, ModifierKeys.Control));
                this.InputBindings.Add(new KeyBinding(viewModel.PreviewClearCacheCommand, Key.Space, ModifierKeys.Control | ModifierKeys.Shift));

                InputBindingBehavior.SetPropagateToWindow(this, true);
            }

            // The base handler is still called for every property change, not only for
            // DataContext.
            base.OnPropertyChanged(e);
        }
    }
}
