/*
 * Message asking for the mapping dialog to open, with DialogResult able to carry its outcome.
 */
namespace ContentManager.UI.ViewModels.Charts.Messages;

public class OpenMappingDialogMessage {
    public bool? DialogResult { get; set; }
}
