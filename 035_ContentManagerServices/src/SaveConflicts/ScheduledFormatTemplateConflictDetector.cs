/*
 * Applies the scheduled-container conflict check, including the children comparison, to scheduled
 * format templates.
 */
namespace ContentManager.Services.SaveConflicts;

public class ScheduledFormatTemplateConflictDetector : ScheduledContainerConflictDetector<ScheduledFormatTemplate>
{
    public ScheduledFormatTemplateConflictDetector(ScheduledFormatTemplate userNode, ScheduledFormatTemplate dbNode)
        : base(userNode, dbNode)
    {
    }
}
