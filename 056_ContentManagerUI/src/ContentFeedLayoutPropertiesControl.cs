using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI
{
    /// <summary>
    /// A content feed's feed rules (sort, filter, distinct fields, cursor), edited in the content feed dialog; a feed
    /// has no band layout of its own.
    /// </summary>
    public class ContentFeedLayoutPropertiesControl : LayoutPropertiesControl<FreeFormEventListLayout>
    {
        public override string Caption => "Feed rules";

        protected override FreeFormEventListLayout GetLayout(object content) => ((ContentFeedContent)content).Layout as FreeFormEventListLayout;

        protected override void SetLayout(object content, FreeFormEventListLayout layout) => ((ContentFeedContent)content).Layout = layout;

        protected override bool HasLayout(object content) => ((ContentFeedContent)content).Layout != null;

        protected override (LayoutDialogViewModelBase<FreeFormEventListLayout>, Func<MainForm, List<FontFamilyExtended>, System.Windows.Window>) NewLayoutDialog(LayoutSettings settings)
        {
            var viewModel = new ContentFeedDialogViewModel(settings);
            return (viewModel, (owner, fonts) => new ContentFeedDialog(viewModel));
        }
    }
}
