/*
 * Lets a player-status model ask its view for a file-save choice.
 */
namespace ContentManager.UI.PlayerStatus
{
    public interface IPlayerStatusViewDialogRequests
    {
        string ShowFileSaveDialog();
    }
}
