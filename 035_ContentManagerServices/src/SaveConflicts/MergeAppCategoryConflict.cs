namespace ContentManager.Services.SaveConflicts;

public class MergeAppCategoryConflict : MergeCategoryConflict
{
    public MergeAppCategoryConflict(MergeSaveConflictsSession session)
        : base(session)
    {
    }

    protected override ExternallyReferencedLevel GetExistingItem(Guid id)
    {
        var category = WorkingData.FindAppCategory(id);

        if (category == null)
            Logger.Warn($"GetExistingItem: cannot find existing item with id {id}");

        return category;
    }

    /// <summary>
    /// Apps are searched before app categories; null if neither holds the id.
    /// </summary>
    protected override ExternallyReferencedLevel FindCategoryChild(Guid id)
    {
        // Considerations:
        // 1) Only one level deep for supported category children.
        // 2) Will return null for an 'undo' operation on a new category with children categories, and the child categories' have been re-parented to the Unassigned category. This is ok since no undo
        //    data exists to support an undo under these circumstances.
        ExternallyReferencedLevel child = WorkingData.FindApp(id);

        if (child == null)
            child = WorkingData.FindAppCategory(id);

        return child;
    }
}
