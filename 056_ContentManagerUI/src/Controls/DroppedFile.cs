/*
 * A dropped file path, flagged when it came from an Outlook attachment.
 */
namespace ContentManager.UI.Controls;

public record DroppedFile( string Path, bool IsOutlookAttachment );
