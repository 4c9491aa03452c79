using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static Logging;

// ReSharper disable once CheckNamespace
namespace ContentManager.DataModel.Apps
{
    /// <summary>
    /// Corresponds to the <see cref="CategoryTreeType.SignApp"/> category tree.
    /// </summary>
    public class SignAppCategory : CategoryBase, IWorkflowConfigurationSource
    {
        #region field(s)

        /// <summary>
        /// Holds the workflow configuration set on this category. A null or blank value makes
        /// IsWorkflowConfigurationInUse treat the category as using the default, so the search
        /// continues into it.
        /// </summary>
        private string _workflowConfiguration;

        /// <summary>
        /// Sign apps that are subordinate items of this category.
        /// </summary>
        private ICollection<SignApp> _apps = new HashSet<SignApp>();

        /// <summary>
        /// Sign app categories that are subordinate categories of this category.
        /// </summary>
        private ICollection<SignAppCategory> _categories = new HashSet<SignAppCategory>();

        #endregion // field(s)

        #region public properties

        #region Item collections

        /// <summary>
        /// Sign apps that are subordinate items of this category.  Used for OUTGOING Serialization, Cannot IncomingSerialize because substituted class must
        /// use a different name for xml serialization of the collection
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<SignApp> Apps
        {
            get { return this._apps; }

            // Goes through ReplaceMineWithTheirs and keeps the existing set instance, unlike
            // SerializableApps and DbSerializableApps, which swap the instance.
            protected internal set { this.ReplaceMineWithTheirs(this._apps, value); }
        }

        /// <summary>
        /// The XML name "Apps" is kept on this array property because the Apps enumerable is
        /// XmlIgnore. Incoming XML reaches the category only through this setter.
        /// </summary>
        [XmlArray("Apps")]
        public virtual SignApp[] SerializableApps
        {
            // A snapshot array. Changing the returned array does not change the category.
            get { return Apps.ToArray(); }
            // Replaces the set outright, with no change notification. A duplicate app in the
            // incoming array collapses to one entry under the set's equality.
            set { this._apps = new HashSet<SignApp>(value); }
        }

        // Used internally for DB serialization.
        [XmlIgnore]
        public virtual ICollection<SignApp> DbSerializableApps
        {
            // Exposes the live collection. Adding to it bypasses AddApp and its change tracking.
            get { return _apps; }
            set { _apps = value; }
        }

        /// <summary>
        /// Lazy and recursive. Each enumeration walks the tree again, so changes made since the
        /// last walk are seen.
        /// </summary>
        public virtual IEnumerable<SignApp> DescendantApps
        {
            get { return ScanItems(); }
        }

        #endregion // Item collections

        /// <summary>
        /// Add a sign app to this category.
        /// </summary>
        /// <param name="app">The sign app to add.</param>
        /// <returns>True if the sign app is added, false if it isn't.</returns>
        public virtual bool AddApp(SignApp app)
        {
            // Returns false when the app is not added. The exact conditions are decided by
            // AddToSet.
            return AddToSet(app, this._apps, this.ItemPropertyName);
        }

        public override bool AddItemForMove(ExternallyReferencedLevel item)
        {
            // Any item that is not a SignApp is refused, returning false without touching the set.
            return (item is SignApp signApp) && AddAppForMove(signApp);
        }

        /// <summary>
        /// Add a sign app to this category for move processing.
        /// </summary>
        /// <param name="app">The sign app to add.</param>
        /// <returns>True if the sign app is added, false if it isn't.</returns>
        public virtual bool AddAppForMove(SignApp app)
        {
            return AddToSetForMove(app, this._apps, this.ItemPropertyName);
        }

        /// <summary>
        /// Delete a sign app from this category.
        /// </summary>
        /// <param name="app">The sign app to delete.</param>
        public virtual void DeleteApp(SignApp app)
        {
            Delete(app, this._apps, this.ItemPropertyName);
        }

        public override void DeleteItemForMove(ExternallyReferencedLevel item)
        {
            // Items of other types are silently ignored.
            if (item is SignApp signApp)
            {
                DeleteAppForMove(signApp);
            }
        }

        /// <summary>
        /// Delete a sign app from this category - NOT COMMITTED.
        /// </summary>
        /// <param name="app">The sign app to delete.</param>
        public virtual void DeleteAppForMove(SignApp app)
        {
            DeleteForMove(app, this._apps, this.ItemPropertyName);
        }

