using System;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Records where a dragged or pasted node started and where it ends up, for use when undoing.
	/// </summary>
	public class UndoInformation
	{
		/// <summary>
		/// If we are dropping the item we need to keep track if we were the item that moved the item
		/// over in the tree. This only applies to re-parenting in the same tree. It has no meaning between different trees.
		/// </summary>
		public ILevel LastParent { get; set; }

		/// <summary>
		/// Set this to True if we move the node. It is therefore safe to simply set this to TRUE.
		/// If we are moving within the same node (ie: reordering) then this should only be set to true
		/// if we are changing order between the source and target node
		/// </summary>
		public bool WasMoved { get; private set; }

		/// <summary>
		/// We can't use index in our undo because the index changes when we move the transform.
		/// Use the actual Sibling reference instead.
		/// </summary>
		public Guid NextSibling { get; set; }

		/// <summary>
		/// The pasted node may have been moved. Save it's original parent to see.
		/// </summary>
		public ILevel OriginalParent { get; private set; }

		public void Clear(ILevel parent)
		{
			LastParent = null;
			WasMoved = false;
			NextSibling = Guid.Empty;
			// The starting parent is set only here; every other field goes back to its empty
			// state.
			OriginalParent = parent;
		}

		public void NotifyNewParent(ILevel parent)
		{
			Guid parentId = parent != null ? parent.UniqueId : Guid.Empty;
			// A null parent counts as the all-zero Guid on both sides, so a node that moves from
			// no parent to no parent is not marked as moved.
			Guid originalId = OriginalParent?.UniqueId ?? Guid.Empty;
			WasMoved = parentId != originalId;
		}
	}
}
