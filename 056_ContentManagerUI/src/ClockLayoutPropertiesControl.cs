using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;
using ContentManager.UI.Wpf.LiveData.Descriptors;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI
{
    /// <summary>A clock's layout, edited in the live-data layout dialog with the clock's view model and descriptor.</summary>
    public class ClockLayoutPropertiesControl : LayoutPropertiesControl<ClockLayout>
    {
        protected override ClockLayout GetLayout(object content) => ((ClockContent)content).Layout;

        protected override void SetLayout(object content, ClockLayout layout) => ((ClockContent)content).Layout = layout;

        protected override (LayoutDialogViewModelBase<ClockLayout>, Func<MainForm, List<FontFamilyExtended>, System.Windows.Window>) NewLayoutDialog(LayoutSettings settings)
        {
            var viewModel = new ClockLayoutDialogViewModel(settings);
            var descriptor = new ClockLayoutDescriptor(settings);
            return (viewModel, (owner, fonts) => new LayoutDialog(viewModel, descriptor, owner, fonts));
        }
    }
}
