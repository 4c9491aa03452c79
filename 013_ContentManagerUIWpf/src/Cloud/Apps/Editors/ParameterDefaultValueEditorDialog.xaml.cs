/*
 * Dialog for editing a parameter's default value, with its title and size taken from the view
 * model. It always builds a JSON editor bound to the raw default value. When the parameter
 * supports one, it also builds a custom editor from ParameterEditorControlFactory and shows that
 * editor first. Toggle buttons swap the placeholder between the two editors, and SwitchButtons
 * shows one toggle while hiding the other.
 */
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.Apps;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class ParameterDefaultValueEditorDialog
    {
        private readonly System.Windows.Controls.UserControl _customEditor;
        private readonly JsonEditorControl _jsonEditor;
        /// <summary>
        /// Either JsonButton or TextButton, chosen by HasJsonDefaultValue; it is the toggle shown
        /// while the custom editor is active.
        /// </summary>
        private readonly UIElement _effectiveButton;

        public ParameterDefaultValueEditorDialog()
        {
            InitializeComponent();
        }

        public ParameterDefaultValueEditorDialog(IParameterEditorViewModel viewModel) : this()
        {
            DataContext = viewModel ?? throw new System.ArgumentNullException(nameof(viewModel));
            Title = $"{viewModel.ViewModel.FullTitle} Default Value";
            Width = viewModel.DefaultValueWidth;
            Height = viewModel.DefaultValueHeight;
            _jsonEditor = new JsonEditorControl { DataContext = viewModel.ViewModel.DefaultValue };

            if (viewModel.HasCustomDefaultValue)
            {
                _customEditor = ParameterEditorControlFactory.CreateDefaultValueEditorControl(viewModel);
                _effectiveButton = viewModel.HasJsonDefaultValue ? JsonButton : TextButton;
                SwitchButtons(true);
            }

            PlaceHolder.Content = _customEditor ?? _jsonEditor;
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // If the custom editor is showing, the click switches to JSON and reveals
            // EditorButton; otherwise it restores the custom editor and its toggle.
            bool showJson = PlaceHolder.Content == _customEditor;

            PlaceHolder.Content = showJson ? _jsonEditor : _customEditor;
            
            SwitchButtons(!showJson);
        }

        private void SwitchButtons(bool showJson)
        {
            _effectiveButton.Visibility = showJson ? Visibility.Visible : Visibility.Collapsed;
            EditorButton.Visibility = !showJson ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
