/*
 * Merges conflicts on apps, looking them up by id in the working data and warning when one is
 * absent; Copy keeps the user's edit as duplicated content, then reverts the original.
 */
namespace ContentManager.Services.SaveConflicts;

public class MergeAppConflict : MergeCategoryItemConflict
{
    public MergeAppConflict(MergeSaveConflictsSession session)
        : base(session)
    {
    }

    protected override void Copy(SaveConflict conflict)
    {
        var userApp = WorkingData.FindApp(conflict.LevelId);
        WorkingData.CopyContent(userApp);
        Revert(conflict);
    }

    protected override ExternallyReferencedLevel GetExistingItem(Guid id)
    {
        var app = WorkingData.FindApp(id);

        if (app == null)
            Logger.Warn($"GetExistingItem: cannot find existing item with id {id}");

        return app;
    }
}
