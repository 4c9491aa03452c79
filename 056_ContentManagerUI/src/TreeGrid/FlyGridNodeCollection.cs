/*
 * Exposes a library node list through the non-generic IList interface while letting callers pass
 * FlyGridNode wrappers. Every member that takes a value unwraps a FlyGridNode to its NodeBase
 * before forwarding, and passes other arguments through unchanged. Reads are not wrapped: the
 * indexer, the enumerator and CopyTo hand back the underlying items as stored.
 */
using System;
using System.Collections;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridNodeCollection : IList
    {
        /// <summary>
        /// The list is held by reference, so changes made through this adapter show up in the
        /// owning node or grid at once.
        /// </summary>
        private IList Nodes { get; }

        public FlyGridNodeCollection(IList nodes)
        {
            Nodes = nodes;
        }

        #region IList implementation

        public object this[int index]
        {
            get
            {
                return Nodes[index];
            }
            set
            {
                // The setter unwraps a FlyGridNode, like Add and Insert.
                Nodes[index] = EnsureType(value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return Nodes.IsReadOnly;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return Nodes.IsFixedSize;
            }
        }

        public int Count
        {
            get
            {
                return Nodes.Count;
            }
        }

        public object SyncRoot
        {
            get
            {
                return Nodes.SyncRoot;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return Nodes.IsSynchronized;
            }
        }

        public int Add(object value)
        {
            return Nodes.Add(EnsureType(value));
        }

        public void Clear()
        {
            Nodes.Clear();
        }

        public bool Contains(object value)
        {
            // Because of unwrapping, Contains, IndexOf and Remove find a node whether they are
            // given the wrapper or the raw NodeBase.
            return Nodes.Contains(EnsureType(value));
        }

        public void CopyTo(Array array, int index)
        {
            Nodes.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return Nodes.GetEnumerator();
        }

        public int IndexOf(object value)
        {
            return Nodes.IndexOf(EnsureType(value));
        }

        public void Insert(int index, object value)
        {
            Nodes.Insert(index, EnsureType(value));
        }

        public void Remove(object value)
        {
            Nodes.Remove(EnsureType(value));
        }

        public void RemoveAt(int index)
        {
            Nodes.RemoveAt(index);
        }

        private static object EnsureType(object value)
        {
            // Anything that is not a FlyGridNode, including null, is passed on as it is.
            var fgn = value as FlyGridNode;
            return fgn == null ? value : fgn.Node;
        }

        #endregion IList implementation
    }
}
