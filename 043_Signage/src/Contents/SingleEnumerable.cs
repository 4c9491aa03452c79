using System.Collections;
using System.Collections.Generic;

namespace Signage.Contents
{
    /// <summary>
    /// A sequence holding exactly one item.
    /// </summary>
    internal sealed class SingleEnumerable<T> : IEnumerable<T>
    {
        private readonly T _item;

        public SingleEnumerable(T item)
        {
            _item = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return _item;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
