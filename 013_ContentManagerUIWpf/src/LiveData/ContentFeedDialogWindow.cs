/*
 * Binds the layout dialog base to the content feed view model. Both constructors are protected, so
 * it is only created through a derived class.
 */
using ContentManager.UI.ViewModels.LiveData.Layouts;

namespace ContentManager.UI.Wpf.LiveData;

public class ContentFeedDialogWindow : LayoutDialogBase<ContentFeedDialogViewModel>
{
    protected ContentFeedDialogWindow()
        : base()
    { }
    
    protected ContentFeedDialogWindow(ContentFeedDialogViewModel viewModel)
        : base(viewModel) 
    { }
}
