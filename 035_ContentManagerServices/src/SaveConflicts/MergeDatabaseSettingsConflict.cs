/*
 * Reverts a database-settings conflict by assigning the reverted values onto the working data's
 * single Settings object, whatever the id; a deleted-settings conflict is ignored.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts;

public class MergeDatabaseSettingsConflict(MergeSaveConflictsSession session) : MergeConflictStrategy(session)
{
    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
        WorkingData.Settings.Assign(revertedItem);
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel? revertedItem)
    {
    }

    protected override ExternallyReferencedLevel? GetExistingItem(Guid id)
    {
        return WorkingData.Settings;
    }
}
