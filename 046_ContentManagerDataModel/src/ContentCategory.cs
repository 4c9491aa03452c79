/*
 * Keeps a category's children in two parallel forms. The inherited Contents map holds string keys
 * to content Guids and is what the remove, match and rebuild methods read. The private
 * ChildContents list holds the resolved Content objects that drive Nodes, approval, dependent
 * items and workflow searches. AddContent writes to both, AddReferencedContent only links an
 * object whose id is already in Contents, and the remove methods drop from both. After loading,
 * UpdateReferences rebuilds the list from the ids. The generic AddChildLevel, DeleteChildLevel and
 * ReplaceChildLevel calls all funnel into these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZalvaTro.Base;
using System.Xml.Serialization;
using ZalvaTro.Contracts;
using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel
{
    public class ContentCategory : Content, IWorkflowConfigurationSource
    {
        private string _workflowConfiguration;

        /// <summary>
        /// A content container that can be added to a playlist, which will resolve to
        /// the specified child content items per the specified timing and selection methods
        /// </summary>
        /// 
        public ContentCategory()
        {
            // Starts empty so every member that walks the list works before UpdateReferences or
            // any add has run.
            ChildContents = new List<Content>();
        }

        public virtual string WorkflowConfiguration { get { return _workflowConfiguration; } set { this.ProcessChange(ref _workflowConfiguration, value, "Workflow configuration"); } }

        /// <summary>
        /// Overridden only to attach XmlIgnore, so XML serialization of a category omits this
        /// property; get and set still go to the base.
        /// </summary>
        [XmlIgnore]
        public override DynamicUrl DynamicUrl { get { return base.DynamicUrl; } set { base.DynamicUrl = value; } }

        /// <summary>
        /// Returns false only for null. Any other item is parented here, recorded through
        /// SetContent under its UniqueId string, and appended to the list if it is not already
        /// there, so adding the same item twice leaves a single list entry.
        /// </summary>
        public virtual bool AddContent(Content content)
        {
            var success = false;
            if (content != null)
            {
                content.Parent = this;
                content.MarkParentChanged();
                SetContent(content.UniqueId.ToString(), content.UniqueId, "Contents", BaseLevel.Changed);
                if (!this.ChildContents.Contains(content))
                    this.ChildContents.Add(content);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Reference a content item that's been previously added to this container
        /// </summary>
        /// <param name="content">Content item to reference</param>
        /// <returns>True if reference made successfully, false otherwise</returns>
        public virtual bool AddReferencedContent(Content content)
        {
            var success = false;
            // The id must already be among the Contents values, for example after an earlier
            // AddContent or a load. Unlike AddContent, this neither writes Contents nor marks
            // anything changed; it only sets Parent and links the object into the list.
            if (content != null && Contents.Values.Contains(content.UniqueId))
            {
                content.Parent = this;
                if (!this.ChildContents.Contains(content))
                    this.ChildContents.Add(content);
                success = true;
            }
            return success;
        }

        public virtual bool RemoveContent(Content content)
        {
            var success = false;
            if (content != null)
            {
                // Removal is keyed on the UniqueId string, the same key AddContent uses. If no
                // such key exists, the method returns false and leaves the list and Parent as they
                // were.
                if (this.Contents.Remove(content.UniqueId.ToString()))
                {
                    if (this.ChildContents.Contains(content))
                        this.ChildContents.Remove(content);
                    content.Parent = null;
                    content.MarkParentChanged();
                    MarkChanged("Contents");
                    success = true;
                }
            }
            return success;
        }

        public virtual bool RemoveContent(Guid contentId)
        {
            var success = false;
            // Uses the same key lookup as the other overload but works from the id alone: matching
            // list entries are dropped by UniqueId, and no child's Parent is cleared or marked.
            if (this.Contents.Remove(contentId.ToString()))
            {
                for (int i = 0; i < this.ChildContents.Count; ++i)
                {
                    if (this.ChildContents[i].UniqueId == contentId)
                    {
                        this.ChildContents.RemoveAt(i);
                    }
                }
                MarkChanged("Contents");
                success = true;
            }
            return success;
        }

        /// <summary>
        /// This and the next two overrides exist only to add XmlIgnore; values still come from and
        /// go to the base.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan Duration { get { return base.Duration; } set { base.Duration = value; } }

        [XmlIgnore]
        public override bool UseExactDuration { get { return base.UseExactDuration; } set { base.UseExactDuration = value; } }

        [XmlIgnore]
        public override string DurationVariableName { get { return base.DurationVariableName; } set { base.DurationVariableName = value; } }

        /// <summary>
        /// Builds a fresh copy of the child list on each read and returns it read-only, so callers
        /// cannot add or remove children through Nodes. The cast holds because the list is created
        /// as a List&lt;ILevel&gt; just above.
        /// </summary>
        public override IList<ILevel> Nodes     
        {
            get
            {
                IList<ILevel> list = new List<ILevel>();
                foreach (Content c in ChildContents)
                {
                    list.Add(c);
                }
                return ((List<ILevel>)list).AsReadOnly();
            }
        }

        [XmlIgnore]
        [ExternalProperty("property_categoryContents")]
        public override IDictionary<string, Guid> Contents { get { return base.Contents; } set { base.Contents = value; } }

        /// <summary>
        /// Base references are resolved first, then the list is rebuilt in the order of the
        /// Contents values. Ids for which FindContent returns null are left out of the list but
        /// stay in Contents.
        /// </summary>
        public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            base.UpdateReferences(data, clearDirty);
            this.ChildContents.Clear();
            foreach(var guid in this.Contents.Values)
            {
                var child = data.FindContent(guid);
                if (child != null)
                {
                    this.ChildContents.Add(child);
                }
            }
        }

        private IList<Content> ChildContents { get; set; }

        public override bool MatchesChildren(ExternallyReferencedLevel other)
        {
            // Two categories match when their Contents maps are equal per DictionaryEquals;
            // anything that is not a ContentCategory never matches, and the resolved lists are not
            // compared.
            bool matches = false;
            var cat = other as ContentCategory;
            if (cat != null)
            {
                matches = EqualsHelpers.DictionaryEquals(Contents, cat.Contents);
            }
            return matches;
        }

        public virtual System.Collections.Generic.IEnumerable<Guid> ChildContentIds
        {
            get
            {
                // Yields only entries whose key is the value's Guid text, ignoring case, which is
                // the shape AddContent stores. For example, key
                // "0f8fad5b-d9cb-469f-a165-70867728950e" holding that same Guid passes, while an
                // entry under any other key is skipped.
                return from pair in Contents
                       where pair.Key.Equals(pair.Value.ToString(), StringComparison.OrdinalIgnoreCase)
                       select pair.Value;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {               
                var list = new List<ILevel>(base.DependentPersistentItems);
                list.AddRange(this.ChildContents);
                return list;
            }
        }

        /// <summary>
        /// The sibling id is not used: a Content child is appended through AddContent, and any
        /// other level type is ignored. The index overload below behaves the same way.
        /// </summary>
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            if (child != null)
            {
                Content c = child as Content;
                if (c != null) AddContent(c);
            }
        }

        public override void AddChildLevel(ILevel child, int index)
        {
            if (child != null)
            {
                Content c = child as Content;
                if (c != null) AddContent(c);
            }
        }

        public override void DeleteChildLevel(ILevel child)
        {
            if (child != null)
            {
                Content c = child as Content;
                if (c != null) RemoveContent(c);
            }
        }

        public override void ReplaceChildLevel(ILevel child)
        {
            Content c = child as Content;
            if (c != null)
            {
                this.Replace(c, ChildContents, string.Empty);
            }
        }

        public override bool IsContainerForScheduledItems { get { return true; } }

        public override System.Collections.Generic.List<AuditEntry> PendingChanges(User user)
        {
            List<AuditEntry> changes = new List<AuditEntry>();
            // Reports at most one entry, for this category's own non-recursive dirty state;
            // changes inside child items are not collected here.
            if (this.IsDirtyNonRecursive)
            {
                changes.Add(new AuditEntry(user, this, this.AuditText));
            }
            return changes;
        }

        public override bool IsNew
        {
            set
            {
                this.SetNewNonRecursive(value);

                // Uses the base items rather than this class's override that appends
                // ChildContents, so child content items keep their own IsNew value.
                var items = base.DependentPersistentItems;
                foreach (var child in items)
                {
                    child.IsNew = value;
                }
            }
        }

        /// <summary>
        /// The getter returns New whatever was set, while the setter still passes the value to the
        /// base; IsOriginalItem below works the same way, always reading true.
        /// </summary>
        public override ApprovalStatus WorkflowStatus 
        {
            get { return ApprovalStatus.New; }
            set { base.WorkflowStatus = value; }
        }
        public override bool IsOriginalItem
        {
            get { return true; }
            set { base.IsOriginalItem = value; }
        }

        public override bool IsApproved
        {
            get
            {
                // An empty category counts as approved; the loop stops at the first child that is
                // not approved.
                var approved = true;
                foreach(var content in this.ChildContents)
                {
                    if (!content.IsApproved)
                    {
                        approved = false;
                        break;
                    }
                }
                return approved;
            }
        }

        /// <summary>
        /// Returns true if this container (or any of its decendants) is configured
        /// with the specified workflow configuration
        /// </summary>
        /// <param name="workflowConfiguration"></param>
        /// <returns>True if anything in the container is configured with the specified workflow, false otherwise</returns>
        public virtual bool IsWorkflowConfigurationInUse(string workflowConfiguration)
        {
            var inUse = false;
            foreach (var child in this.ChildContents)
            {
                // A child category with a blank configuration is searched recursively; a
                // configured category or any other content is compared through
                // WorkflowConfiguration() with plain string equality. For example, asking for "A"
                // returns true when a child is a blank category holding an item configured "A".
                var childAsWC = child as ContentCategory;
                if (childAsWC != null && string.IsNullOrWhiteSpace(childAsWC.WorkflowConfiguration))
                {
                    inUse = childAsWC.IsWorkflowConfigurationInUse(workflowConfiguration);
                    if (inUse)
                        break;
                }
                else if (child.WorkflowConfiguration() == workflowConfiguration)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        public override void Assign(object source)
        {
            // The reference check skips self-assignment. A source that is not a ContentCategory
            // makes the cast throw after base.Assign has already run.
            if (this != source)
            {
                base.Assign(source);

                ContentCategory s = (ContentCategory)source;
                this.WorkflowConfiguration = s.WorkflowConfiguration;
            }
        }
    }
}
