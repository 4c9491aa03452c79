/*
 * Base for every app parameter editor: it holds the parameter's metadata, translations, stored
 * value info and control settings, and derives the label, help text, fallback display and initial
 * visibility from them. Edit mode marks whether the parameter carries its own value: it starts on
 * only when a current value exists, EditCommand turns it on, and each subclass's ClearValue turns
 * it off. Fallback values pass through a markup evaluator bound to a live data container built
 * from the player context. Subclasses supply StringResultValue and raise ParameterValueChanged
 * when their value changes.
 */
using System;
using ContentManager.DataModel;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public abstract class AppParameterViewModel : MvvmViewModelBase
{
    /// <summary>
    /// Public so other code can match PropertyChanged names against IsVisible.
    /// </summary>
    public const string IsVisiblePropertyName = nameof(IsVisible);

    private const string NormalFontStyle = "Normal";
    private const string ItalicFontStyle = "Italic";
    private const string NormalFontWeight = "Normal";
    private const string BoldFontWeight = "Bold";

    private readonly SignAppMetaParameter _metaParameter;
    private readonly Translations _translations;
    private readonly AppConfigValueInfo _valueInfo;
    private readonly ParameterControlInfo _controlInfo;            
    private readonly Evaluator _markupEvaluator = new Evaluator();

    private bool _isInEditMode;
    private bool _isVisible;
    private string _fallbackText;
    private string _fallbackTextFontStyle;
    private IRelayCommand _editCommand;
    private IRelayCommand _clearValueCommand;
    private readonly LiveDataContainer _container;

    protected AppParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo)
    {
        _metaParameter = metaParameter;
        _translations = translations;
        _valueInfo = valueInfo;
        _controlInfo = controlInfo;
        // A parameter tied to an activation parameter starts hidden; any other parameter starts
        // visible.
        _isVisible = string.IsNullOrWhiteSpace(controlInfo.ActivationParameterName);
        _container = new LiveDataContainer(context);

        // Edit mode means the parameter has its own stored value. With a null value info or a null
        // current value, the parameter shows the fallback instead.
        IsInEditMode = valueInfo != null && valueInfo.CurrentValue != null;
        SetFallbackTextAndStyle(valueInfo);
    }

    protected string MarkupValue(string text)
    {
        return _markupEvaluator.Value(text, _container);
    }

    public string ActivationParameterName => ControlInfo.ActivationParameterName;

    public string ActivationParameterStringValue => ControlInfo.ActivationParameterValue;

    /// <summary>
    /// Both the activation name and the activation value must be non-blank; a name alone only
    /// affects initial visibility.
    /// </summary>
    public bool IsDependentParameter => !string.IsNullOrWhiteSpace(ActivationParameterName) && !string.IsNullOrWhiteSpace(ActivationParameterStringValue);
        
    public string VisibilityExpression => ControlInfo.VisibilityExpression;

    public string Name => _metaParameter.Name;

    /// <summary>
    /// A blank translation falls back to the raw name, and a colon is always appended, so "Speed"
    /// gives "Speed:".
    /// </summary>
    public string DisplayName => (_translations.GetValue(_metaParameter.Name, _metaParameter.Name, _translations.DefaultCulture)
        .AsNullIfWhiteSpace() ?? _metaParameter.Name) + ":";

    public string DisplayNameFontWeight => _metaParameter.IsRequired ? BoldFontWeight : NormalFontWeight;
        
    /// <summary>
    /// Returns empty, not null, when there is no description, and IsHelpTextVisible then stays
    /// false.
    /// </summary>
    public string HelpText => _metaParameter.Description != null ? _translations.GetValue(_metaParameter.Description, _translations.DefaultCulture) : string.Empty;

    public abstract string StringResultValue { get; }

    public string FallbackText => _fallbackText;

    public string FallbackTextFontStyle => _fallbackTextFontStyle;

    public bool IsInEditMode
    {
        get => _isInEditMode;
        set
        {
            if (value != _isInEditMode)
            {
                _isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
                // IsNotInEditMode and IsHelpTextVisible are computed from this flag, so their
                // notifications are raised together with it.
                OnPropertyChanged(nameof(IsNotInEditMode));
                OnPropertyChanged(nameof(IsHelpTextVisible));
                OnIsInEditModeChanged(value);
            }
        }
    }

    public bool IsNotInEditMode
    {
        get => !IsInEditMode;
        set => IsInEditMode = !value;
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value, IsVisiblePropertyName); 
    }

    public bool IsHelpTextVisible => !IsInEditMode && !string.IsNullOrWhiteSpace(HelpText);

    /// <summary>
    /// When StringResultValue is null, for example outside edit mode, this returns the raw fallback
    /// value, not the markup-evaluated text shown to the user.
    /// </summary>
    public string StringResultValueWithFallback => StringResultValue ?? FallbackValue;

    public event EventHandler ParameterValueChanged;

    protected void OnParameterValueChanged()
    {
        ParameterValueChanged?.Invoke(this, EventArgs.Empty);
    }

    protected ParameterControlInfo ControlInfo => _controlInfo;

    protected string FallbackValue => _valueInfo.FallbackValue; 

    protected virtual void OnIsInEditModeChanged(bool newValue)
    {}

    protected Translations ParameterTranslations => _translations;

    protected virtual string GetFallbackDisplayText(string fallbackValue)
    {
        return fallbackValue;
    }

    private void SetFallbackTextAndStyle(AppConfigValueInfo valueInfo)
    {
        // Markup is evaluated before display. A null fallback shows an italic "Click to enter a
        // value"; a fallback of "5" from source "library" shows "5 [library]" in normal style.
        var fallBackValue = valueInfo != null && valueInfo.FallbackValue != null ? MarkupValue(valueInfo.FallbackValue) : null;
        var fallbackSource = valueInfo != null ? valueInfo.FallbackSource : null;
        string fallbackText;
        if (fallBackValue == null)
        {
            fallbackText = "Click to enter a value";
            _fallbackTextFontStyle = ItalicFontStyle;
        }
        else
        {
            // With no translations, or with a translation that is blank, the text becomes
            // "(blank)"; otherwise subclasses may reformat the value through
            // GetFallbackDisplayText.
            if (string.IsNullOrWhiteSpace(_translations == null ? string.Empty : _translations.GetValue(fallBackValue, fallBackValue, _translations.DefaultCulture)))
            {
                fallbackText = "(blank)";
            }
            else
            {
                fallbackText = GetFallbackDisplayText(fallBackValue);
            }

            if (!string.IsNullOrEmpty(fallbackSource))
            {
                fallbackText = fallbackText + " [" + fallbackSource + "]";
            }
            _fallbackTextFontStyle = NormalFontStyle;
        }
        _fallbackText = fallbackText;
    }

    private void Edit()
    {
        IsInEditMode = true;
    }

    protected abstract void ClearValue();

    public IRelayCommand EditCommand
    {
        get
        {
            if (_editCommand == null)
            {
                // The command is created on first access and reused, so bindings see the same
                // instance every time.
                _editCommand = new RelayCommand(Edit);
            }
            return _editCommand;
        }
    }

    public IRelayCommand ClearValueCommand
    {
        get
        {
            if (_clearValueCommand == null)
            {
                _clearValueCommand = new RelayCommand(ClearValue);
            }
            return _clearValueCommand;
        }
    }
}
