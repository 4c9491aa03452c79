/*
 * Carries no data, so the type alone is the whole signal.
 */
namespace ContentManager.UI.ViewModels.Messages;

public class PreviewMessage
{
    public PreviewMessage()
    {
    }
}
