/*
 * Picks a WPF editor control for a parameter editor view model by matching its runtime type, with
 * one method for definition editors and one for default-value editors. Each call builds a new
 * control, and any unmatched type, null included, yields null, so callers must cope with a
 * parameter that has no editor of that kind.
 */
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public static class ParameterEditorControlFactory
{
    /// <summary>
    /// Boolean, color, date, radio button and font view models have no arm here, so they get no
    /// definition editor.
    /// </summary>
    public static UserControl CreateDefinitionEditorControl(IParameterEditorViewModel viewModel) 
        => viewModel switch
        {
            DropdownParameterEditorViewModel => new DropdownDefinitionEditorControl(),
            MediaParameterEditorViewModel => new MediaDefinitionEditorControl(),
            NumberParameterEditorViewModel => new NumberDefinitionEditorControl(),
            StringParameterEditorViewModel => new StringDefinitionEditorControl(),
            TableParameterEditorViewModel => new TableDefinitionEditorControl(),
            ThumbnailParameterEditorViewModel => new ThumbnailDefinitionEditorControl(),
            _ => null
        };

    /// <summary>
    /// Thumbnail reuses the dropdown default-value control, and only the table control receives the
    /// view model, which it needs to build its columns; media, number and string get null.
    /// </summary>
    public static UserControl CreateDefaultValueEditorControl(IParameterEditorViewModel viewModel) 
        => viewModel switch
        {
            BooleanParameterEditorViewModel => new BooleanDefaultValueEditorControl(),
            ColorParameterEditorViewModel => new ColorDefaultValueEditorControl(),
            DateParameterEditorViewModel => new DateDefaultValueEditorControl(),
            RadioButtonParameterEditorViewModel => new RadioButtonDefaultValueEditorControl(),
            DropdownParameterEditorViewModel => new DropdownDefaultValueEditorControl(),
            FontParameterEditorViewModel => new FontDefaultValueEditorControl(),
            TableParameterEditorViewModel ptvm => new TableDefaultValueEditorControl(ptvm),
            ThumbnailParameterEditorViewModel => new DropdownDefaultValueEditorControl(),
            _ => null
        };
}