        /// <summary>
        /// Add a category to this category.
        /// </summary>
        /// <param name="category">The category to add.</param>
        /// <returns>True if the category is added, false if it isn't.</returns>
        public virtual bool AddCategory(SignAppCategory category)
        {
            return AddToSet(category, this._categories, this.CategoryPropertyName);
        }

        public override bool AddCategoryForMove(CategoryBase category)
        {
            // Short-circuits, so a category of another tree type is refused and nothing is added.
            return (category is SignAppCategory signAppCategory)
                   && AddToSetForMove(signAppCategory, this._categories, this.CategoryPropertyName);
        }

        /// <summary>
        /// Delete a category from this category.
        /// </summary>
        /// <param name="category">The category to delete.</param>
        public virtual void DeleteCategory(SignAppCategory category)
        {
            Delete(category, this._categories, this.CategoryPropertyName);
        }

        public override void DeleteCategoryForMove(CategoryBase category)
        {
            if (category is SignAppCategory signAppCategory)
            {
                DeleteForMove(signAppCategory, this._categories, this.CategoryPropertyName);
            }
        }

        public override ExternallyReferencedLevel FindItem(Guid id)
        {
            // Bridges the base-class lookup to the typed search, so callers through CategoryBase
            // get the same result as FindApp.
            return FindApp(id);
        }

        /// <summary>
        /// Find the sign app with the given unique identifier if it is contained in this category or any of 
        /// its descendant categories.
        /// </summary>
        /// <param name="id">Unique identifier of the app to find.</param>
        /// <returns>The sign app with the given id, or null if no sign app was found.</returns>
        public virtual SignApp FindApp(Guid id)
        {
            // Direct children are checked first. The descendant search runs only when no direct
            // app matches, and a result of another type becomes null through the as cast.
            return Apps.FirstOrDefault(x => x.UniqueId == id) ?? FindDescendentItem(id) as SignApp;
        }

        public override CategoryBase FindDescendantCategory(Guid id)
        {
            return FindCategory(id);
        }

        /// <summary>
        /// Find the category with the given unique identifier if it is contained in this category.
        /// </summary>
        /// <param name="id">The unique identifier of the category to search for.</param>
        /// <returns>The category with the given unique identifier, or null if no category is found.</returns>
        public virtual SignAppCategory FindCategory(Guid id)
        {
            // Same two-step search as FindApp: direct subcategories first, then
            // FindDescendentItem, whose result is null unless it is a SignAppCategory.
            return Categories.FirstOrDefault(x => x.UniqueId == id) ?? FindDescendentItem(id) as SignAppCategory;
        }

        /// <summary>
        /// Sign app categories that are subordinate categories of this category.  Used for OUTGOING Serialization, Cannot IncomingSerialize because substituted class must
        /// use a different name for xml serialization of the collection
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<SignAppCategory> Categories
        {
            get { return this._categories; }

            protected internal set { this.ReplaceMineWithTheirs(this._categories, value); }
        }

        [XmlArray("Categories")]
        public virtual SignAppCategory[] SerializableCategories
        {
            get { return Categories.ToArray(); }
            // Same rule as SerializableApps: the set is replaced without notification and
            // duplicates collapse.
            set { this._categories = new HashSet<SignAppCategory>(value); }
        }

        [XmlIgnore]
        public virtual ICollection<SignAppCategory> DbSerializableCategories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        /// <inheritdoc />
        public virtual string WorkflowConfiguration
        {
            get { return _workflowConfiguration; }
            // Routed through ProcessChange so the change is tracked under "Workflow
            // configuration".
            set { ProcessChange(ref _workflowConfiguration, value, "Workflow configuration"); }
        }

        #endregion //public properties

        #region public methods

        public override void AddChildLevel(ILevel child)
        {
            if (child is SignAppCategory childCategory)
            {
                AddCategory(childCategory);
            }
            else if (child is SignApp childItem)
            {
                AddApp(childItem);
            }
        }

        /// <summary>
        /// The sibling position is ignored because the children are kept in unordered sets.
        /// </summary>
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            AddChildLevel(child);
        }

        /// <summary>
        /// The index is ignored for the same reason: sets keep no order.
        /// </summary>
        public override void AddChildLevel(ILevel child, int index)
        {
            AddChildLevel(child);
        }

