using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Charts;

namespace ContentManager.UI
{
    /// <summary>
    /// A chart's layout (type, category and value fields, titles, legend), edited in the chart layout dialog.
    /// </summary>
    public class ChartPropertiesControl : LayoutPropertiesControl
    {
        ChartLayout _layout;

        public override string Caption => "Chart";

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _layout = ((ChartContent)value).Layout?.Clone() as ChartLayout;
            LayoutUpdated = false;
            ShowLayout(_layout);
        }

        public override void Write(object value)
        {
            base.Write(value);
            var chart = (ChartContent)value;
            if (LayoutUpdated || chart.Layout == null)
                chart.Layout = _layout ?? new ChartLayout();
        }

        protected override async Task<bool> EditLayoutAsync(bool wormhole)
        {
            var settings = NewLayoutSettings();
            var viewModel = new LayoutDialogViewModel(settings);
            if (_layout != null)
                viewModel.Layout = _layout;

            bool ok = await ShowLayoutDialogAsync(viewModel, settings, (owner, fonts) => new Wpf.Charts.LayoutDialog(viewModel, owner), wormhole);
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
