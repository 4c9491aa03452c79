/*
 * Lists the three outcomes a configuration dialog reports, numbered from zero.
 */
namespace ContentManager.UI.Apps
{
    public enum ConfigurationDialogResult
    {
        Ok = 0,
        RequestApproval = 1,
        Cancel = 2
    }
}