        public override void DeleteChildLevel(ILevel child)
        {
            // Children of other types are ignored, so deleting an unknown level does nothing.
            if (child is SignAppCategory childCategory)
            {
                DeleteCategory(childCategory);
            }

            else if (child is SignApp childItem)
            {
                DeleteApp(childItem);
            }
        }

        public override void ReplaceChildLevel(ILevel child)
        {
            // Two separate checks rather than else-if. A child matching neither type is ignored.
            if (child is SignAppCategory categoryChild)
            {
                this.ReplaceInSet(categoryChild, this._categories, this.CategoryPropertyName);
            }

            if (child is SignApp itemChild)
            {
                this.ReplaceInSet(itemChild, this._apps, this.ItemPropertyName);
            }
        }

        [XmlIgnore]
        public override IList<ILevel> Nodes
        {
            get
            {
                // Apps are listed before categories. Within each group the order is whatever the
                // set enumerates.
                List<ILevel> children = new List<ILevel>();
                foreach (var child in Apps)
                {
                    children.Add(child);
                }

                foreach (var child in Categories)
                {
                    children.Add(child);
                }

                // Read-only wrapper over a fresh list, so callers cannot add or remove children
                // through Nodes.
                return children.AsReadOnly();
            }
        }

        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                // The base state is assigned before the collections.
                base.Assign(source);
                var sourceSignAppCategory = (SignAppCategory) source;
                // With Cloning, the children are copied. Without it, the source's objects are
                // handed to ReplaceMineWithTheirs.
                Apps = Cloning ? CloneEnumerable(sourceSignAppCategory.Apps) : sourceSignAppCategory.Apps;
                Categories = Cloning ? CloneEnumerable(sourceSignAppCategory.Categories) : sourceSignAppCategory.Categories;
                WorkflowConfiguration = sourceSignAppCategory.WorkflowConfiguration;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from the base dependents so persistence also covers this category's
                // direct apps and subcategories.
                var result = new List<ILevel>(base.DependentPersistentItems);
                result.AddRange(Apps);
                result.AddRange(Categories);

                return result;
            }
        }

        /// <summary>
        /// The change-tracking name used for app set edits, matching the serialized "Apps" element.
        /// </summary>
        protected override string ItemPropertyName
        {
            get { return "Apps"; }
        }

        public override IEnumerable<CategoryBase> DescendantCategories
        {
            get { return ScanCategories(); }
        }

        public override IEnumerable<ExternallyReferencedLevel> DescendantItems
        {
            get { return DescendantApps; }
        }

        /// <summary>
        /// True when a direct app uses the given configuration, or when a subcategory with a blank
        /// configuration does so at any depth.
        /// </summary>
        public virtual bool IsWorkflowConfigurationInUse(string workflowConfiguration)
        {
            var isConfigurationInUse = false;

            foreach (var app in Apps)
            {
                _ = app.Configuration;
                var appWorkflowConfiguration = app.Configuration.WorkflowConfiguration();

                if (appWorkflowConfiguration == workflowConfiguration)
                {
                    isConfigurationInUse = true;
                    break;
                }
            }

            if (!isConfigurationInUse)
            {
                // Only subcategories without their own configuration are searched. A subcategory
                // with its own value is skipped, along with its whole subtree.
                var categoriesWithDefaultConfiguration = Categories.Where(category => string.IsNullOrWhiteSpace(category.WorkflowConfiguration));
                
                foreach (var category in categoriesWithDefaultConfiguration)
                {
                    isConfigurationInUse = category.IsWorkflowConfigurationInUse(workflowConfiguration);

                    if (isConfigurationInUse)
                    {
                        break;
                    }
                }
            }

            return isConfigurationInUse;
        }
        #endregion //public methods

        #region private methods

        /// <summary>
        /// Depth-first: this category's apps first, then each subcategory's apps in turn.
        /// </summary>
        private IEnumerable<SignApp> ScanItems()
        {
            foreach (var childItem in Apps)
            {
                yield return childItem;
            }

            foreach (var childCat in Categories)
            {
                foreach (var descItem in childCat.ScanItems())
                {
                    yield return descItem;
                }
            }

        }

        /// <summary>
        /// Pre-order: each subcategory is yielded before its own descendants.
        /// </summary>
        private IEnumerable<SignAppCategory> ScanCategories()
        {
            foreach (var catCategory in Categories)
            {
                yield return catCategory;
                foreach (var descCat in catCategory.ScanCategories())
                {
                    yield return descCat;
                }
            }

        }
        #endregion // private methods
    }
}
