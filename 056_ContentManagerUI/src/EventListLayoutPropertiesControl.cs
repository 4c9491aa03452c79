using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;
using ContentManager.UI.Wpf.LiveData.Descriptors;

namespace ContentManager.UI
{
    /// <summary>
    /// An event list's layout (bands, fields and feed rules) and its paging style, edited in the live-data layout
    /// dialog.
    /// </summary>
    public class EventListLayoutPropertiesControl : LayoutPropertiesControl
    {
        FreeFormEventListLayout _layout;
        EventListContent.PagingType _pagingStyle;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var list = (EventListContent)value;
            _layout = (list.Layout as FreeFormEventListLayout)?.Clone() as FreeFormEventListLayout;
            _pagingStyle = list.PagingStyle;
            LayoutUpdated = false;
            ShowLayout(_layout);
        }

        public override void Write(object value)
        {
            base.Write(value);
            var list = (EventListContent)value;
            // The content keeps its own layout object unless the editor changed it (or it has none).
            if (LayoutUpdated || list.Layout == null)
            {
                list.Layout = _layout ?? new FreeFormEventListLayout();
                list.PagingStyle = _pagingStyle;
            }
        }

        protected virtual LiveDataLayoutDialogViewModel NewViewModel(LayoutSettings settings) => new LiveDataLayoutDialogViewModel(settings);

        protected virtual LayoutDescriptor NewDescriptor(LayoutSettings settings) => new LiveDataLayoutDescriptor(settings);

        protected override async Task<bool> EditLayoutAsync(bool wormhole)
        {
            var settings = NewLayoutSettings();
            var viewModel = NewViewModel(settings);
            if (_layout != null)
                viewModel.Layout = _layout;
            viewModel.PagingBehavior = _pagingStyle;

            var descriptor = NewDescriptor(settings);
            bool ok = await ShowLayoutDialogAsync(viewModel, settings, (owner, fonts) => new LayoutDialog(viewModel, descriptor, owner, fonts), wormhole);
            if (ok && viewModel.IsDirty)
            {
                _layout = viewModel.Layout;
                _pagingStyle = viewModel.PagingBehavior;
                LayoutUpdated = true;
                ShowLayout(_layout);
                return true;
            }
            return false;
        }
    }
}
