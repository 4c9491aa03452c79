/*
 * Carries a dialog outcome as the nullable DialogResult, plus Result, where null counts as false.
 */
namespace ContentManager.UI.ViewModels.Messages;

public class CloseDialogMessage
{
    public CloseDialogMessage(bool? result)
    {
        Result = result ?? false;
        DialogResult = result;
    }

    /// <summary>
    ///     Gets the dialog result.
    /// </summary>
    public bool Result { get; }

    public bool? DialogResult { get; }
}
