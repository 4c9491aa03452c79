// Stand-in for Infragistics.Collections.ObservableCollectionExtended<T> (no registry serves the Infragistics
// library): an observable collection that can add a range of items.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Infragistics.Collections
{
    public class ObservableCollectionExtended<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Add(item);
        }
    }
}
