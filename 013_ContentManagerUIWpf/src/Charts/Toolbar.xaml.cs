/*
 * Keeps the toolbar's keyboard shortcuts in step with its ToolbarViewModel. When DataContext
 * changes, bindings to the old view model's two preview commands are removed. Ctrl+Space (preview)
 * and Ctrl+Shift+Space (clear cache and preview) are then added for the new view model and marked
 * to propagate to the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentManager.UI.ViewModels.Charts;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.Charts
{
    public partial class Toolbar
    {
        public Toolbar()
        {
            this.InitializeComponent();
        }
        
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == FrameworkElement.DataContextProperty
                && e.OldValue is ToolbarViewModel oldViewModel)
            {
                // Matching is by command instance, so any binding that points at either of the old
                // view model's preview commands is removed.
                InputBindingBehavior.RemoveBindings(this, binding =>
                    binding.Command == oldViewModel.PreviewCommand || binding.Command == oldViewModel.PreviewClearCacheCommand);
            }

            // Removal runs before adding, so switching view models never leaves both sets of
            // shortcuts active.
            if (e.Property == FrameworkElement.DataContextProperty
                && e.NewValue is ToolbarViewModel toolbarViewModel)
            {
                // https://learn.microsoft.com/en-us/dotnet/desktop/wpf/app-development/input-bindings-overview
                this.InputBindings.Add(new KeyBinding(command: toolbarViewModel.PreviewCommand,
                    gesture: new KeyGesture(key: Key.Space, modifiers: ModifierKeys.Control)));
                this.InputBindings.Add(new KeyBinding(command: toolbarViewModel.PreviewClearCacheCommand,
                    gesture: new KeyGesture(key: Key.Space, modifiers: ModifierKeys.Control | ModifierKeys.Shift)));

                // Need to share bindings with the preview
                InputBindingBehavior.SetPropagateToWindow(this, true);
            }

            // The base handler runs last, after the bindings have been swapped.
            base.OnPropertyChanged(e);
        }
    }
}
