/*
 * When the control loads with a ConditionsViewModel as its data context, it asks that view model
 * to fetch its resources and logs any exception, so nothing escapes the async void handler.
 */
using ContentManager.UI.ViewModels.Conditions;
using static Logging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Conditions
{
    public partial class ConditionsControl
    {
        public ConditionsControl()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other data context, null included, skips the fetch without notice.
            if (DataContext is ConditionsViewModel conditionsViewModel)
            {
                try
                {
                    await conditionsViewModel.FetchResources();
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error retrieving variables.", ex);
                }
            }
        }
    }
}
