/*
 * Adds a children check to the base conflict test for scheduled containers. Any conflict the base
 * finds still counts, but when both nodes exist and their scheduled content lists differ by unique
 * id, the conflict is marked ignore-only.
 */
using ZalvaTro.Base;

namespace ContentManager.Services.SaveConflicts;

public abstract class ScheduledContainerConflictDetector<T> : TypedEntityConflictDetector<T>
    where T : ScheduledContent
{
    public ScheduledContainerConflictDetector(T userNode, T dbNode)
        : base(userNode, dbNode)
    {
    }

    public override bool IsInConflict(out bool ignoreOnly)
    {
        ignoreOnly = false;

        if (base.IsInConflict(out ignoreOnly))
        {
            // When either node is null, ignoreOnly keeps the value the base produced.
            if (TypedUserNode != null && TypedDbNode != null)
            {
                ignoreOnly = !EqualsHelpers.ListEquals(
                    TypedUserNode.ScheduledContents,
                    TypedDbNode.ScheduledContents, (x, y) => x.UniqueId == y.UniqueId);

                if (ignoreOnly)
                {
                    Logger.Info($"Logging ignore-only conflict for a dirty scheduled item '{DbNode}' whose set of children were changed by another user.");
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }
}
