/*
 * Keeps a set of levels keyed by their UniqueId, with add, replace, update, delete and bulk-load
 * operations, plus a depth-first search through each item's Nodes. Change tracking is a
 * repository-wide switch that is also pushed onto each externally referenced item. While it is on,
 * SummarizeChanges collects pending audit entries from dirty items. The generic subclass adds
 * typed lookup and enumeration.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace ContentManager.DataModel
{
    public abstract class Repository
    {
        public Guid UniqueId { get; } = System.Guid.NewGuid();

        [XmlIgnore]
        public bool ChangeTrackingEnabled { get; private set; }
        
        /// <summary>
        /// Use Find(id) instead probably
        /// </summary>
        protected Dictionary<Guid, ILevel> _items = new Dictionary<Guid, ILevel>();

        /// <summary>
        /// Adds only new ids: null or an id already present returns false and leaves the stored
        /// item unchanged.
        /// </summary>
        public virtual bool AddItem(ILevel item)
        {
            var result = false;

            if (item != null)
            {
                result = !_items.ContainsKey(item.UniqueId);
                if (result)
                {
                    _items[item.UniqueId] = item;
                }
            }

            return result;
        }

        public virtual void Clear()
        {
            _items.Clear();
        }

        public void ClearDirty()
        {
            foreach (var item in _items.Values)
            {
                item.IsDirty = false;
            }
        }

        public bool Contains(ILevel item)
        {
            var result = false;

            if (item != null)
            {
                result = _items.ContainsKey(item.UniqueId);
            }
            return result;
        }

        public virtual bool DeleteItem(ILevel item)
        {
            bool result = false;

            if (item != null)
            {
                result = _items.Remove(item.UniqueId);
            }

            return result;
        }

        /// <summary>
        /// Only descendants are searched: the top-level items are never matched against id
        /// themselves, only their Nodes, recursively.
        /// </summary>
        public ILevel FindDescendent(Guid id)
        {
            ILevel result = null;

            foreach (var item in _items.Values)
            {
                result = FindDescendentInNodes(id, item);
                if (result != null)
                {
                    break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Replaces the whole contents; if two items share an id, the later one wins.
        /// </summary>
        public virtual void LoadItems(IEnumerable<ILevel> items)
        {
            _items.Clear();

            if (items != null)
            {
                foreach (var item in items)
                {
                    _items[item.UniqueId] = item;
                }
            }
        }

        /// <summary>
        /// Stores the item whether or not its id was present and reports whether it replaced an
        /// existing entry.
        /// </summary>
        public virtual bool ReplaceItem(ILevel item)
        {
            bool result = false;

            if (item != null)
            {
                result = _items.ContainsKey(item.UniqueId);
                _items[item.UniqueId] = item;
            }

            return result;
        }

        /// <summary>
        /// Appends to the caller's list and does nothing while tracking is off; only dirty items of
        /// the externally referenced kind contribute.
        /// </summary>
        public void SummarizeChanges(User user, List<AuditEntry> summary)
        {
            if (ChangeTrackingEnabled)
            {
                foreach (var container in _items.Values)
                {
                    if (container.IsDirty && container is ExternallyReferencedLevel reflevel)
                    {
                        summary.AddRange(reflevel.PendingChanges(user));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the item into the stored instance through Assign instead of swapping references,
        /// so holders of the stored object see the update. Unknown ids return false.
        /// </summary>
        public virtual bool UpdateItem(ILevel item)
        {
            ILevel target = null;
            var result = false;

            if (item != null)
            {
                result = _items.TryGetValue(item.UniqueId, out target);
                if (result)
                {
                    target.Assign(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the flag on the items present now; items added afterwards keep whatever setting
        /// they had.
        /// </summary>
        public void ToggleChangeTracking(bool enable)
        {
            ChangeTrackingEnabled = enable;

            foreach (var item in _items.Values)
            {
                if (item is ExternallyReferencedLevel reflevel)
                {
                    reflevel.ChangeTrackingEnabled = enable;
                }
            }
        }

        /// <summary>
        /// Depth-first in Nodes order, returning the first match.
        /// </summary>
        private ILevel FindDescendentInNodes(Guid id, ILevel parent)
        {
            ILevel result = null;

            if (parent != null)
            {
                foreach (var item in parent.Nodes)
                {
                    if (item.UniqueId == id)
                    {
                        result = item;
                        break;
                    }
                    else
                    {
                        result = FindDescendentInNodes(id, item);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }
    }

    public class Repository<T> : Repository where T : ExternallyReferencedLevel
    {
        public T Find(Guid id)
        {
            // Missing ids give null; a stored item that is not a T throws InvalidCastException.
            _items.TryGetValue(id, out var item);
            return (T)item;
        }

        /// <summary>
        /// Casts lazily during enumeration.
        /// </summary>
        public IEnumerable<T> Items => _items.Values.Cast<T>();
    }
}
