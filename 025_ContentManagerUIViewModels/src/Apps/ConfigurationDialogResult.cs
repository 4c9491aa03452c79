/*
 * Result of a configuration dialog: Ok (zero), RequestApproval or Cancel.
 */
namespace ContentManager.UI.ViewModels.Apps;

public enum ConfigurationDialogResult
{
   Ok = 0,
   RequestApproval,
   Cancel
}
