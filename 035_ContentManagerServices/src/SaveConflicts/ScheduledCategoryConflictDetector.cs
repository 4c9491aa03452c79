/*
 * Applies the scheduled-container conflict check, including the children comparison, to scheduled
 * categories.
 */
namespace ContentManager.Services.SaveConflicts;

public class ScheduledCategoryConflictDetector : ScheduledContainerConflictDetector<ScheduledCategory>
{
    public ScheduledCategoryConflictDetector(ScheduledCategory userNode, ScheduledCategory dbNode)
        : base(userNode, dbNode)
    {
    }
}
