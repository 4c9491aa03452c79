/*
 * Ordered list of node names from the root down to a node, shown as breadcrumbs joined with " -->
 * ". FromNode builds it by walking parents; RelativeHierarchy drops a leading prefix. Items is
 * excluded from XML and the BreadCrumbs setter discards its value, so items are not restored from
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
    [Serializable]
    public class Hierarchy
    {
        private List<string> _items = new List<string>();

        public Hierarchy()
        {
        }

        /// <summary>
        /// Splits on commas with no trimming: "a, b" gives "a" and " b".
        /// </summary>
        public Hierarchy(string csv)
        {
            Items = csv.Split(',').ToList();
        }

        /// <summary>
        /// The prefix test is on breadcrumb strings. Example: [Root, Zone, Item] with parent [Root]
        /// gives a new [Zone, Item]. If the prefix does not match, this same instance is returned
        /// rather than a copy.
        /// </summary>
        public Hierarchy RelativeHierarchy(Hierarchy parentHierarchy)
        {
            if (BreadCrumbs.StartsWith(parentHierarchy.BreadCrumbs))
            {
                var newHierarchy = new Hierarchy();
                newHierarchy.AddRange(Items.GetRange(parentHierarchy.Items.Count,
                    Items.Count - parentHierarchy.Items.Count));
                return newHierarchy;
            }
            return this;
        }

        public static Hierarchy FromNode(ILevel node)
        {
            var hierarchy = new Hierarchy();
            BuildAncestors(node, hierarchy);
            return hierarchy;
        }

        /// <summary>
        /// Names are added leaf first and reversed once the root is reached. Example: Item under
        /// Zone under Root collects [Item, Zone, Root] and ends as [Root, Zone, Item].
        /// </summary>
        private static void BuildAncestors(ILevel node, Hierarchy hierarchy)
        {
            hierarchy._items.Add(node.Name);
            if (node.Parent == null)
            {
                hierarchy._items.Reverse();
                return;
            }

            BuildAncestors(node.Parent, hierarchy);
        }

        [XmlIgnore]
        public List<string> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public void Add(string item)
        {
            _items.Add(item);
        }

        public void AddRange(List<string> items)
        {
            _items.AddRange(items);
        }

        public string BreadCrumbs
        {
            get
            {
                return string.Join(" --> ", Items);
            }
            set
            {
                // Do nothing. Inspector/viewer ignores "BreadCrumbs"
            }
        }

        /// <summary>
        /// Copies the item list, so changes to the clone's list leave the source unchanged.
        /// </summary>
        public Hierarchy Clone()
        {
            var clone = new Hierarchy();
            clone.AddRange(Items);
            return clone;
        }
    }
}
