using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;

namespace ContentManager.UI
{
    /// <summary>
    /// A content feed's feed rules (sort, filter, distinct fields, cursor), edited in the content feed dialog; a feed
    /// has no band layout of its own.
    /// </summary>
    public class ContentFeedLayoutPropertiesControl : LayoutPropertiesControl
    {
        FreeFormEventListLayout _layout;

        public override string Caption => "Feed rules";

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _layout = (((ContentFeedContent)value).Layout as FreeFormEventListLayout)?.Clone() as FreeFormEventListLayout;
            LayoutUpdated = false;
            ShowLayout(_layout);
        }

        public override void Write(object value)
        {
            base.Write(value);
            var feed = (ContentFeedContent)value;
            if (LayoutUpdated || feed.Layout == null)
                feed.Layout = _layout ?? new FreeFormEventListLayout();
        }

        protected override async Task<bool> EditLayoutAsync(bool wormhole)
        {
            var settings = NewLayoutSettings();
            var viewModel = new ContentFeedDialogViewModel(settings);
            if (_layout != null)
                viewModel.Layout = _layout;

            bool ok = await ShowLayoutDialogAsync(viewModel, settings, (owner, fonts) => new ContentFeedDialog(viewModel), wormhole);
            if (ok && viewModel.IsDirty)
            {
                _layout = viewModel.Layout;
                LayoutUpdated = true;
                ShowLayout(_layout);
                return true;
            }
            return false;
        }
    }
}
