/*
 * When the control loads with a ConditionsViewModel as DataContext, it asks that view model to
 * fetch its resources. Any failure is logged rather than escaping the async void handler.
 */
using ContentManager.UI.ViewModels.Conditions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Devices
{
    public partial class LabelsControl : UserControl
    {
        public LabelsControl()
        {
            InitializeComponent();
        }

        // Event Handlers ////////////////////////////////////////////////////////

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ConditionsViewModel viewModel = DataContext as ConditionsViewModel;
            if (viewModel != null)
            {
                try
                {
                    // Loaded can fire again when the control re-enters the visual tree, so this
                    // fetch may run more than once.
                    await viewModel.FetchResources();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Unexpected error retrieving variables.", ex);
                }
            }
        }
    }
}
