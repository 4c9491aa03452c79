using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Utilities
{
    /// <summary>
    /// A binding list a DataGridView can sort: clicking a column header sorts the items on that property, ascending
    /// or descending (values compared as IComparable, nulls first).
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        bool _isSorted;
        PropertyDescriptor _sortProperty;
        ListSortDirection _sortDirection;

        public SortableBindingList()
        {
        }

        public SortableBindingList(IList<T> items) : base(items)
        {
        }

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => _isSorted;

        protected override PropertyDescriptor SortPropertyCore => _sortProperty;

        protected override ListSortDirection SortDirectionCore => _sortDirection;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var items = Items as List<T>;
            if (items == null)
                return;
            Comparison<T> compare = (x, y) => Compare(prop.GetValue(x), prop.GetValue(y));
            var sorted = items.OrderBy(x => x, Comparer<T>.Create(direction == ListSortDirection.Ascending
                ? compare : (x, y) => compare(y, x))).ToList();
            items.Clear();
            items.AddRange(sorted);
            _sortProperty = prop;
            _sortDirection = direction;
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            _isSorted = false;
            _sortProperty = null;
        }

        static int Compare(object left, object right)
        {
            if (left == null)
                return right == null ? 0 : -1;
            if (right == null)
                return 1;
            if (left is IComparable comparable && left.GetType() == right.GetType())
                return comparable.CompareTo(right);
            return string.Compare(left.ToString(), right.ToString(), StringComparison.CurrentCulture);
        }
    }
}
