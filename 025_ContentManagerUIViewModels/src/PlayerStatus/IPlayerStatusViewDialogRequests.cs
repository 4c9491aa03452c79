namespace ContentManager.UI.ViewModels.PlayerStatus;

/// <summary>
/// Represents methods that are used from a PlayerStatus view for dialog-type requests
/// whose format may differ between wpf and WinForms.
/// </summary>
public interface IPlayerStatusViewDialogRequests
{
    /// <summary>
    /// Shows the file-save dialog for screenshots
    /// </summary>
    /// <returns>User-selected file name</returns>
    string ShowFileSaveDialog();
}
