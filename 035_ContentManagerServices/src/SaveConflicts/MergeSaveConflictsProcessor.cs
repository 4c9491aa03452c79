/*
 * Resolves every save conflict in a conflict set by choosing a merge strategy from the conflict's
 * level type and letting that strategy merge it. All strategies share one session built once in
 * the constructor, so each sees the working data, identity map and query function as left by the
 * conflicts handled before it. Conflicts are processed in the order AllConflicts yields them. An
 * unsupported type throws and stops the loop, and the earlier merges stay applied.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;

namespace ContentManager.Services.SaveConflicts;

public class MergeSaveConflictsProcessor
{
    private readonly MergeSaveConflictsSession _mergeConflictsSession;

    public MergeSaveConflictsProcessor(WorkingDataSet data, Func<Type, Guid, object> queryFunction,
        IdentityMap identityMap)
    {
        _mergeConflictsSession = new MergeSaveConflictsSession(identityMap, queryFunction, data);
    }

    public void MergeSaveConflicts(SaveConflictData conflictData)
    {
        foreach (SaveConflict conflictItem in conflictData.AllConflicts)
        {
            // A new strategy object is created for each conflict, so only the session carries
            // state from one conflict to the next.
            MergeConflictStrategy mergeConflictStrategy = GetMergeStrategy(_mergeConflictsSession, conflictItem);
            mergeConflictStrategy.MergeConflict(conflictItem);
        }
    }

    private MergeConflictStrategy GetMergeStrategy(MergeSaveConflictsSession session, SaveConflict conflictItem)
    {
        MergeConflictStrategy mergeStrategy = null;

        Guid id = conflictItem.LevelId;
        Type type = conflictItem.LevelType;

        // The checks run from top to bottom and the first assignable type wins, so the branch
        // order decides the strategy for a type that matches more than one check.
        if (typeof(FormatTemplateRegion).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeTemplateRegionConflict(session);
        }
        else if (typeof(FormatTemplate).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeTemplateConflict(session);
        }
        else if (typeof(SignApp).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeAppConflict(session);
        }
        else if (typeof(Content).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeContentConflict(session);
        }
        else if (typeof(FormatTemplateCategory).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeTemplateCategoryConflict(session);
        }
        else if (typeof(SignAppCategory).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeAppCategoryConflict(session);
        }
        else if (typeof(Group).IsAssignableFrom(type))
        {
            // Groups, access control lists and users all use the repository-only strategy.
            mergeStrategy = new MergeRepositoryItemConflict(session);
        }
        else if (typeof(AccessControlList).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeRepositoryItemConflict(session);
        }
        else if (typeof(User).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeRepositoryItemConflict(session);
        }
        else if (typeof(DatabaseSettings).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeDatabaseSettingsConflict(session);
        }
        else if (typeof(Company).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeCompanyConflict(session);
        }
        else if (typeof(Location).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeLocationConflict(session);
        }
        else if (typeof(Playlist).IsAssignableFrom(type))
        {
            mergeStrategy = new MergePlaylistConflict(session);
        }
        else if (typeof(ScheduledContent).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeScheduledContentConflict(session);
        }
        else if (typeof(Channel).IsAssignableFrom(type))
        {
            mergeStrategy = new MergeChannelConflict(session);
        }
        else if (typeof(ICompanyItem).IsAssignableFrom(type))
        {
            // Any company item not matched above falls back to the plain network-tree strategy.
            mergeStrategy = new MergeNetworkTreeItemConflict(session);
        }
        else
        {
            // A type outside every branch cannot be merged and aborts the whole run.
            throw new NotSupportedException(string.Format("Conflicts for type {0} and instance id={1} cannot be resolved.", type.Name, id));
        }
        return mergeStrategy;
    }
}
