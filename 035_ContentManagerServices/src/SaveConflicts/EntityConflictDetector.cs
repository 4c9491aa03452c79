namespace ContentManager.Services.SaveConflicts;

/// <summary>
/// Compares the user's copy of an entity with the stored copy by row version. The user's copy is
/// older when the database holds a higher row version, i.e. another user saved it since the user
/// fetched it.
/// </summary>
public class EntityConflictDetector
{
    public EntityConflictDetector(ExternallyReferencedLevel userNode, ExternallyReferencedLevel dbNode)
    {
        UserNode = userNode;
        DbNode = dbNode;
    }

    public ExternallyReferencedLevel UserNode { get; }

    public ExternallyReferencedLevel DbNode { get; }

    /// <summary>
    /// False when either copy is missing; there is nothing to compare then.
    /// </summary>
    public virtual bool IsOlderVersion()
    {
        return UserNode != null && DbNode != null && UserNode.RowVersion < DbNode.RowVersion;
    }

    /// <summary>
    /// A plain entity is in conflict when the user's copy is older; such a conflict is never
    /// ignore-only.
    /// </summary>
    public virtual bool IsInConflict(out bool ignoreOnly)
    {
        ignoreOnly = false;

        return IsOlderVersion();
    }
}

/// <summary>
/// Gives the derived detectors typed access to both copies.
/// </summary>
public abstract class TypedEntityConflictDetector<T> : EntityConflictDetector
    where T : ExternallyReferencedLevel
{
    protected TypedEntityConflictDetector(T userNode, T dbNode)
        : base(userNode, dbNode)
    {
    }

    protected T TypedUserNode => (T)UserNode;

    protected T TypedDbNode => (T)DbNode;
}
