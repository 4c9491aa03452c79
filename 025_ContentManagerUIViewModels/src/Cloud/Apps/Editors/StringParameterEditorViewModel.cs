/*
 * Edits the options of a text parameter: multi-line mode, maximum length, placeholder and
 * validation pattern. Any change to these rebuilds the whole definition JSON, and a change to the
 * definition refills all four properties, as coordinated by the base class.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using StringParameter = ContentManager.UI.ViewModels.Cloud.Apps.Parameters.StringParameter;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class StringParameterEditorViewModel : ParameterEditorViewModelBase
{
    private bool _isMultiLine;
    private int? _maxLength;
    private string? _placeholder;
    private string? _regularExpression;

    public StringParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
    }

    public override bool HasCustomDefinition => true;

    public bool IsMultiLine
    {
        get => _isMultiLine;
        set => SetProperty(ref _isMultiLine, value);
    }

    public int? MaxLength
    {
        get => _maxLength;
        set => SetProperty(ref _maxLength, value);
    }

    public string? Placeholder
    {
        get => _placeholder;
        set => SetProperty(ref _placeholder, value);
    }

    public string? RegularExpression
    {
        get => _regularExpression;
        set => SetProperty(ref _regularExpression, value);
    }

    protected override void SetDefinitionFromState()
    {
        // All four settings are always serialized together. A null MaxLength, Placeholder or
        // RegularExpression is passed through as null.
        ViewModel.Definition.Value = StringParameter.CreateJson(IsMultiLine, MaxLength, Placeholder, RegularExpression);
    }

    protected override void SetStateFromDefinition()
    {
        // When the parameter is not a StringParameter, the previous values are kept.
        if (ViewModel.AppParameter is not StringParameter parameter)
        {
            return;
        }

        IsMultiLine = parameter.IsMultiLine;
        // A stored length of 0 is shown as null. For example, 0 becomes null and 50 stays 50, so a
        // later save passes null rather than 0.
        MaxLength = parameter.MaxLength != 0 ? parameter.MaxLength : null;
        Placeholder = parameter.Placeholder;
        RegularExpression = parameter.RegularExpression;
    }
}
