/*
 * Snapshots a level's unique ID, its node type and, for scheduled content, its content ID into an
 * immutable value that equals any other instance holding the same three values.
 */
using System;
using ContentManager.DataModel;

namespace ContentManager.UI
{
    internal class NodeInfo
    {
        public NodeInfo(ILevel level)
        {
            Id = level.UniqueId;

            ObjectType = LevelManager.NodeTypeForLevel(level);
            // Only scheduled content sets an associated ID. Every other level keeps Guid.Empty.
            if (level is ScheduledContent sc)
            {
                AssociatedId = sc.ContentUniqueId;
            }
        }

        public Guid AssociatedId { get; } = Guid.Empty;
        public Guid Id { get; }
        public NodeType ObjectType { get; }

        public override bool Equals(object obj)
        {
            if (!(obj is NodeInfo other))
            {
                return false;
            }

            return other.Id == Id && other.AssociatedId == AssociatedId && other.ObjectType == ObjectType;
        }

        public override int GetHashCode()
        {
            // The three hashes are added together. Equal instances give equal sums, so this stays
            // consistent with Equals.
            return Id.GetHashCode() + AssociatedId.GetHashCode() + ObjectType.GetHashCode();
        }

        public override string ToString()
        {
            // The associated ID is left out of the text when it is Guid.Empty.
            return "ID: " + Id.ToString() +
                ((Guid.Empty == AssociatedId) ? string.Empty : ", Associated ID: " + AssociatedId.ToString()) +
                ", Type: " + ObjectType.ToString();
        }
    }
}
