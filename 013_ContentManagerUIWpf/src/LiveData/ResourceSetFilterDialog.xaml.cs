/*
 * Code-behind for the resource set filter dialog: sizes it to the docking panel width and persists
 * whether its Filter and Distinct expanders are open in LayoutUserSettings, on top of what the
 * base dialog reads and writes.
 */
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using System.Windows;

namespace ContentManager.UI.Wpf.LiveData
{
    public partial class ResourceSetFilterDialog : ResourceSetFilterDialogWindow
    {
        public ResourceSetFilterDialog()
        {
            InitializeComponent();
        }

        public ResourceSetFilterDialog(ResourceSetFilterDialogViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();

            // MinWidth is assigned first and Width takes the same value, so the dialog opens at
            // PanelWidth and cannot shrink below it.
            this.Width = this.MinWidth = LayoutDialogDockingHandler.PanelWidth;
        }

        protected override string MessageTitle => "Resource Set";

        protected override void ReadSettings(LayoutUserSettings settings)
        {
            base.ReadSettings(settings);

            // A missing key leaves that expander as the XAML set it; keys must match those written
            // in WriteSettings.
            if (settings?.Expanders is null) return;

            if (settings.Expanders.TryGetValue("Filter", out bool isFilterExpanded))
            {
                this.Filter.IsExpanded = isFilterExpanded;
            }

            if (settings.Expanders.TryGetValue("Distinct", out bool isDistinctExpanded))
            {
                this.Distinct.IsExpanded = isDistinctExpanded;
            }
        }

        protected override void WriteSettings(LayoutUserSettings settings)
        {
            base.WriteSettings(settings);

            settings.Expanders = new SwitchSettings(settings.Expanders)
            {
                ["Filter"] = this.Filter.IsExpanded,
                ["Distinct"] = this.Distinct.IsExpanded,
            };
        }
    }
}
