/*
 * Edits the bounds, step and display format of a number parameter. It rebuilds the definition JSON
 * from all four fields on any change, and reads them back when the definition changes.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using NumberParameter = ContentManager.UI.ViewModels.Cloud.Apps.Parameters.NumberParameter;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class NumberParameterEditorViewModel : ParameterEditorViewModelBase
{
    private decimal? _maxValue;
    private decimal? _minValue;
    private decimal? _multipleOf;
    private NumberControlFormat _numberFormat;

    public NumberParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
    }

    public override bool HasCustomDefinition => true;

    public decimal? MaxValue
    {
        get => _maxValue;
        set => SetProperty(ref _maxValue, value);
    }

    public decimal? MinValue
    {
        get => _minValue;
        set => SetProperty(ref _minValue, value);
    }

    public decimal? MultipleOf
    {
        get => _multipleOf;
        set => SetProperty(ref _multipleOf, value);
    }

    public NumberControlFormat NumberFormat
    {
        get => _numberFormat;
        set => SetProperty(ref _numberFormat, value);
    }

    protected override void SetDefinitionFromState()
    {
        // All four values are always written together. A null bound or step is passed on as null,
        // so clearing a field removes it from the rebuilt definition.
        ViewModel.Definition.Value = NumberParameter.CreateJson(MaxValue, MinValue, MultipleOf, NumberFormat);
    }

    protected override void SetStateFromDefinition()
    {
        // When the parameter is not a NumberParameter, the previous field values are kept.
        if (ViewModel.AppParameter is not NumberParameter parameter)
        {
            return;
        }

        MaxValue = parameter.MaxValue;
        MinValue = parameter.MinValue;
        MultipleOf = parameter.MultipleOf;
        NumberFormat = parameter.NumberFormat;
    }
}
