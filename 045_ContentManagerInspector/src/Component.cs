/*
 * Tree node of a report: each component holds child components and its own references. The lists
 * are excluded from XML and exposed through array properties whose setters copy into new lists.
 * AttachReference links a reference back to a reference-free copy of the component.
 * AggregateReferences flattens a whole subtree into one sorted list, which is what
 * ComparisonReport compares.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
    [Serializable]
    public class Component
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public Hierarchy Hierarchy { get; set; }

        public Component()
        {
            Id = String.Empty;
            Name = String.Empty;
            Description = String.Empty;
            Hierarchy = new Hierarchy();
            Components = new List<Component>();
            References = new List<ComponentReference>();
        }

        /// <summary>
        /// Id comes from the node's UniqueId, and Hierarchy from the node's ancestor chain.
        /// </summary>
        public Component(ILevel node)
            : this()
        {
            Id = node.UniqueId.ToString();
            Name = node.Name;
            Hierarchy = Inspector.Hierarchy.FromNode(node);
        }

        public Component(string name)
            : this()
        {
            Name = name;
        }

        [XmlIgnore]
        public List<Component> Components { get; set; }

        /// <summary>
        /// The getter returns a fresh array copy; the setter replaces the list with a copy of the
        /// given array.
        /// </summary>
        [XmlArray("Components")]
        public virtual Component[] SerializableComponents
        {
            get { return new List<Component>(Components).ToArray(); }
            set { Components = new List<Component>(value); }
        }

        [XmlIgnore]
        public List<ComponentReference> References { get; set; }

        [XmlArray("References")]
        public virtual ComponentReference[] SerializableReferences
        {
            get { return new List<ComponentReference>(References).ToArray(); }
            set { References = new List<ComponentReference>(value); }
        }

        public void AttachReferences(List<ComponentReference> references)
        {
            foreach (var reference in references)
            {
                AttachReference(reference, true);
            }
        }

        /// <summary>
        /// ParentComponent is set to a clone without references, so the reference carries only the
        /// component's identity, not its reference list. The hierarchy is cloned so later changes
        /// to this component's hierarchy do not reach the reference.
        /// </summary>
        public void AttachReference(ComponentReference reference, bool withHierarchy = true)
        {
            reference.ParentComponent = Clone(false);
            if (withHierarchy)
            {
                reference.Hierarchy = Hierarchy.Clone();
            }
            References.Add(reference);
        }

        public void AttachReferences(List<ComponentReference> references, bool withHierarchy)
        {
            foreach (var reference in references)
            {
                AttachReference(reference, withHierarchy);
            }
        }

        /// <summary>
        /// The result is sorted by ComparisonDetails, then ReferenceContext, Context and Location.
        /// </summary>
        public List<ComponentReference> AggregateReferences()
        {
            var references = new List<ComponentReference>();
            AggregateReferences(this, references);
            references.Sort(new ComponentReference.ComponentReferenceSortComparer());
            return references;
        }

        /// <summary>
        /// Depth first: a component's own references come before those of its children. A leaf adds
        /// its references directly, which gives the same result as recursing into it.
        /// </summary>
        private void AggregateReferences(Component parent, List<ComponentReference> references)
        {
            references.AddRange(parent.References);
            foreach (var component in parent.Components)
            {
                if (component.Components.Count > 0)
                {
                    AggregateReferences(component, references);
                }
                else
                {
                    references.AddRange(component.References);
                }
            }
        }

        /// <summary>
        /// The clone gets an empty Components list and a new empty Hierarchy from the default
        /// constructor, not the source's. Included references are cloned and attached one by one.
        /// </summary>
        public Component Clone(bool includeReferences)
        {
            var clone = new Component
            {
                Id = Id,
                Name = Name,
                Description = Description,
                References = new List<ComponentReference>()
            };
            if (includeReferences)
            {
                foreach (var reference in References)
                {
                    clone.AttachReference(reference.Clone());
                }
            }
            return clone;
        }

        public class ComponentSortComparer : IComparer<Component>
        {
            #region IComparer<Component> Members

            public int Compare(Component x, Component y)
            {
                // Null names sort before any other name.
                return string.Compare(x.Name, y.Name);
            }

            #endregion
        }
    }
}
