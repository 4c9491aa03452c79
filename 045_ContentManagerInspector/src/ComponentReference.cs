/*
 * One occurrence of a content item within a component, described by context fields and a hierarchy
 * path. ComparisonReport uses its two similarity tests to pair references across reports, uses
 * Matches to tell whether paired ones are identical, and works on clones.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.Inspector
{
    [Serializable]
    public class ComponentReference
    {
        private string _context;

        public ComponentReference()
        {
            ReferenceContext = String.Empty;
            PrimaryLocationContext = ContextType.Unknown;
            SecondaryLocationContext = String.Empty;
            ContextDetails = string.Empty;
            ComparisonDetails = string.Empty;
            Hierarchy = new Hierarchy();
            Tag = null;
        }

        public Guid ContentUniqueId { get; set; }

        public string ReferenceContext { get; set; }
        public ContextType PrimaryLocationContext { get; set; }
        public string SecondaryLocationContext { get; set; }
        public string ContextDetails { get; set; }
        public string ComparisonDetails { get; set; }
        public Hierarchy Hierarchy { get; set; }
        /// <summary>
        /// Tag and ParentComponent are excluded from XML, so they are not restored on
        /// deserialization. IsSimilarContext and Clone both read ParentComponent.
        /// </summary>
        [XmlIgnore] public object Tag { get; set; }
        [XmlIgnore] public Component ParentComponent { get; set; }

        public string Context
        {
            // For example, PrimaryLocationContext Content with SecondaryLocationContext "Url"
            // gives "Content Url".
            get { return PrimaryLocationContext + " " + SecondaryLocationContext; }
            set { _context = value; }
        }

        public string Location
        {
            get
            {
                if (Hierarchy != null)
                {
                    return Hierarchy.BreadCrumbs;
                }
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return String.Format("{0}{1}{1}{2}", Hierarchy, Environment.NewLine, ContextDetails);
        }

        /// <summary>
        /// Apples-to-apples test: same content id and the same context.
        /// </summary>
        public bool IsSimilar(ComponentReference reference)
        {
            return ContentUniqueId.Equals(reference.ContentUniqueId) && IsSimilarContext(reference);
        }

        /// <summary>
        /// Compares paths after removing each side's root prefix; the content id is ignored.
        /// Example: [P1, Zone, Item] under root [P1] and [P2, Zone, Item] under root [P2] both
        /// reduce to "Zone --&gt; Item", so they count as similar.
        /// </summary>
        public bool IsSimilar(ComponentReference reference, Hierarchy thisRelativeHierarchy, Hierarchy referenceRelativeHierarchy)
        {
            return IsSimilarContext(reference) &&
                Hierarchy.RelativeHierarchy(thisRelativeHierarchy).BreadCrumbs
                    .Equals(reference.Hierarchy.RelativeHierarchy(referenceRelativeHierarchy).BreadCrumbs);
        }

        /// <summary>
        /// All four fields must be equal by string or enum equality, including the parent
        /// component's name.
        /// </summary>
        private bool IsSimilarContext(ComponentReference reference)
        {
            if (ParentComponent.Name.Equals(reference.ParentComponent.Name) &&
                ReferenceContext.Equals(reference.ReferenceContext) &&
                PrimaryLocationContext.Equals(reference.PrimaryLocationContext) &&
                SecondaryLocationContext.Equals(reference.SecondaryLocationContext))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Paired references count as identical when their ContextDetails are equal.
        /// </summary>
        public bool Matches(ComponentReference reference)
        {
            return ContextDetails.Equals(reference.ContextDetails);
        }

        /// <summary>
        /// ComparisonDetails and Tag are not copied; ComparisonReport sets ComparisonDetails on the
        /// clone afterwards.
        /// </summary>
        public ComponentReference Clone()
        {
            return new ComponentReference
            {
                ContentUniqueId = ContentUniqueId,
                ParentComponent = ParentComponent.Clone(false),
                ReferenceContext = ReferenceContext,
                PrimaryLocationContext = PrimaryLocationContext,
                SecondaryLocationContext = SecondaryLocationContext,
                Hierarchy = Hierarchy.Clone(),
                ContextDetails = ContextDetails
            };
        }

        public class ComponentReferenceSortComparer : IComparer<ComponentReference>
        {
            #region IComparer<ComponentReference> Members

            /// <summary>
            /// Each key is used only when all earlier keys are equal.
            /// </summary>
            public int Compare(ComponentReference x, ComponentReference y)
            {
                int ret;
                ret = String.Compare(x.ComparisonDetails, y.ComparisonDetails);
                if (ret == 0)
                {
                    ret = String.Compare(x.ReferenceContext, y.ReferenceContext);
                    if (ret == 0)
                    {
                        ret = String.Compare(x.Context, y.Context);
                        if (ret == 0)
                        {
                            ret = String.Compare(x.Location, y.Location);
                        }
                    }
                }
                return ret;
            }

            #endregion
        }
    }
}
