/*
 * Holds the shared state and contract of a category node in a tree of externally referenced
 * levels. Derived classes supply descendant enumeration, lookup by Guid and the add and delete
 * steps used for a move, while this class keeps the creation time and description. MatchesChildren
 * compares two categories by the set of their nodes' UniqueIds, and Assign copies the two local
 * fields after the base copy. The XmlInclude attributes let XmlSerializer handle the two listed
 * derived types wherever a value is typed as CategoryBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel
{
    [XmlInclude(typeof(FormatTemplateCategory)),
        XmlInclude(typeof(SignAppCategory))]
    public abstract class CategoryBase : ExternallyReferencedLevel, ICategoryChild
    {
        private DateTime? _creationTime;

        private string _description;

        public abstract IEnumerable<CategoryBase> DescendantCategories
        { get; }
 
        public abstract IEnumerable<ExternallyReferencedLevel> DescendantItems
        { get; }

        /// <summary>
        /// The setter writes the field directly, so unlike Description a change here does not go
        /// through ProcessChange.
        /// </summary>
        public virtual DateTime? CreationTime
        {
            get
            {
                return _creationTime;
            }

            set
            {
                _creationTime = value;
            }
        }

        /// <summary>
        /// Always true for a category, whatever the parent id holds.
        /// </summary>
        public override bool ParentIdSpecified
        {
            get
            {
                return true;
            }
        }

        [ExternalProperty("property_description", 3)]
        public virtual string Description
        {
            get
            {
                return _description;
            }

            set
            {
                ProcessChange(ref _description, value, "Description");
            }
        }

        /// <summary>
        /// Order and duplicates don't matter here: nodes with ids {A, B, A} match nodes with ids
        /// {B, A}. A non-category argument gives false even when its nodes are equal.
        /// </summary>
        public override bool MatchesChildren(ExternallyReferencedLevel other)
        {
            bool result = false;

            if (other is CategoryBase)
            {
                var me = new HashSet<Guid>(Nodes.Select(x => x.UniqueId));
                var them = new HashSet<Guid>(other.Nodes.Select(x => x.UniqueId));

                result = me.SetEquals(them);
            }

            return result;
        }

        /// <summary>
        /// The getter comes from the base, but the setter goes through SetNewNonRecursive rather
        /// than base.IsNew; XmlIgnore keeps it out of XML.
        /// </summary>
        [XmlIgnore]
        public override bool IsNew
        {
            get
            {
                return base.IsNew;
            }
            set
            {
                this.SetNewNonRecursive(value);
            }
        }

        public abstract bool AddItemForMove(ExternallyReferencedLevel item);

        public abstract bool AddCategoryForMove(CategoryBase category);

        public abstract void DeleteItemForMove(ExternallyReferencedLevel item);

        public abstract void DeleteCategoryForMove(CategoryBase category);

        public abstract CategoryBase FindDescendantCategory(Guid id);

        public abstract ExternallyReferencedLevel FindItem(Guid id);

        /// <summary>
        /// Base state is copied first. The cast throws InvalidCastException for a source that isn't
        /// a CategoryBase, and passing the same instance does nothing.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var that = (CategoryBase)source;

                CreationTime = that.CreationTime;

                Description = that.Description;
            }
        }

        protected override string DefaultName()
        {
            return string.Empty;
        }

        protected virtual string ItemPropertyName
        {
            get
            {
                return string.Empty;
            }
        }

        protected virtual string CategoryPropertyName
        {
            get
            {
                return "Categories";
            }
        }
    }
}
