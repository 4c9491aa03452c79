/*
 * Exposes the commands a field editor's UI binds to, each acting on the single
 * FieldEditorViewModel given to the constructor. Most commands do no work here: they send a
 * message on the messenger channel named by the view model's Settings.MessengerId, and whatever
 * listens there performs the copy, paste, delete, reordering, alignment or dialog opening. The Set
 * commands open a named dialog through OpenDialog using the constants below. The Clear commands
 * instead change the view model directly, clearing an image URL or, inside an undo transaction,
 * the built-in.
 */
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.PropertyPanel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.LiveData.Fields;
public class FieldEditorCommands : MvvmViewModelBase
{
    /// <summary>
    /// These strings travel in OpenFieldDialogMessage as the dialog name, so a receiver matching on
    /// them sees any change to a value.
    /// </summary>
    public const string BackgroundImageDialogName = "BackgroundImage";
    public const string BuiltinDialogName = "Builtin";
    public const string DataTypeDialogName = "DataType";
    public const string HighlightCopyDialogName = "HighlightCopy";
    public const string HighlightFilterDialogName = "HighlightFilter";
    public const string HighlightImageDialogName = "HighlightImage";
    public const string InteractivityDialogName = "Interactivity";
    public const string PaginationDialogName = "Pagination";
    public const string PaginationImageDialogName = "PaginationImage";
    public const string RowInteractivityDialogName = "RowInteractivity";

    /// <summary>
    /// Target of every command and message; a null argument is rejected at construction.
    /// </summary>
    private readonly FieldEditorViewModel _viewModel;

    public FieldEditorCommands(FieldEditorViewModel viewModel)
    {
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        BringToFrontCommand = new RelayCommand(BringToFront);
        ClearBackgroundImageCommand = new RelayCommand(ClearBackgroundImage);
        ClearBuiltinCommand = new RelayCommand(ClearBuiltin);
        ClearHighlightImageCommand = new RelayCommand(ClearHighlightImage);
        CopyCommand = new RelayCommand(Copy);
        CopyFormatCommand = new RelayCommand(CopyFormat);
        DeleteCommand = new RelayCommand(Delete);
        PasteFormatCommand = new RelayCommand(PasteFormat);
        SendToBackCommand = new RelayCommand(SendToBack);
        SetBuiltinCommand = new RelayCommand(SetBuiltin);
        SetBackgroundImageCommand = new RelayCommand(SetBackgroundImage);
        SetDataTypeCommand = new RelayCommand(SetDataType);
        SetHighlightFilterCommand = new RelayCommand(SetHighlightFilter);
        SetHighlightImageCommand = new RelayCommand(SetHighlightImage);
        SetInteractivityCommand = new RelayCommand(SetInteractivity);
        SetPaginationCommand = new RelayCommand(SetPagination);
        SetPaginationImageCommand = new RelayCommand(SetPaginationImage);
    }

    /// <summary>
    /// Public so callers can open a dialog by name without going through a command.
    /// </summary>
    public void OpenDialog(string dialogName)
    {
        Messenger.Send(new OpenFieldDialogMessage(_viewModel, dialogName), _viewModel.Settings.MessengerId);
    }

    public void Align(FieldAlignment alignment)
    {
        // Unlike the other messages, this one carries only the alignment and not this view model.
        Messenger.Send(new ChangeFieldAlignmentMessage(alignment), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand BringToFrontCommand { get; }
    private void BringToFront()
    {
        // The flag is true here and false in SendToBack; otherwise the two send the same message.
        Messenger.Send(new ChangeFieldOrderMessage(_viewModel, true), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand ClearBackgroundImageCommand { get; }
    private void ClearBackgroundImage()
    {
        // Set directly on the view model, with no undo transaction of its own here, unlike
        // ClearBuiltin.
        _viewModel.BackgroundImageUrl = null;
    }

    public IRelayCommand ClearBuiltinCommand { get; }
    private void ClearBuiltin()
    {
        // The cast throws InvalidCastException unless the view model is a
        // BuiltinFieldEditorViewModel or a subclass such as the clock editor.
        _viewModel.ExecuteUndoTransaction(() =>
        {
            ((BuiltinFieldEditorViewModel)_viewModel).Builtin = null;
        }, "Clear Built-in");
    }

    public IRelayCommand ClearHighlightImageCommand { get; }
    private void ClearHighlightImage()
    {
        _viewModel.HighlightedImageUrl = null;
    }

    public IRelayCommand CopyCommand { get; }
    public void Copy()
    {
        // Differs from CopyFormat only in the flag, false here and true there.
        Messenger.Send(new CopyFieldMessage(_viewModel, false), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand CopyFormatCommand { get; }
    private void CopyFormat()
    {
        Messenger.Send(new CopyFieldMessage(_viewModel, true), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand DeleteCommand { get; }
    private void Delete()
    {
        Messenger.Send(new DeleteFieldMessage(_viewModel), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand PasteFormatCommand { get; }
    private void PasteFormat()
    {
        // Sends this view model as the field that receives the paste.
        Messenger.Send(new PasteFieldMessage(_viewModel), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand SendToBackCommand { get; }
    private void SendToBack()
    {
        Messenger.Send(new ChangeFieldOrderMessage(_viewModel, false), _viewModel.Settings.MessengerId);
    }

    public IRelayCommand SetBuiltinCommand { get; }
    /// <summary>
    /// Each Set command only opens its dialog; the dialog's handler makes the change.
    /// </summary>
    private void SetBuiltin() => OpenDialog(BuiltinDialogName);

    public IRelayCommand SetBackgroundImageCommand { get; }
    private void SetBackgroundImage() => OpenDialog(BackgroundImageDialogName);

    public IRelayCommand SetDataTypeCommand { get; }
    private void SetDataType() => OpenDialog(DataTypeDialogName);

    public IRelayCommand SetHighlightFilterCommand { get; }
    private void SetHighlightFilter() => OpenDialog(HighlightFilterDialogName);

    public IRelayCommand SetHighlightImageCommand { get; }
    private void SetHighlightImage() => OpenDialog(HighlightImageDialogName);

    public IRelayCommand SetInteractivityCommand { get; }
    private void SetInteractivity() => OpenDialog(InteractivityDialogName);

    public IRelayCommand SetPaginationCommand { get; }
    private void SetPagination() => OpenDialog(PaginationDialogName);

    public IRelayCommand SetPaginationImageCommand { get; }
    private void SetPaginationImage() => OpenDialog(PaginationImageDialogName);
}
