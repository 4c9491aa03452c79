/*
 * Reports a panel, or all panels, being detached or docked; both values are fixed at construction.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages;

public class ChangePanelDockingMessage
{
    public ChangePanelDockingMessage(PanelType type, bool detached)
    {
        Type = type;
        Detached = detached;
    }

    public PanelType Type
    {
        get;
    }

    public bool Detached
    {
        get;
    }
}
