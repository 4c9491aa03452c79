using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using static Logging;
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
	[XmlInclude(typeof(Location))]
	[XmlInclude(typeof(Channel))]
	[XmlInclude(typeof(Playlist))]
	[XmlInclude(typeof(Subscription))]
	[XmlInclude(typeof(ScheduledContent))]
	[XmlInclude(typeof(Content))]
	[XmlInclude(typeof(AccessControlList))]
	[XmlInclude(typeof(Subject))]
	[XmlInclude(typeof(DatabaseSettings))]
	[XmlInclude(typeof(CategoryBase))]
	public abstract class ExternallyReferencedLevel : BaseLevel
	{
		protected ExternallyReferencedLevel()
		{
		}

		protected ExternallyReferencedLevel( string name ) : base( name )
		{
		}

		public override Guid UniqueId
		{
			get { return base.UniqueId; }
			set { base.UniqueId = value; }
		}

		public override string ToString()
		{
			return base.ToString() + " [" + UniqueId.ToString() + "]";
		}

		
		/// <summary>
		/// Builds one audit entry for this level when it has logged changes or is new, then
		/// recurses only into dirty children that are themselves externally referenced; other child
		/// kinds add no entries.
		/// </summary>
		public virtual List<AuditEntry> PendingChanges( User user )
		{
			var auditEntries = new List<AuditEntry>();

			if( ChangeLog.Any() || IsNew )
				auditEntries.Add( new AuditEntry( user, this, AuditText ) );

			// A clean child is skipped along with its whole subtree, so edits below a clean child
			// do not appear here.
			foreach( ILevel child in Nodes )
				if (child.IsDirty && child is ExternallyReferencedLevel)
				{
					var refChild = child as ExternallyReferencedLevel;
					auditEntries.AddRange( refChild.PendingChanges( user ) );
					continue;
				}

			return auditEntries;
		}


		public virtual void MarkChangedForMoveToRootLevel()
		{
			MarkCollectionItemChangedForMove();
		}

		/// <summary>
		/// The base clone leaves child parent links as they were, so they are pointed back at the
		/// cloned level here; without this a cloned child would still report the original as its
		/// parent.
		/// </summary>
		protected override object CloneIndependent( IDictionary<Guid, Guid> idMap )
		{
			object clone = base.CloneIndependent( idMap );

			// Now fix the parent references of the children (if they exist...):
			var cloneLevel = clone as ILevel;
			if (cloneLevel != null)
				FixParentRefsOfKids(cloneLevel);

			return clone;
		}



		protected override void MarkChangedForAdd<T>( T item, string propName )
		{
			base.MarkChangedForAdd<T>( item, propName );

			// For an added company item with change tracking on, every scheduled content in its
			// subtree records an id reference to its content.
			MarkChanged( item, sc => sc.AddIdReference( sc.Content, "ScheduledContent", sc.UniqueId.ToString() ) );
		}

		protected override void MarkChangedForDelete<T>( T item, string propName )
		{
			base.MarkChangedForDelete<T>( item, propName );

			MarkChanged(item, sc => sc.DeleteIdReference(sc.Content, "ScheduledContent", sc.UniqueId.ToString()));
		}

		/// <summary>
		/// Does nothing unless the item is a BaseLevel with change tracking enabled and also an
		/// ICompanyItem; scheduled contents with no Content are skipped.
		/// </summary>
		private static void MarkChanged<T>(T item, Action<ScheduledContent> operation)
		{
			var changeTrackingItem = item as BaseLevel;
			if (changeTrackingItem != null && changeTrackingItem.ChangeTrackingEnabled && item is ICompanyItem)
				changeTrackingItem.IterateLevels((ILevel level, out bool keepGoing) =>
				{
					keepGoing = true;

					var scheduledContent = level as ScheduledContent;
					if (scheduledContent != null && scheduledContent.Content != null)
						operation(scheduledContent);
				});
		}


		/// <summary>
		/// Convenience method to return whether the specified attribute is found
		/// in the specified attribute collection, and is not null. If null,
		/// the return value will be <see langword="false"/> and the output value
		/// will also be null. If the collection is null, the return value will 
		/// be <see langword="false"/> and the output value will be null.
		/// </summary>
		/// <param name="attributes"></param>
		/// <param name="attName"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		protected static bool TryGetAttribute( IDictionary<string, string> attributes, string attName,
		                                       out string val )
		{
			if (attributes == null)
			{
				val = null;
				return false;
			}
			return attributes.TryGetValue( attName, out val ) && val != null;
		}

		/// <summary>
		/// Make sure the child level's parent is properly set to the parent level.
		/// </summary>
		public static void FixParentRefsOfKids(ILevel level)
		{
		    FixParentRefsOfKids(level, new HashSet<Guid>(), true);
		}

		/// <summary>
		/// Make sure the child level's parent is properly set to the parent level.
		/// </summary>
		public static void FixParentRefsOfKids(ILevel level, bool throwOnError)
		{
			FixParentRefsOfKids(level, new HashSet<Guid>(), throwOnError);
		}

		// ReSharper disable once IdentifierTypo
		private static void FixParentRefsOfKids(ILevel level, ISet<Guid> ancestors, bool throwOnError)
		{
			var nodes = level.Nodes;
			// A leaf returns before adding its id, so the add and the remove below stay paired.
			if (nodes == null || nodes.Count <= 0)
				return;

			ancestors.Add(level.UniqueId);

			foreach (var child in nodes)
			{
				if (child != null)
				{
					// With throwOnError false, a child that is already an ancestor is skipped.
					if (ancestors.Contains(child.UniqueId))
					{
						if (!throwOnError)
							continue;
						Logging.Logger.Error($"FixParentRefsOfKids: child node (id={level.UniqueId}, name={level.Name}, type={level.GetType().Name}) is an ancestor to itself.");
						throw new Exception("Cannot continue because a child node has been found that is an ancestor to itself.");
					}

					child.Parent = level;
					FixParentRefsOfKids(child, ancestors, throwOnError);
				}
				else if(throwOnError)
				{
					Logging.Logger.Error($"FixParentRefsOfKids: null child found of item (id={level.UniqueId}, name={level.Name}, type={level.GetType().Name}).");
					throw new Exception("Cannot continue because a null child node has been found.");
				}
			}

			// Removing the id on the way out lets the same id appear again in a sibling branch
			// without being treated as a cycle.
			ancestors.Remove(level.UniqueId);
		}



		public static List<T> AvailablePlusNone<T>(IEnumerable<T> avail) where T : ExternallyReferencedLevel, new()
		{
			return AvailablePlusNone( avail, s => s.Name );
		}

		public static List<T> AvailablePlusNone<T>(IEnumerable<T> avail, Func<T,string> selector) where T : ExternallyReferencedLevel, new()
		{
			var availList = NoSelectionList<T>();
			var ordered = avail.OrderBy( selector );
			availList.AddRange( ordered );
			return availList;
		}

		private static List<T> NoSelectionList<T>() where T : ExternallyReferencedLevel, new()
		  => new List<T> { NoSelection<T>() };

		private static T NoSelection<T>() where T : ExternallyReferencedLevel, new()
		{
			return new T() {UniqueId = Guid.Empty, Name = "<none>"};
		}

		/// <summary>
		/// Equality and hash depend only on UniqueId, so two levels with the same id are equal
		/// whatever their content; changing UniqueId while the level sits in a hash set or
		/// dictionary loses it there.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is ExternallyReferencedLevel other && UniqueId == other.UniqueId;
		}

		/// <summary>
		/// Walks source and copy in step by index, matching children by position; a count mismatch
		/// stops the whole subtree with a warning, a type mismatch skips just that pair.
		/// </summary>
		protected internal virtual void PostCopy( IDataLookupHelper dataHelper, ExternallyReferencedLevel sourceLevel, IDictionary<Guid, Guid> idMap )
		{
			// The copy takes the source's change tracking setting before its children are visited.
			ChangeTrackingEnabled = sourceLevel.ChangeTrackingEnabled;

			if (sourceLevel.Nodes.Count != Nodes.Count)
			{
				Logging.Logger.Warn($"PostCopy: source and target do not have the same number of child nodes. Source level: {sourceLevel} Target level: {this}");
				return;
			}

			for (int i = 0; i < sourceLevel.Nodes.Count; i++)
			{
				ILevel sourceChild = sourceLevel.Nodes[i];
				ILevel targetChild = Nodes[i];
				if (sourceChild.GetType() != targetChild.GetType())
				{
					Logging.Logger.Warn($"PostCopy. Source children and corresponding target children must have the same type. Source level: {sourceLevel} Source child: {sourceChild} Target level: {this} Target child: {targetChild}");
					continue;
				}

				var sourceChildLevel = sourceChild as ExternallyReferencedLevel;
				var targetChildLevel = targetChild as ExternallyReferencedLevel;
				if( sourceChildLevel != null && targetChildLevel != null )
					targetChildLevel.PostCopy( dataHelper, sourceChildLevel, idMap );
			}
		}



		public override int GetHashCode()
		{
			return UniqueId.GetHashCode();
		}

		/// <summary>
		/// Depth-first search by id starting with this level; only externally referenced children
		/// are searched, and null comes back when nothing matches.
		/// </summary>
		public virtual ILevel FindDescendentItem(Guid uniqueId)
		{
			ILevel item = null;

			if (UniqueId == uniqueId)
				item = this;

			if (item == null)
			{
				foreach (ILevel node in Nodes)
				{
					if (node is ExternallyReferencedLevel level)
						item = level.FindDescendentItem(uniqueId);

					if (item != null)
					{
						break;
					}
				}
			}

			return item;
		}

		public override void SetRowVersion( IDictionary<Guid,int> versionData )
		{
			base.SetRowVersion( versionData );

			foreach (ILevel node in Nodes)
			{
				if (node is ExternallyReferencedLevel level)
				{
					level.SetRowVersion(versionData);
				}
			}
		}


		public virtual T CopyTo<T>(ExternallyReferencedLevel parent, int index, IDataLookupHelper dataHelper) where T : ExternallyReferencedLevel
		{
			return CopyTo<T> (parent, index, dataHelper, new Dictionary<Guid, Guid>());
		}


		public virtual T CopyTo<T>(ExternallyReferencedLevel parent, int index, IDataLookupHelper dataHelper, IDictionary<Guid, Guid> idMap) where T : ExternallyReferencedLevel
		{
			// A null map is replaced so the copy and PostCopy share one map from old ids to new
			// ones.
			IDictionary<Guid, Guid> passedMap = idMap ?? new Dictionary<Guid, Guid>();

			// When this level is not a T, the cast gives null.
			T copiedLevel = CopyLevel( this as T, passedMap);
			
			// This is a major dependency on the ContentNavDS.
			// Adding children manually causes it to break.
			parent.AddChildLevel(copiedLevel, index);

			// PostCopy runs after the copy is attached to its parent, so its work sees the copy in
			// place.
			copiedLevel.PostCopy(dataHelper, this, passedMap);

			return copiedLevel;
		}

		/// <summary>
		/// The given child will be added in the last position without marking this level dirty.
		/// If you're going to delete this level, you don't need to mark this level dirty; it'll be ignored when it's deleted.
		/// This is primarily used when bootstrapping an object structure (i.e. initial csv load).
		/// </summary>
		/// <param name="child"></param>
		public virtual void AddChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
		{
			// The insert position comes from the child's UndoData.NextSibling.
			AddChildLevelWithoutMakingDirty( child, child.UndoData.NextSibling );
		}

		/// <summary>
		/// The given child will be added in the position before/after the indicated id without marking this level dirty.
		/// If you're going to delete this level, you don't need to mark this level dirty; it'll be ignored when it's deleted.
		/// This is primarily used when bootstrapping an object structure (i.e. initial csv load).
		/// </summary>
		/// <param name="child"></param>
		/// <param name="nextSiblingId"></param>
		public virtual void AddChildLevelWithoutMakingDirty(ExternallyReferencedLevel child, Guid nextSiblingId)
		{
			// The previous setting is saved and restored in finally, so it returns even when the
			// add throws; nested calls also restore correctly.
			var marker = ChangeTrackingEnabled;
			ChangeTrackingEnabled = false;
			try
			{
				AddChildLevel(child, nextSiblingId);
			}
			finally
			{
				ChangeTrackingEnabled = marker;
			}
		}

		/// <summary>
		/// This deletes a child without marking this level dirty.
		/// That said, if you're going to delete this level, you don't need to mark this level dirty; it'll be ignored when it's deleted.
		/// This is primarily used when bootstrapping an object structure (i.e. initial csv load).
		/// </summary>
		/// <param name="child"></param>
		public virtual void DeleteChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
		{
			var marker = ChangeTrackingEnabled;
			ChangeTrackingEnabled = false;
			try
			{
				DeleteChildLevel(child);
			}
			finally
			{
				ChangeTrackingEnabled = marker;
			}
		}

		/// <summary>
		/// This replaces a child without marking this level dirty.
		/// That said, if you're going to delete this level, you don't need to mark this level dirty; it'll be ignored when it's deleted.
		/// This is primarily used when bootstrapping an object structure (i.e. initial csv load).
		/// </summary>
		/// <param name="child"></param>
		public virtual void ReplaceChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
		{
			var marker = ChangeTrackingEnabled;
			ChangeTrackingEnabled = false;
			try
			{
				ReplaceChildLevel(child);
			}
			finally
			{
				ChangeTrackingEnabled = marker;
			}
		}


		public virtual IDictionary<Guid, int> GetDatabaseVersionData()
		{
			var versionData = new Dictionary<Guid, int>();
			// Collects RowVersion for this level and every level IterateLevels visits, keyed by
			// id; a repeated id keeps the last version seen.
			IterateLevels((ILevel level, out bool keepGoing) =>
			{
				keepGoing = true;
				versionData[level.UniqueId] = level.RowVersion;
			});

			return versionData;
		}


		public virtual bool MatchesChildren( ExternallyReferencedLevel other )
		{
			return other != null && other.UniqueId == UniqueId && EqualsHelpers.ListEquals(Nodes, other.Nodes );
		}

		// ReSharper disable once InconsistentNaming
		protected string AuditText
		{
			// Text looks like "Updated (Name:A, Size:2)", or "Created ()" for a new level with no
			// logged changes; the comma goes after every entry but the last.
			get
			{
				var logEntryText = new StringBuilder();
				IEnumerable<KeyValuePair<string, string>> pendingChanges = ChangeLog;
				var entriesCount = pendingChanges.Count();
				if (entriesCount > 0)
				{
					int i = 1;
					foreach (var pendingChange in pendingChanges)
					{
						logEntryText.Append(pendingChange.Key).Append(":").Append(pendingChange.Value);
						if( i++ < entriesCount )
							logEntryText.Append(", ");
					}
				}
				return (IsNew ? "Cre" : "Upd") + "ated (" + logEntryText + ")";
			}
		}
	}
}
