/*
 * Dialog for editing a parameter's definition, titled from the view model. It always builds a JSON
 * editor bound to the raw definition. When the parameter has a custom definition editor, that
 * editor is shown first, and JsonButton and EditorButton swap the placeholder between the two
 * editors. Without a custom editor, both toggles are hidden and only the JSON editor appears.
 */
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.Apps;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class ParameterDefinitionEditorDialog
    {
        private readonly System.Windows.Controls.UserControl _customEditor;
        private readonly JsonEditorControl _jsonEditor;

        public ParameterDefinitionEditorDialog()
        {
            InitializeComponent();
        }

        public ParameterDefinitionEditorDialog(IParameterEditorViewModel viewModel) : this()
        {
            DataContext = viewModel ?? throw new System.ArgumentNullException(nameof(viewModel));
            Title = $"{viewModel.ViewModel.FullTitle} Definition";
            _jsonEditor = new JsonEditorControl { DataContext = viewModel.ViewModel.Definition };

            if (viewModel.HasCustomDefinition)
            {
                _customEditor = ParameterEditorControlFactory.CreateDefinitionEditorControl(viewModel);
                SwitchButtons(true);
            }
            else
            {
                JsonButton.Visibility = EditorButton.Visibility = Visibility.Collapsed;
            }

            PlaceHolder.Content = _customEditor ?? _jsonEditor;
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // True while the custom editor is displayed, so the click swaps to the JSON editor and
            // shows EditorButton to switch back.
            bool showJson = PlaceHolder.Content == _customEditor;

            PlaceHolder.Content = showJson ? _jsonEditor : _customEditor;

            SwitchButtons(!showJson);
        }

        private void SwitchButtons(bool showJson)
        {
            JsonButton.Visibility = showJson ? Visibility.Visible : Visibility.Collapsed;
            EditorButton.Visibility = !showJson ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
