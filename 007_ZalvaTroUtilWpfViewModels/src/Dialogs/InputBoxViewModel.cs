/*
 * Backs an input dialog with bindable title, prompt, input text, orientation, error text and error
 * color, plus a submit command. Every write to InputText first raises ValidateInputText, and
 * handlers may replace the value before it is stored. CanSubmit gates submission twice: it is the
 * command's can-execute predicate, and Submit checks it again. A successful submit sends a
 * SubmitMessage through Messenger.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.Util;

namespace ZalvaTro.UtilWpf.ViewModels.Dialogs;

public class InputBoxViewModel : MvvmViewModelBase
{
    /// <summary>
    /// Empty marker type: receiving it is the whole signal that the dialog was submitted.
    /// </summary>
    public class SubmitMessage
    {
    }

    private string _title;
    private string _prompt;

    /// <summary>
    /// Passed to OnPropertyChanged by SetInputText, which bypasses SetProperty, so it must stay
    /// equal to the InputText property name.
    /// </summary>
    public const string InputTextPropertyName = "InputText";
    private string _inputText;
    private Orientation _orientation = Orientation.Vertical;
    private Brush _errorColor = Brushes.Red;

    #region Events

    public event EventHandler<FieldEventArgs<string>>? ValidateInputText;

    #endregion

    #region Construction

    public InputBoxViewModel()
    {
        _submitCommand = new RelayCommand(Submit, GetCanSubmit);
    }

    #endregion

    #region Properties

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string Prompt
    {
        get => _prompt;
        set => SetProperty(ref _prompt, value);
    }

    public string InputText
    {
        get => _inputText;
        set => SetInputText(value, false);
    }

    public Orientation Orientation
    {
        get => _orientation;
        set => SetProperty(ref _orientation, value);
    }

    public Brush ErrorColor
    {
        get => _errorColor;
        set => SetProperty(ref _errorColor, value);
    }

    private string? _errorMessage;
    public string? ErrorMessage
    {
        get => _errorMessage;
        set
        {
            // Empty or whitespace-only text is stored as null, e.g. "  " becomes null, so bindings
            // see either null or visible text.
            if (string.IsNullOrWhiteSpace(value))
                value = null;

            SetProperty(ref _errorMessage, value);
        }
    }

    private readonly IRelayCommand _submitCommand;
    public IRelayCommand SubmitCommand { get => _submitCommand; }

    private bool _canSubmit = true;
    public bool CanSubmit
    {
        get => _canSubmit;
        // Also tells SubmitCommand that its can-execute result may have changed, so bound buttons
        // re-query GetCanSubmit.
        set => SetPropertyAndNotifyCanExecuteChanged(ref _canSubmit, value, SubmitCommand);
    }

    #endregion

    #region Methods

    protected virtual void OnValidateInputText(FieldEventArgs<string> e) => ValidateInputText?.Invoke(this, e);

    /// <summary>
    /// Re-run InputText validation.
    /// </summary>
    public void RevalidateInputText() => SetInputText(InputText, true);

    private void SetInputText(string value, bool force)
    {
        // The value read back from the args after the event is what gets stored, so a handler can
        // rewrite the input.
        FieldEventArgs<string> fieldEventArgs = new(value);

        OnValidateInputText(fieldEventArgs);
        value = fieldEventArgs.Value;

        // force makes RevalidateInputText raise PropertyChanged even when validation left the text
        // unchanged.
        if (force || _inputText != value)
        {
            _inputText = value;
            OnPropertyChanged(InputTextPropertyName);
        }
    }

    public bool GetCanSubmit()
    {
        return CanSubmit;
    }

    public void Submit()
    {
        // Submit is public and can be called without going through the command, so the flag is
        // checked here too.
        if (CanSubmit)
        {
            Messenger.Send(new SubmitMessage());
        }
    }

    #endregion
}
