using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager;
using static Logging;
using System.Text.Json.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Base class for objects that are persisted.
	/// </summary>
	public abstract class BaseLevel : ILevel, IAssignable, ICloneable
	{
		protected static string Changed = ChangeTracker.Changed;
		private readonly ChangeTracker _changeTracker = new ChangeTracker();
		private readonly UndoInformation _undoInformation = new UndoInformation();
		private long _databaseId;
		private int _rowVersion;
		private long _rowToken;
		private ILevel _parent;
		private Guid _uniqueId = Guid.NewGuid();
		private Guid _parentId = Guid.Empty;
		private string _name = string.Empty;
		public const int MaxNameLength = 128;
		private bool _cloning;

		protected BaseLevel()
		{
		}

		protected BaseLevel(string name)
		{
			_name = name;
		}

		[JsonIgnore]
		public virtual long DatabaseId
		{
			get { return _databaseId; }
			set
			{
				_databaseId = value;
			}
		}

		[JsonIgnore]
		public virtual int RowVersion { get { return _rowVersion; } set { _rowVersion = value; } }

		[JsonIgnore]
		public virtual long RowToken { get { return _rowToken; } set { _rowToken = value; } }

		/// <summary>
		/// When enabled, changes are tracked and dependent items are marked appropriately.
		/// Setting to 'true' causes all children to be enabled recursively.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public virtual bool ChangeTrackingEnabled
		{
			get { return _changeTracker.Enabled; }
			set
			{
				// Only an actual change propagates, so an unchanged value does not walk the
				// subtree again.
				if (ChangeTrackingEnabled != value)
				{
					_changeTracker.Enabled = value;

					foreach (var item in NullSafeDependentPersistentItems)
					{
						var bci = item as BaseLevel;
						if (bci != null)
						{
							bci.ChangeTrackingEnabled = value;
						}
					}
				}
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual Guid UniqueId
		{
			get { return _uniqueId; }
			set { _uniqueId = value; }
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual string SerializableUniqueId
		{
			get { return UniqueId.ToString(); }
			set { UniqueId = new Guid(value); }
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool IsNew
		{
			get { return _changeTracker.IsNew; }
			set
			{
				SetNewNonRecursive(value);

				foreach (var item in NullSafeDependentPersistentItems)
				{
					item.IsNew = value;
				}
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool IsDirty
		{
			get
			{
				var answer = _changeTracker.IsDirty;

				// Children are checked only when this level is clean itself. Once any item is
				// dirty the result stays true.
				if (!answer)
				{
					foreach (var item in NullSafeDependentPersistentItems)
					{
						answer |= item.IsDirty;
					}
				}

				return answer;
			}
			set
			{
				_changeTracker.IsDirty = value;

				// Clearing dirty also clears undo data and cleans every dependent item. Setting
				// dirty to true touches only this level.
				if (!value)
				{
					_undoInformation.Clear(Parent);

					foreach (var item in NullSafeDependentPersistentItems)
					{
						item.IsDirty = false;
					}
				}
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool IsDirtyNonRecursive
		{
			get
			{
				// A level with no Nodes also counts its dependent items. A level that has Nodes
				// reports only its own flag.
				return _changeTracker.IsDirty || (Nodes.Count == 0 && IsDirty);
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual int Index
		{
			// A level with no parent reports 0, as does the base Nodes, which returns a new empty
			// list each time. The setter ignores its value.
			get { return Parent?.Nodes.IndexOf(this) ?? 0; }
			set { }
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool NameSpecified { get { return true; } }

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool DatabaseIdSpecified { get { return DatabaseId != 0; } }

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool RowVersionSpecified { get { return RowVersion != 0; } }

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool RowTokenSpecified { get { return RowToken != 0; } }

		[XmlIgnore]
		[JsonIgnore]
		public virtual bool Auditable => true;

		[XmlIgnore]
		[JsonIgnore]
		public virtual Type AuditType => this.GetType();

		[XmlIgnore]
		[JsonIgnore]
		public virtual string AuditName => Name;

		[XmlIgnore]
		[JsonIgnore]
		public virtual IEnumerable<KeyValuePair<string, string>> ChangeLog => _changeTracker.ChangeLog;

		public virtual void SetChangeLog(IEnumerable<KeyValuePair<string, string>> changes)
		{
			// Any existing entries are dropped first. A null argument leaves an empty log, and a
			// repeated key keeps its last value.
			_changeTracker.ChangeLog.Clear();

			if (changes != null)
			{
				foreach (var change in changes)
				{
					_changeTracker.ChangeLog[change.Key] = change.Value;
				}
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		protected bool Cloning
		{
			get { return _cloning; }
			private set { _cloning = value; }
		}

		[XmlIgnore]
		[JsonIgnore]
		protected bool CloningIndependent { get; private set; }

		[JsonIgnore]
		private IDictionary<Guid, Guid> IdMap { get; set; }

		/// <summary>
		/// Returns the default name for the class.
		/// </summary>
		protected virtual string DefaultName()
		{
			return this.GetType().Name;
		}

		[ExternalPropertyAttribute("property_name", ExternalPropertyAttribute.TabType.General, true, 0, "", false, false, false)]
		[JsonIgnore]
		public virtual string Name
		{
			get
			{
				// The fallback is stored in the field, so a later change of type name does not
				// affect an instance that has already been read.
				if (string.IsNullOrEmpty(_name))
				{
					_name = DefaultName();
				}

				return _name;
			}
			set
			{
				// Over-long names are cut to 128 characters with a warning rather than being
				// rejected. A null name falls back to DefaultName on the next read.
				if (value != null && value.Length > MaxNameLength)
				{
					Logger.Warn($"New name length exceeded limit of {MaxNameLength} characters. Truncating.");
					value = value.Substring(0, MaxNameLength);
				}

				ProcessChange(ref _name, value, "Name");
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual ILevel Parent
		{
			get { return _parent; }
			set
			{
				// The old parent is kept for undo. ParentId is derived from the new parent and
				// becomes Guid.Empty when the parent is null.
				_undoInformation.LastParent = _parent;
				_parent = value;
				_parentId = _parent?.UniqueId ?? Guid.Empty;
			}
		}

		[JsonIgnore]
		public virtual Guid ParentId
		{
			get
			{
				return _parentId;
			}
			set
			{
				_parentId = value;
			}
		}
		/// <summary>
		/// return true, if row in database table contains ForeignKey key for parent. 
		/// We use it for saving information about dependencies between levels in entity framework model
		/// </summary>
		[JsonIgnore]
		public virtual bool ParentIdSpecified => false;

		/// <summary>
		/// Returns the first ancestor of type <typeparamref name="T" />.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns>The first ancestor of type <typeparamref name="T" /> or <c>null</c>.</returns>
		public virtual T FindFirstAncestor<T>() where T : BaseLevel
		{
			T candidate = null;

			var self = this as T;
			if (self != null)
			{
				candidate = self;
			}
			else
			{
				var tmpParent = Parent;

				if (tmpParent != null)
				{
					var parent = tmpParent as T;
					candidate = parent ?? tmpParent.FindFirstAncestor<T>();
				}
			}

			return candidate;
		}

		[XmlIgnore]
		[JsonIgnore]
		public virtual IList<ILevel> Nodes { get { return new List<ILevel>(); } }

		[XmlIgnore]
		[JsonIgnore]
		public virtual ICollection<DynamicUrl> Urls { get { return new List<DynamicUrl>(); } }

		protected virtual IList<ILevel> DependentPersistentItems
		{
			get { return new List<ILevel>(); }
		}

		/// <summary>
		/// The dependent perstitent items, but never nulll.
		/// </summary>
		private IList<ILevel> NullSafeDependentPersistentItems
		{
			get { return DependentPersistentItems ?? new List<ILevel>(); }
		}

		/// <summary>
		/// Call back to the iterator for all dependent persistent items.
		/// </summary>
		public virtual void IterateDependentPersistentItems(LevelIterator<ILevel> iterator)
		{
			if (iterator != null)
			{
				IterateDependentPersistentItemsList(iterator, NullSafeDependentPersistentItems);
			}
		}

		/// <summary>
		/// Always appends the child to the end.
		/// </summary>
		public virtual void AddChildLevel(ILevel child, int index)
		{
			AddChildLevel(child);
		}

		/// <summary>
		/// Always appends the child to the end.
		/// </summary>
		public virtual void AddChildLevel(ILevel child)
		{
			AddChildLevel(child, Guid.Empty);
		}

		/// <summary>
		/// Adds the child such that is is before the sibling whose unique id is passed.
		/// </summary>
		public virtual void AddChildLevel(ILevel child, Guid nextSiblingId)
		{

		}

		public virtual void ReplaceChildLevel(ILevel child)
		{

		}

		public virtual void DeleteChildLevel(ILevel child)
		{

		}

		public virtual void SetRowVersion(IDictionary<Guid, int> versionData)
		{
			int rowVersion;
			// Levels missing from versionData keep their current RowVersion.
			if (versionData.TryGetValue(UniqueId, out rowVersion))
			{
				RowVersion = rowVersion;
			}
		}

		public virtual void AddIdReference(BaseLevel target, string instanceType, string instanceName)
		{
			_changeTracker.AddIdReference(target._changeTracker, instanceType, instanceName, target);
		}

		public virtual void DeleteIdReference(BaseLevel target, string instanceType, string instanceName)
		{
			_changeTracker.DeleteIdReference(target._changeTracker, instanceType, instanceName, target);
		}

		public virtual void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
		{
		}

		public virtual void AssignIds(BaseLevel source)
		{
			DatabaseId = source.DatabaseId;
			RowVersion = source.RowVersion;
			UniqueId = source.UniqueId;
		}

		public virtual void Assign(object source)
		{
			// This compares references. A source that is not a BaseLevel throws
			// InvalidCastException.
			if (this != source)
            {
				var other = (BaseLevel)source;
				Name = other.Name;
				Parent = other.Parent;
			}
		}

		/// <summary>
		/// Used to copy (clone) a level for independent usage.
		/// </summary>
		public static T CopyLevel<T>(T level) where T : BaseLevel
		{
			return CopyLevel(level, null);
		}

		/// <summary>
		/// Used to copy (clone) a level for independent usage. The optional <paramref name="idMap" /> maps unique ids from the source to
		/// the destination level.
		/// </summary>
		public static T CopyLevel<T>(T level, IDictionary<Guid, Guid> idMap) where T : BaseLevel
		{
			return (T)level.CloneIndependent(idMap);
		}

		protected virtual object CloneIndependent(IDictionary<Guid, Guid> idMap)
		{
			return CloneImpl(true, idMap);
		}

		public virtual object Clone()
		{
			return CloneImpl(false, null);
		}

		private object CloneImpl(bool independentCopy, IDictionary<Guid, Guid> idMap)
		{
			// Every subclass needs a public parameterless constructor, or CreateInstance throws.
			var answer = (BaseLevel)Activator.CreateInstance(this.GetType());
			answer.Cloning = true;
			answer.CloningIndependent = independentCopy;
			answer.IdMap = idMap;

			// A plain Clone keeps the database ids and unique id, so it stands for the same stored
			// row. An independent copy keeps its fresh Guid and gets database ids 0/0 from IsNew
			// below.
			if (!independentCopy)
			{
				answer.AssignIds(this);
			}

			try
			{
				answer.Assign(this);

				if (idMap != null)
				{
					// The map is filled only after Assign. Children cloned during Assign therefore
					// add their own entries before the parent's entry.
					idMap[UniqueId] = answer.UniqueId;
				}

				if (independentCopy)
				{
					// Set to force creation with new ids
					answer.IsNew = true;
				}
			}
			finally
			{
				answer.Cloning = false;
				answer.CloningIndependent = false;
			}

			return answer;
		}

		protected T Clone<T>(T source) where T : class, ICloneable
		{
			if (source == null)
			{
				return null;
			}

			var bci = source as BaseLevel;
			if (bci != null)
			{
				// Child levels are cloned in the same mode and with the same id map as the clone
				// that is running, so they are only independent when the outer clone is
				// independent.
				return (T)bci.CloneImpl(CloningIndependent, IdMap);
			}

			// we don't need idMap because these elements don't manage their own id's
			return (T)source.Clone();
		}

		protected IEnumerable<T> CloneEnumerable<T>(IEnumerable<T> source) where T : class, ICloneable
		{
			return source?.Select(x => Clone(x));
		}

		protected IDictionary<K, V> CloneDictionary<K, V>(IDictionary<K, V> source)
			where V : class, ICloneable
		{
			if (source == null)
			{
				return null;
			}

			var answer = new Dictionary<K, V>(source.Count);
			foreach (var pair in source)
			{
				var clone = Clone(pair.Value);
				answer.Add(pair.Key, clone);
			}

			return answer;
		}

		protected static IDictionary<string, Guid> CloneStringToGuidDictionary(IDictionary<string, Guid> source)
		{
			if (source == null)
			{
				return null;
			}

			var answer = new Dictionary<string, Guid>(source.Count);
			foreach (var pair in source)
			{
				answer.Add(pair.Key, pair.Value);
			}

			return answer;
		}

		[JsonIgnore]
		public virtual UndoInformation UndoData { get { return _undoInformation; } }

		/// <summary>
		/// Removes <paramref name="item" /> from <paramref name="items" />.
		/// </summary>
		/// <remarks>
		/// Updates undo data appropriately.
		/// </remarks>
		protected void Delete<T>(T item, ICollection<T> items, string propName)
		{
			DeleteImpl(item, items, propName, true);
		}

		/// <summary>
		/// Removes <paramref name="item" /> from <paramref name="items" />.
		/// </summary>
		/// <remarks>
		/// Updates undo data appropriately.
		/// </remarks>
		protected void DeleteForMove<T>(T item, ICollection<T> items, string propName)
		{
			DeleteImpl(item, items, propName, false);
		}

		protected void DeleteImpl<T>(T item, ICollection<T> items, string propName, bool isDeletedItem)
		{
			if (items == null)
			{
				return;
			}

			// Locking on the collection instance serialises deletes with Replace and ReplaceInSet,
			// which take the same lock. Add, AddToSet and Move do not take it.
			lock (items)
			{
				int i = -1, itemIndex = -1;
				bool found = false;

				foreach (var childItem in items)
				{
					++i;

					// ObjectEquals is used for finding the index, but Remove uses the collection's
					// own equality. If the two disagree, the undo sibling may not match the item
					// that is actually removed.
					if (EqualsHelpers.ObjectEquals(childItem, item))
					{
						itemIndex = i;
						found = true;
						break;
					}
				}

				if (found)
				{
					// If we are deleting the item, but merely moving it, do not save off the silbing -- we want that to be computed with that parent's updated list of children
					if (isDeletedItem)
					{
						// The next sibling is recorded only for a real delete, and only when the
						// item was not last, so undo can put it back in front of that sibling. For
						// a move, the new parent's list decides the position instead.
						if (item is BaseLevel bitem && (itemIndex < items.Count - 1))
						{
							if (items.ElementAt(itemIndex + 1) is ILevel nextSibling)
							{
								bitem.UndoData.NextSibling = nextSibling.UniqueId;
							}
						}
					}

					items.Remove(item);

					if (isDeletedItem)
					{
						MarkChangedForDelete(item, propName);
					}
					else
					{
						MarkChanged(propName);
					}
				}
			}
		}


		/// <summary>
		/// Adds <paramref name="item" /> to <paramref name="items" /> at <paramref name="index" />.
		/// </summary>
		/// <remarks>
		/// Updates undo and parent data appropriately.
		/// </remarks>
		protected bool Add<T>(int index, T item, IList<T> items, string propName) where T : ILevel
		{
			return AddImpl(index, item, items, propName, true);
		}

		/// <summary>
		/// Adds <paramref name="item" /> to <paramref name="items" /> at <paramref name="index" />.
		/// </summary>
		/// <remarks>
		/// Updates undo and parent data appropriately.
		/// </remarks>
		protected bool AddForMove<T>(int index, T item, IList<T> items, string propName) where T : ILevel
		{
			return AddImpl(index, item, items, propName, false);
		}

		private bool AddImpl<T>(int index, T item, IList<T> items, string propName, bool isNewItem) where T : ILevel
		{
			var changed = false;

			// Accommodate end of file
			var indexToUse = (index > items.Count) ? items.Count : Math.Max(index, 0);

			// A null item or one already present is ignored and returns false. Parent is set
			// before insertion, so the change tracking below sees the item as already attached.
			if (item != null && !items.Contains(item))
			{
				item.Parent = this;

				items.Insert(indexToUse, item);

				MarkChangedForAdd(item, propName, isNewItem);

				changed = true;
			}

			return changed;
		}

		private void MarkChangedForAdd(ILevel item, string propName, bool isNewItem)
		{
			if (isNewItem)
			{
				MarkChangedForAdd(item, propName);
			}
			else
			{
				MarkChangedForMove(item, propName);
			}
		}

		/// <summary>
		/// Adds <paramref name="item" /> to <paramref name="items" />.
		/// </summary>
		/// <remarks>
		/// Updates undo and parent data appropriately.
		/// </remarks>
		protected bool AddToSet<T>(T item, ICollection<T> items, string propName) where T : ILevel
		{
			return AddToSetImpl(item, items, propName, true);
		}

		/// <summary>
		/// Adds <paramref name="item" /> to <paramref name="items" />.
		/// </summary>
		/// <remarks>
		/// Updates undo and parent data appropriately.
		/// </remarks>
		protected bool AddToSetForMove<T>(T item, ICollection<T> items, string propName) where T : ILevel
		{
			return AddToSetImpl(item, items, propName, false);
		}

		private bool AddToSetImpl<T>(T item, ICollection<T> items, string propName, bool isNewItem) where T : ILevel
		{
			var changed = false;

			if (item != null && !items.Contains(item))
			{
				item.Parent = this;

				items.Add(item);

				MarkChangedForAdd(item, propName, isNewItem);

				changed = true;
			}

			return changed;
		}

		/// <summary>
		/// Returns the index of the <typeparamref name="T"/> item with the given <paramref name="id"/> or the length of the list if an item with the given <paramref name="id"/> is not found.
		/// </summary>
		/// <typeparam name="T">The dependent element of the list.</typeparam>
		/// <param name="id">The unique id to look for.</param>
		/// <param name="items">The dependent list.</param>
		/// <returns>The index of the <typeparamref name="T"/></returns>
		protected static int IndexOfId<T>(Guid id, IList<T> items) where T : ILevel
		{
			var answer = items.Count;

			if (id != Guid.Empty)
			{
				for (int i = 0; i < items.Count; i++)
				{
					if (items[i].UniqueId == id)
					{
						answer = i;
						break;
					}
				}
			}

			return answer;
		}

		protected virtual void MarkChangedForAdd<T>(T item, string propName)
		{
			var baseLevel = item as BaseLevel;
			if (baseLevel != null)
			{
				if (ChangeTrackingEnabled)
				{
					// Accept the change for the item
					baseLevel.IsNew = true;
				}

				// Ensure the item will be tracking changes
				baseLevel.ChangeTrackingEnabled = ChangeTrackingEnabled;
			}

			MarkChanged(propName);
		}

		private void MarkChangedForMove<T>(T item, string propName)
		{
			var baseLevel = item as BaseLevel;
			if (baseLevel != null)
			{
				baseLevel.MarkCollectionItemChangedForMove();
				baseLevel.ChangeTrackingEnabled = ChangeTrackingEnabled;
			}

			MarkChanged(propName);
		}

		protected void MarkCollectionItemChangedForMove()
		{
			_changeTracker.MarkCollectionItemChangedForMove(this);
		}

		protected virtual void MarkChangedForDelete<T>(T item, string propName)
		{
			MarkChanged(propName);
		}

		/// <summary>
		/// Moves an item within a collection.
		/// </summary>
		protected bool Move<T>(int index, T item, IList<T> items, string propName)
			where T : BaseLevel
		{
			// A missing item returns false and nothing changes. The index is not clamped, so it
			// must lie within 0..Count after the removal.
			var answer = items.Remove(item);
			if (answer)
			{
				items.Insert(index, item);
				MarkChanged(propName);
			}

			return answer;
		}

		protected void Replace<T>(T item, IList<T> items, string propName) where T : BaseLevel
		{
			lock (items)
			{
				var index = items.IndexOf(item);

				if (index >= 0)
				{
					var currentItem = items[index];
					if (item != currentItem)
					{
						item.Parent = this;
						items[index] = item;

						MarkChangedForAdd(item, propName);
					}
				}
			}
		}

		protected void ReplaceInSet<T>(T item, ICollection<T> items, string propName) where T : BaseLevel
		{
			lock (items)
			{
				// An item already in the set counts as a match only if it is a different instance;
				// the new one replaces it, and the parent and change marks are updated.
				var currentItem = items.FirstOrDefault(x => x.Equals(item));

				if (currentItem != null && item != currentItem)
				{
					items.Remove(currentItem);
					items.Add(item);
					item.Parent = this;

					MarkChangedForAdd(item, propName);
				}
			}
		}

		protected void ProcessChange<T>(ref T memberVar, T newVal)
		{
			ProcessChange(ref memberVar, newVal, string.Empty, string.Empty);
		}

		protected void ProcessChange<T>(ref T memberVar, T newVal, string propName)
		{
			ProcessChange(ref memberVar, newVal, propName, string.Empty);
		}

		protected void ProcessChange<T>(ref T memberVar, T newVal, string propName, string propValue)
		{
			if (ChangeTrackingEnabled)
			{
				_changeTracker.ProcessChange(ref memberVar, newVal, propName, propValue, this);
			}
			else
			{
				memberVar = newVal;
			}

			EnsureValidDatabaseIds(memberVar);
		}

		protected virtual void MarkChanged(string propName)
		{
			MarkChanged(propName, Changed);
		}

		protected virtual void MarkChanged(string propName, string propValue)
		{
			if (ChangeTrackingEnabled)
			{
				_changeTracker.AddChange(propName, propValue);
			}
		}

		protected void ProcessDictionaryChange<TValue>(IDictionary<string, TValue> myItems, IDictionary<string, TValue> theirItems)
		{
			ProcessDictionaryChange(myItems, theirItems, string.Empty);
		}

		protected void ProcessDictionaryChange<TValue>(IDictionary<string, TValue> myItems, IDictionary<string, TValue> theirItems, string propName)
		{
			if (myItems == null)
			{
				throw new ArgumentNullException("myItems");
			}

			// A null dictionary on their side means empty. The owner is marked changed only if it
			// actually lost entries.
			if (theirItems == null)
			{
				if (myItems.Count > 0)
				{
					MarkChanged(propName);
					myItems.Clear();
				}

				return;
			}

			// first get rid of stuff we don't need.
			var keysToBeDeleted = new List<string>();
			foreach (var key in myItems.Keys)
			{
				if (!theirItems.ContainsKey(key))
				{
					keysToBeDeleted.Add(key);
				}
			}

			// Now remove those items
			foreach (var key in keysToBeDeleted)
			{
				myItems.Remove(key);
			}

			if (keysToBeDeleted.Count > 0)
			{
				MarkChanged(propName);
			}

			foreach (var theirPair in theirItems)
			{
				var theirKey = theirPair.Key;
				var theirValue = theirPair.Value;
				var baseLevel = theirValue as BaseLevel;

				var itemChanged = false;

				TValue myValue;
				if (myItems.TryGetValue(theirKey, out myValue))
				{
					// Items of the same BaseLevel type are updated in place, so outside references
					// to the existing instance stay valid. Any other pair of values is replaced
					// outright.
					if (!EqualsHelpers.ObjectEquals(myValue, theirValue))
					{
						var bci = myValue as BaseLevel;
						if ((bci != null) && (baseLevel != null) && (bci.GetType() == baseLevel.GetType()))
						{
							bci.Assign(baseLevel);
						}
						else
						{
							myItems[theirKey] = theirValue;
						}

						itemChanged = true;
					}

					// The culture-invariant key check only runs after TryGetValue has found the
					// key. It is true only when the dictionary's own comparer matched a key that
					// differs under ordinal comparison, for example in case. The entry is then
					// re-added so that it is stored under their spelling of the key.
					if (!myItems.Keys.Contains(theirKey, StringComparer.InvariantCulture))
					{
						var valObject = myItems[theirKey];

						myItems.Remove(theirKey);

						myItems.Add(theirKey, valObject);

						itemChanged = true;
					}
				}
				else
				{
					// An entry added from their side counts as new, so it is created on save and
					// follows this owner's tracking state.
					if (baseLevel != null)
					{
						baseLevel.ChangeTrackingEnabled = ChangeTrackingEnabled;
						baseLevel.IsNew = true;
					}

					myItems[theirKey] = theirValue;
					itemChanged = true;
				}

				if (itemChanged)
				{
					MarkChanged(propName);
					EnsureValidDatabaseIds(baseLevel);
				}
			}
		}

		public override string ToString()
		{
			return Name + ": " + this.GetType().Name;
		}

		public virtual void IterateLevels(LevelIterator<ILevel> iterator)
		{
			if (iterator != null)
			{
				bool shouldContinue;
				iterator(this, out shouldContinue);
				if (Nodes != null)
				{
					foreach (var childLevel in Nodes)
					{
						// shouldContinue from this level's callback stops its children. It does
						// not stop later siblings at the caller's level.
						if (!shouldContinue)
						{
							return;
						}

						var childBaseLevel = childLevel as BaseLevel;
						if (childBaseLevel != null)
						{
							childBaseLevel.IterateLevels(iterator);
						}
					}
				}
			}
		}
		protected virtual void ReplaceMineWithTheirs<T>(ICollection<T> myItems, IEnumerable<T> theirItems) where T : class
		{
			ReplaceMineWithTheirs(myItems, theirItems, string.Empty);
		}

		protected virtual void ReplaceMineWithTheirs<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName) where T : class
		{
			// The same instance on both sides, including null for both, is a no-op. Otherwise the
			// list is always marked changed, even if its contents are equal.
			if (!ReferenceEquals(myItems, theirItems))
			{
				if (myItems == null)
				{
					throw new ArgumentNullException("myItems");
				}

				// remove existing items
				myItems.Clear();

				// add items.
				if (theirItems != null)
					foreach (var theirItem in theirItems)
					{
						// If our items are base levels, this is a hierarchy and we need an id.
						var bci = theirItem as BaseLevel;
						if (bci != null)
						{
							EnsureValidDatabaseIds(bci);

							// Make sure level has correct change tracking
							bci.ChangeTrackingEnabled = ChangeTrackingEnabled;
						}

						myItems.Add(theirItem);
					}

				MarkChanged(propName);
			}
		}

		protected virtual void ProcessListChange<T>(ICollection<T> myItems, IEnumerable<T> theirItems) where T : class
		{
			ProcessListChange(myItems, theirItems, string.Empty);
		}

		/// <summary>
		/// Copies any oldnew items/collections info to this object.
		/// </summary>
		protected virtual void ProcessListChange<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName) where T : class
		{
			// A null myItems with a null or equal theirItems returns here, before the null check
			// below can throw.
			if (EqualsHelpers.ListEquals(myItems, theirItems))
			{
				return;
			}

			if (myItems == null)
			{
				throw new ArgumentNullException("myItems");
			}

			// create temp list to make moving to final destination easier.
			var tmpList = new List<T>();

			// check for changes from old stuff.
			var changed = false;

			if ((theirItems == null) || !theirItems.Any())
			{
				changed |= myItems.Any();
			}
			else
			{
				// copy all old items to list so we can pull out the ones that don't change.
				List<T> myRemainingItems = new List<T>(myItems);

				// if they have items not in us, or they have less items than us then we know something has changed
				changed = myRemainingItems.Any(x => !theirItems.Contains(x)) || (myRemainingItems.Count() > theirItems.Count());

				// if things we know have changed position then mark that we need to update
				// compare their new items with our items
				int position = 0;
				foreach (var theirItem in theirItems)
				{
					// go until we find one of their (new) items in our list
					int i = myRemainingItems.IndexOf(theirItem);

					// did we find one?
					if (i >= 0)
					{
						// get the item
						var myItem = myRemainingItems[i];

						// if we find their item in our list, update us with their info - in case they have made any changes.
						// i.e. leverage any assignment/clone code for the type
						var bci = myItem as BaseLevel;
						if ((bci != null) && (theirItem != null))
						{
							bci.Assign(theirItem);
						}

						// and remove it from the to come list.
						myRemainingItems.RemoveAt(i);

						// if it is not in the same position as before we need to record that its position changed.
						// check for it being in same relative position as before, skipping over items unique to the old list
						// this check only logically makes sense if they are the same in my case where no items have been added or removed
						// but before assigning, so the situation where we have same count in lists and elements at the same position objectequals
						changed |= position != i;

						// push the updated item to the new list
						tmpList.Add(myItem);
					}
					else
					{
						var bci = theirItem as BaseLevel;
						if (bci != null)
						{
							if (ChangeTrackingEnabled)
							{
								// Accept the change for the item
								bci.IsNew = true;
							}

							// Ensure the item will be tracking changes
							bci.ChangeTrackingEnabled = ChangeTrackingEnabled;
						}

						// add their item to our list (it's new).
						tmpList.Add(theirItem);

						// now we know we have a change - when we had not before hand.
						changed = true;
					}

					position++;
				}
			}

			// no sense doing any work if nothing has changed.
			if (changed)
			{
				//  we know this list instance is not defaut.
				myItems.Clear();
				foreach (var tmpItem in tmpList)
				{
					myItems.Add(tmpItem);
				}

				MarkChanged(propName);
			}
		}

		protected void ProcessAssociationChange<T>(ref T myAssociation, T theirAssociation, string propName)
			where T : BaseLevel
		{
			if (ChangeTrackingEnabled)
			{
				_changeTracker.ProcessAssociationChange(ref myAssociation, theirAssociation, propName, this);
			}
			else
			{
				myAssociation = theirAssociation;
			}

			EnsureValidDatabaseIds(myAssociation);
		}

		protected virtual void ReplaceItems<T>(ICollection<T> myItems, IEnumerable<T> theirItems, string propName = null)
			where T : struct
		{
			if (myItems == null)
			{
				throw new ArgumentNullException("myItems");
			}

			if (!EqualsHelpers.ListEquals(myItems, theirItems))
			{
				// remove existing items
				myItems.Clear();

				// add items.
				if (theirItems != null)
				{
					foreach (var theirItem in theirItems)
					{
						myItems.Add(theirItem);
					}
				}

				MarkChanged(propName);
			}
		}

		private void EnsureValidDatabaseIds<T>(T memberVar)
		{
			var baseLevel = memberVar as BaseLevel;
			if (baseLevel != null)
			{
				// This is keyed on the owner's ids, not the member's. An owner that was never
				// saved (ids 0/0) cannot reference a member that still holds database ids unless
				// that member is new, so the member's whole dependent tree is reset to ids 0/0.
				// IsNew itself is left unchanged.
				if ((DatabaseId == 0) && (RowVersion == 0) && !baseLevel.IsNew)
				{
					// properly propogate newness state
					baseLevel.SetDatabaseIdsToNewRecursive();
				}
			}
		}

		private static void IterateDependentPersistentItemsList(LevelIterator<ILevel> iterator, IEnumerable<ILevel> dependentItems)
		{
			if (iterator != null && dependentItems != null)
			{
				foreach (var child in dependentItems)
				{
					var childBaseLevel = child as BaseLevel;
					if (childBaseLevel != null)
					{
						bool shouldContinue;
						iterator(child, out shouldContinue);

						// Only BaseLevel children are visited. Returning false skips that child's
						// descendants but not its siblings.
						if (shouldContinue)
						{
							IterateDependentPersistentItemsList(iterator, childBaseLevel.DependentPersistentItems);
						}
					}
				}
			}
		}

		private void SetDatabaseIdsToNew()
		{
			DatabaseId = 0;
			RowVersion = 0;
		}

		private void SetDatabaseIdsToNewRecursive()
		{
			SetDatabaseIdsToNew();
			foreach (var child in NullSafeDependentPersistentItems)
			{
				(child as BaseLevel)?.SetDatabaseIdsToNewRecursive();
			}
		}

		public virtual void SetNewNonRecursive(bool isNew)
		{
			_changeTracker.IsNew = isNew;

			if (isNew)
			{
				// A new level drops its database id and row version so that it gets new ones.
				// RowToken is left unchanged.
				SetDatabaseIdsToNew();
			}
		}

		public virtual void DumpIds(string when)
		{
			if(Logger.IsDebugEnabled)
            {
				if (!string.IsNullOrEmpty(when))
				{
					Logger.Debug(when);
				}

				var message = $"Name = {Name}, Type={this.GetType()}, UniqueId={UniqueId}, DatabaseId={DatabaseId}, RowVersion={RowVersion}";
				Logger.Debug(message);

				foreach (var child in NullSafeDependentPersistentItems)
				{
					(child as BaseLevel)?.DumpIds(string.Empty);
				}
			}
		}
	}
}
