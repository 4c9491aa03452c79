/*
 * Identifies a panel side; All is the zero value, so an unset field holds it.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages;

public enum PanelType
{
    All,
    Left,
    Right
}
