/*
 * Non-generic base that fixes LayoutDialogBase to ResourceSetFilterDialogViewModel so the XAML
 * dialog can derive from it; both constructors are protected.
 */
using ContentManager.UI.ViewModels.LiveData.Layouts;

namespace ContentManager.UI.Wpf.LiveData
{
    public class ResourceSetFilterDialogWindow : LayoutDialogBase<ResourceSetFilterDialogViewModel>
    {
        protected ResourceSetFilterDialogWindow()
        {
            // required by designer
        }

        protected ResourceSetFilterDialogWindow(ResourceSetFilterDialogViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
