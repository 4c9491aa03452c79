using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;
using ContentManager.UI.Wpf.LiveData.Descriptors;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI
{
    /// <summary>
    /// An event list's layout (bands, fields and feed rules) and its paging style, edited in the live-data layout
    /// dialog.
    /// </summary>
    public class EventListLayoutPropertiesControl : LayoutPropertiesControl<FreeFormEventListLayout>
    {
        EventListContent.PagingType _pagingStyle;
        bool _pagingUpdated;

        protected override FreeFormEventListLayout GetLayout(object content) => ((EventListContent)content).Layout as FreeFormEventListLayout;

        protected override void SetLayout(object content, FreeFormEventListLayout layout) => ((EventListContent)content).Layout = layout;

        protected override bool HasLayout(object content) => ((EventListContent)content).Layout != null;

        protected virtual LiveDataLayoutDialogViewModel NewViewModel(LayoutSettings settings) => new LiveDataLayoutDialogViewModel(settings);

        protected virtual LayoutDescriptor NewDescriptor(LayoutSettings settings) => new LiveDataLayoutDescriptor(settings);

        protected override (LayoutDialogViewModelBase<FreeFormEventListLayout>, Func<MainForm, List<FontFamilyExtended>, System.Windows.Window>) NewLayoutDialog(LayoutSettings settings)
        {
            var viewModel = NewViewModel(settings);
            viewModel.PagingBehavior = _pagingStyle;
            var descriptor = NewDescriptor(settings);
            return (viewModel, (owner, fonts) => new LayoutDialog(viewModel, descriptor, owner, fonts));
        }

        protected override void OnLayoutEdited(LayoutDialogViewModelBase<FreeFormEventListLayout> viewModel)
        {
            _pagingStyle = ((LiveDataLayoutDialogViewModel)viewModel).PagingBehavior;
            _pagingUpdated = true;
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _pagingStyle = ((EventListContent)value).PagingStyle;
            _pagingUpdated = false;
        }

        public override void Write(object value)
        {
            base.Write(value);
            if (_pagingUpdated)
                ((EventListContent)value).PagingStyle = _pagingStyle;
        }
    }
}
