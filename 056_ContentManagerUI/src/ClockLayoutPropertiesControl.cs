using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;
using ContentManager.UI.Wpf.LiveData.Descriptors;

namespace ContentManager.UI
{
    /// <summary>
    /// A clock's layout, edited in the live-data layout dialog with the clock's view model and descriptor.
    /// </summary>
    public class ClockLayoutPropertiesControl : LayoutPropertiesControl
    {
        ClockLayout _layout;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _layout = ((ClockContent)value).Layout?.Clone() as ClockLayout;
            LayoutUpdated = false;
            ShowLayout(_layout);
        }

        public override void Write(object value)
        {
            base.Write(value);
            var clock = (ClockContent)value;
            if (LayoutUpdated || clock.Layout == null)
                clock.Layout = _layout ?? new ClockLayout();
        }

        protected override async Task<bool> EditLayoutAsync(bool wormhole)
        {
            var settings = NewLayoutSettings();
            var viewModel = new ClockLayoutDialogViewModel(settings);
            if (_layout != null)
                viewModel.Layout = _layout;

            var descriptor = new ClockLayoutDescriptor(settings);
            bool ok = await ShowLayoutDialogAsync(viewModel, settings, (owner, fonts) => new LayoutDialog(viewModel, descriptor, owner, fonts), wormhole);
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
