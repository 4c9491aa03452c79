/*
 * Merges conflicts on the session's company, which cannot be deleted; GetExistingItem ignores the
 * id and returns the working data company.
 */
namespace ContentManager.Services.SaveConflicts;

public class MergeCompanyConflict : MergeConflictStrategy
{
    public MergeCompanyConflict(MergeSaveConflictsSession session)
        : base(session)
    {
    }

    protected override void Replace(SaveConflict conflict)
    {
        if (conflict.LevelId == Company.UniqueId)
            SetRowVersion(Company, conflict.VersionData);
    }

    protected override void RevertExistingItem(Guid id, ExternallyReferencedLevel revertedItem)
    {
        // The swap happens only when the id names the current company and the stored copy is a
        // Company; references are then updated and dirty flags cleared.
        if (WorkingData.Company != null && WorkingData.Company.UniqueId == id && revertedItem is Company)
        {
            var company = (Company)revertedItem;
            WorkingData.Company = company;
            WorkingData.UpdateReferencesAndClearDirty();
        }
    }

    protected override void RevertDeletedItem(Guid id, ExternallyReferencedLevel revertedItem)
    {
        // Company cannot be deleted
    }

    protected override ExternallyReferencedLevel GetExistingItem(Guid id)
    {
        return WorkingData.Company;
    }
}
