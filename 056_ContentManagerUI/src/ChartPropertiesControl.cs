using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Charts;
using ContentManager.UI.ViewModels.LiveData;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI
{
    /// <summary>A chart's layout (type, category and value fields, titles, legend), edited in the chart layout dialog.</summary>
    public class ChartPropertiesControl : LayoutPropertiesControl<ChartLayout>
    {
        public override string Caption => "Chart";

        protected override ChartLayout GetLayout(object content) => ((ChartContent)content).Layout;

        protected override void SetLayout(object content, ChartLayout layout) => ((ChartContent)content).Layout = layout;

        protected override (LayoutDialogViewModelBase<ChartLayout>, Func<MainForm, List<FontFamilyExtended>, System.Windows.Window>) NewLayoutDialog(ViewModels.LiveData.LayoutSettings settings)
        {
            var viewModel = new LayoutDialogViewModel(settings);
            return (viewModel, (owner, fonts) => new Wpf.Charts.LayoutDialog(viewModel, owner));
        }
    }
}
