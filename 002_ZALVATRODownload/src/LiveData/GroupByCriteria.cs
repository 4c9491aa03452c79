/*
 * An ordered list of group-by criteria. Null criteria are rejected when added. FieldNames reports
 * the plain field names that the criteria refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.LiveData
{
    public class GroupByCriteria
    {
        private readonly List<GroupByCriterion> _items = new List<GroupByCriterion>();
        internal IEnumerable<GroupByCriterion> Items => _items;

        public void Clear()
        {
            _items.Clear();
        }
        internal void Add(GroupByCriterion criterion)
        {
            if (criterion == null)
            {
                throw new ArgumentNullException(nameof(criterion));
            }
            _items.Add(criterion);
        }

        public bool HasItems => _items.Any();
        public int Count => _items.Count;

        /// <summary>
        /// Builds a new list on each read. Only GroupByField items and syntax components that wrap
        /// a FieldExpression contribute, so the list can be shorter than Count.
        /// </summary>
        public IList<string> FieldNames
        {
            get
            {
                var result = new List<string>();
                foreach (var item in _items)
                {
                    if (item is GroupByField groupByField)
                    {
                        result.Add(groupByField.FieldName);
                    }
                    else if (item is GroupBySyntaxComponent syntax &&
                             syntax.Component is FieldExpression fieldExpression)
                    {
                        result.Add(fieldExpression.FieldName);
                    }
                }

                return result;
            }
        }

    }
}
