/*
 * Names two responses to failed authentication: the default one or closing.
 */
namespace ContentManager.UI.Settings
{
    public enum FailedAuthBehavior
    {
        Default,
        Close
    }
}
