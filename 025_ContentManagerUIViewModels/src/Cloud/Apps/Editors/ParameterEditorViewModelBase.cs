/*
 * Base class for parameter editors that keeps the editor's own properties in two-way sync with a
 * temporary copy's Definition and DefaultValue. Any property change on the editor rewrites the
 * definition through SetDefinitionFromState. A change to Definition.Value or DefaultValue.Value
 * reloads the editor's state, but only when HasCustomDefinition or HasCustomDefaultValue is true.
 * The three _isSetting flags stop each write from echoing back through the opposite handler.
 * Subclasses override only the four unwrapped virtual methods.
 */
using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public abstract class ParameterEditorViewModelBase : MvvmViewModelBase, IParameterEditorViewModel
{
    private bool _isSettingDefaultValue;
    private bool _isSettingDefinition;
    private bool _isSettingState;

    protected ParameterEditorViewModelBase(ParameterViewModel viewModel)
    {
        // Edits go to the copy from CreateTemporaryCopy, never to the view model passed in. A null
        // argument, or a null copy, throws ArgumentNullException.
        ParameterViewModel? tempViewModel = viewModel?.CreateTemporaryCopy();
        if (tempViewModel is null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        ViewModel = tempViewModel;

        // The handlers are attached before the first load. During that load, _isSettingState makes
        // any property changes skip the definition rewrite.
        PropertyChanged += This_PropertyChanged;
        ViewModel.Definition.PropertyChanged += Definition_PropertyChanged;
        ViewModel.DefaultValue.PropertyChanged += DefaultValue_PropertyChanged;

        // State is read from the definition first and then from the default value, so
        // default-value parsing can rely on state the definition set up, such as table columns.
        SetStateFromDefinitionWrapped();
        SetStateFromDefaultValueWrapped();
    }

    public ParameterViewModel ViewModel { get; }

    /// <inheritdoc />
    public virtual bool HasCustomDefinition => false;

    /// <inheritdoc />
    public virtual string? DefinitionMessage => null;

    protected virtual bool CanHaveCustomDefaultValue => false;

    /// <summary>
    /// The default value is editable only for subclasses that allow it and only while the
    /// definition is valid.
    /// </summary>
    public bool HasCustomDefaultValue => CanHaveCustomDefaultValue && ViewModel.Definition.IsValid;

    public virtual bool HasJsonDefaultValue => false;

    public virtual double DefaultValueWidth => 300;

    public virtual double DefaultValueHeight => 200;

    private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // This fires for every property name, including properties that are not part of the
        // definition, so each of them rewrites the definition.
        SetDefinitionFromStateWrapped();
    }

    private void Definition_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (HasCustomDefinition && "Value".Equals(e.PropertyName))
        {
            SetStateFromDefinitionWrapped();
        }
    }

    private void DefaultValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (HasCustomDefaultValue && "Value".Equals(e.PropertyName))
        {
            SetStateFromDefaultValueWrapped();
        }
    }

    protected void SetDefinitionFromStateWrapped()
    {
        // There are two reasons to skip. While state is being loaded, writing the definition would
        // echo the value straight back. While the definition is being written, the resulting
        // Definition_PropertyChanged must not reload state, and this flag is what stops it.
        if (_isSettingState || _isSettingDefinition)
        {
            return;
        }

        _isSettingDefinition = true;
        try
        {
            SetDefinitionFromState();
        }
        finally
        {
            _isSettingDefinition = false;
        }
    }

    /// <summary>
    ///     Override this method to provide custom behaviour.
    /// </summary>
    protected virtual void SetDefinitionFromState()
    {
    }

    protected void SetDefaultValueFromStateWrapped()
    {
        // The same guard is used for the default value. Writing DefaultValue.Value raises
        // DefaultValue_PropertyChanged, which returns because _isSettingDefaultValue is set.
        if (_isSettingState || _isSettingDefaultValue)
        {
            return;
        }

        _isSettingDefaultValue = true;
        try
        {
            SetDefaultValueFromState();
        }
        finally
        {
            _isSettingDefaultValue = false;
        }
    }

    /// <summary>
    ///     Override this method to provide custom behaviour.
    /// </summary>
    protected virtual void SetDefaultValueFromState()
    {
    }

    protected void SetStateFromDefinitionWrapped()
    {
        // The definition is not re-read while state is loading or while this editor is itself
        // writing the definition.
        if (_isSettingState || _isSettingDefinition)
        {
            return;
        }

        _isSettingState = true;
        try
        {
            // Make sure the definition is valid.
            ViewModel.AppParameter?.ValidateDefinition(ViewModel.Definition);

            // ValidateDefinition runs first. If it or the load throws, the finally block still
            // clears _isSettingState, so later edits are not blocked for good.
            SetStateFromDefinition();
        }
        finally
        {
            _isSettingState = false;
        }
    }

    /// <summary>
    ///     Override this method to provide custom behaviour.
    /// </summary>
    protected virtual void SetStateFromDefinition()
    {
    }

    private void SetStateFromDefaultValueWrapped()
    {
        if (_isSettingState || _isSettingDefaultValue)
        {
            return;
        }

        // This shares _isSettingState with the definition load. While defaults are loading, both
        // definition writes and default-value writes are therefore skipped.
        _isSettingState = true;
        try
        {
            // Make sure the default value is valid.
            ViewModel.AppParameter?.ValidateValue(ViewModel.DefaultValue);

            SetStateFromDefaultValue();
        }
        finally
        {
            _isSettingState = false;
        }
    }

    /// <summary>
    ///     Override this method to provide custom behaviour.
    /// </summary>
    protected virtual void SetStateFromDefaultValue()
    {
    }
}
