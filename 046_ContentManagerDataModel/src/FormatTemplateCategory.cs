namespace ContentManager.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using static Logging;

    /// <summary> A format template category. </summary>
    public class FormatTemplateCategory : CategoryBase
    {
        #region ItemTypes Properties

        /// <summary>
        /// Gets a readonly list of the templates in this category
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<FormatTemplate> Templates
        {
            get
            {
                return _templates;
            }
            protected internal set
            {
                // The shared replace helper keeps the same collection instance and tracks the
                // changes.
                ReplaceMineWithTheirs( _templates, value );
            }
        }

        /// <summary>
        /// Gets/sets the array of templates in this category
        /// </summary>
        [XmlArray( "Templates" )]
        public virtual FormatTemplate[] SerializableTemplates
        {
            get
            {
                return Templates.ToArray( );
            }
            set
            {
                // Rebuilding as a HashSet drops duplicate templates from serialized input and
                // records no change. A null array throws ArgumentNullException.
                _templates = new HashSet<FormatTemplate>( value );
            }
        }

        /// <summary>
        /// Gets/sets the collection of templates in this category
        /// </summary>
        [XmlIgnore]
        public virtual ICollection<FormatTemplate> DbSerializableTemplates
        {
            get
            {
                return _templates;
            }
            set
            {
                // The collection is stored as given, so a database layer may put in its own
                // collection type. Later adds and deletes then go into that same instance.
                _templates = value;
            }
        }

        /// <summary>
        /// Gets all templates that are directly or indirectly nested under this category
        /// </summary>
        public virtual IEnumerable<FormatTemplate> DescendantTemplates
        {
            get
            {
                // Lazy and depth-first: direct templates come first, then each child category's
                // templates in turn. The tree is walked again on every enumeration.
                return ScanItems( );
            }
        }

        #endregion

        #region ItemTypes Manipulation Methods

        /// <summary>
        /// Adds an Template to this category, if it's not already in there
        /// </summary>
        /// <param name="template">The Template to add</param>
        /// <returns>True if the Template was added, false if it was already in the category</returns>
        public virtual bool AddTemplate(FormatTemplate template)
        {
            // The set itself rejects duplicates; false means the template was already in this
            // category.
            return AddToSet( template, _templates, ItemPropertyName );
        }

        /// <summary>
        /// Adds a child item for move operations
        /// </summary>
        /// <param name="item">Item to add</param>
        /// <returns>Whether the item was added</returns>
        public override bool AddItemForMove( ExternallyReferencedLevel item )
        {
            FormatTemplate template = item as FormatTemplate;
            // Items that are not templates are refused with false instead of throwing.
            return template != null && AddTemplateForMove( template );
        }

        /// <summary>
        /// Adds a Template to this category, without applying any changes for the item being in a new
        /// category.
        /// </summary>
        /// <param name="template">The item to add</param>
        /// <returns>Whether the item was added</returns>
        public virtual bool AddTemplateForMove( FormatTemplate template )
        {
            return AddToSetForMove( template, _templates, ItemPropertyName );
        }

        /// <summary>
        /// Deletes a template from this category (does nothing if the template isn't in there)
        /// </summary>
        /// <param name="template">The template to delete</param>
        public virtual void DeleteTemplate( FormatTemplate template )
        {
            Delete( template, _templates, ItemPropertyName );
        }

        /// <summary>
        /// Deletes a child item for move operations
        /// </summary>
        /// <param name="item">Item to delete</param>
        public override void DeleteItemForMove( ExternallyReferencedLevel item )
        {
            FormatTemplate template = item as FormatTemplate;
            if (template != null)
            {
                DeleteTemplateForMove( template );
            }
        }

        /// <summary>
        /// Deletes an item from this category, without attempting to change the category of the item.
        /// </summary>
        /// <param name="template">The item to delete</param>
        public virtual void DeleteTemplateForMove( FormatTemplate template )
        {
            DeleteForMove( template, _templates, ItemPropertyName );
        }

        #endregion ItemTypes Manipulation Methods

        #region Category Manipulation Methods

        /// <summary>
        /// Adds a category as a child
        /// </summary>
        /// <param name="category">Category to add</param>
        /// <returns>Whether the category was added</returns>
        public virtual bool AddCategory(FormatTemplateCategory category)
        {
            return AddToSet( category, _categories, CategoryPropertyName );
        }

        /// <summary>
        /// Adds a category as a child for move handling
        /// </summary>
        /// <param name="category">Category to add</param>
        /// <returns>Whether the category was added</returns>
        public override bool AddCategoryForMove(CategoryBase category)
        {
            FormatTemplateCategory cat = category as FormatTemplateCategory;
            return cat != null && AddToSetForMove( cat, _categories, CategoryPropertyName );
        }

        /// <summary>
        /// Deletes a category from this category
        /// </summary>
        /// <param name="category">Category to delete</param>
        public virtual void DeleteCategory(FormatTemplateCategory category)
        {
            Delete( category, _categories, CategoryPropertyName );
        }

        /// <summary>
        /// Deletes a category as a child for move handling
        /// </summary>
        /// <param name="category">Category to delete</param>
        public override void DeleteCategoryForMove(CategoryBase category)
        {
            FormatTemplateCategory cat = category as FormatTemplateCategory;
            if (cat != null)
            {
                DeleteForMove( cat, _categories, CategoryPropertyName );
            }
        }

        #endregion Category Manipulation Methods

        #region Find Methods

        /// <summary>
        /// Recursively searches this category to find the item with the specified id
        /// </summary>
        /// <param name="id">Id to search for</param>
        /// <returns>The item with the specified id</returns>
        public override ExternallyReferencedLevel FindItem(Guid id)
        {
            return FindTemplate( id );
        }

        /// <summary>
        /// Recursively searches this category to find the template with the specified id
        /// </summary>
        /// <param name="id">Id to search for</param>
        /// <returns>The template with the specified id</returns>
        public virtual FormatTemplate FindTemplate(Guid id)
        {
            // Direct children are checked first. Deeper matches come from the base search and give
            // null when the found item is not a FormatTemplate.
            return Templates.FirstOrDefault(x => x.UniqueId == id) ?? FindDescendentItem( id ) as FormatTemplate;
        }

        /// <summary>
        /// Recursively searches this category to find the category with the specified id
        /// </summary>
        /// <param name="id">Id to search for</param>
        /// <returns>The category with the specified id</returns>
        public override CategoryBase FindDescendantCategory(Guid id)
        {
            return FindCategory( id );
        }

        /// <summary>
        /// Recursively searches this category to find the category with the specified id.
        /// </summary>
        /// <param name="id">Id to search for</param>
        /// <returns>The category with the specified id</returns>
        public virtual FormatTemplateCategory FindCategory(Guid id)
        {
            // Same order as FindTemplate: direct child categories first, then the base descendant
            // search cast to this category type.
            return Categories.FirstOrDefault( x => x.UniqueId == id ) ?? FindDescendentItem( id ) as FormatTemplateCategory;
        }

        #endregion Find Methods

        #region Child Category Properties

        /// <summary>
        /// Gets a readonly list of the child categories
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<FormatTemplateCategory> Categories
        {
            get
            {
                return _categories;
            }
            protected internal set
            {
                ReplaceMineWithTheirs( _categories, value );
            }
        }

        /// <summary>
        /// Gets/sets the array of child FormatTemplateCategorys
        /// </summary>
        [XmlArray( "Categories" )]
        public virtual FormatTemplateCategory[] SerializableCategories
        {
            get
            {
                return Categories.ToArray();
            }
            set
            {
                // A HashSet drops duplicate categories. A null array throws ArgumentNullException.
                _categories = new HashSet<FormatTemplateCategory>( value );
            }
        }

        /// <summary>
        /// Gets/sets the collection of child FormatTemplateCategorys
        /// </summary>
        [XmlIgnore]
        public virtual ICollection<FormatTemplateCategory> DbSerializableCategories
        {
            get
            {
                return _categories;
            }
            set
            {
                _categories = value;
            }
        }

        #endregion Category Properties

        #region ILevel Implementation

        /// <summary>Add an child at the end of the list.</summary>
        /// <param name="child">The child to add - must be of the correct type</param>
        public override void AddChildLevel(ILevel child)
        {
            FormatTemplateCategory childAsCat = child as FormatTemplateCategory;
            if (childAsCat != null)
            {
                // Categories are checked first. Children of any other type are silently ignored.
                AddCategory( childAsCat );
            }
            else
            {
                FormatTemplate childAsTemplate = child as FormatTemplate;
                if (childAsTemplate != null)
                {
                    AddTemplate( childAsTemplate );
                }
            }
        }

        /// <summary>Add a ILevel at the specified location.</summary>
        /// <param name="child">The child to add</param>
        /// <param name="nextSiblingId">The Id of the node to insert before, or null to add at the end.</param>
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            // Categories hold unordered sets, so the requested position is ignored and the child
            // is simply added.
            AddChildLevel( child );
        }

        /// <summary>Add a ILevel at the specified location.</summary>
        /// <param name="child">The child to add</param>
        /// <param name="index">The zero-based index to insert this node under this level at.</param>
        public override void AddChildLevel(ILevel child, int index)
        {
            // The index is ignored for the same reason: set membership has no order.
            AddChildLevel( child );
        }

        /// <summary>Delete a ILevel that is a direct child of this node.</summary>
        /// <param name="child">The child to delete</param>
        public override void DeleteChildLevel(ILevel child)
        {
            FormatTemplateCategory childAsCat = child as FormatTemplateCategory;
            if (childAsCat != null)
            {
                DeleteCategory( childAsCat );
            }
            else
            {
                FormatTemplate childAsTemplate = child as FormatTemplate;
                if (childAsTemplate != null)
                {
                    DeleteTemplate( childAsTemplate );
                }
            }
        }

        /// <summary>Replace the specified node in the tree with this node. Will detect location based on unique Id field</summary>
        /// <param name="child">The child to add</param>
        public override void ReplaceChildLevel(ILevel child)
        {
            FormatTemplateCategory childAsCat = child as FormatTemplateCategory;
            if (childAsCat != null)
            {
                ReplaceInSet( childAsCat, _categories, CategoryPropertyName );
            }

            // Both type checks always run, with no else, so a type that is both would be replaced
            // in each set.
            FormatTemplate childAsTemplate = child as FormatTemplate;
            if (childAsTemplate != null)
            {
                ReplaceInSet( childAsTemplate, _templates, ItemPropertyName );
            }
        }

        /// <summary>Get the children in an unmodifiable list</summary>
        /// <returns>The unmodifiable list</returns>
        [XmlIgnore]
        public override IList<ILevel> Nodes
        {
            get
            {
                List<ILevel> retList = new List<ILevel>();
                // Templates come first, then categories. The order within each comes from the set
                // and is not guaranteed.
                foreach (FormatTemplate item in Templates)
                {
                    retList.Add( item );
                }
                foreach (FormatTemplateCategory item in Categories)
                {
                    retList.Add( item );
                }
                return retList.AsReadOnly();
            }
        }

        #endregion

        /// <summary>
        /// Assigns the given source/template to the current category.
        /// </summary>
        /// <param name="source">Source that is to be assigned.</param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                // The base assignment runs first here, the reverse of FormatTemplate.Assign.
                base.Assign( source );
                FormatTemplateCategory category = (FormatTemplateCategory)source;
                // Without cloning, the source's templates are shared objects, merged in through
                // the tracked Templates setter.
                Templates = Cloning ? CloneEnumerable( category.Templates ) : category.Templates;
                Categories = Cloning ? CloneEnumerable( category.Categories ) : category.Categories;
            }
        }

        /// <summary>
        /// Gets the serializable children of this category
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> items = new List<ILevel>( base.DependentPersistentItems );
                // Templates and child categories are persisted along with this category.
                items.AddRange( Templates );
                items.AddRange( Categories );
                return items;
            }
        }

        /// <summary>
        /// The name of the property where the category stores items of the derived category
        /// </summary>
        protected override string ItemPropertyName
        {
            get
            {
                return "Templates";
            }
        }

        /// <summary>
        /// Gets all categories that are directly or indirectly nested under this category
        /// </summary>
        public override IEnumerable<CategoryBase> DescendantCategories
        {
            get
            {
                return ScanCategories( );
            }
        }

        /// <summary>
        /// Gets all items that are directly or indirectly nested under this category
        /// </summary>
        public override IEnumerable<ExternallyReferencedLevel> DescendantItems
        {
            get
            {
                return DescendantTemplates;
            }
        }

        #region Internal Implementation

        private ICollection<FormatTemplate>          _templates = new HashSet<FormatTemplate>( );
        private ICollection<FormatTemplateCategory>  _categories = new HashSet<FormatTemplateCategory>( );

        private IEnumerable<FormatTemplate> ScanItems()
        {
            foreach (FormatTemplate view in Templates)
            {
                yield return view;
            }

            foreach (FormatTemplateCategory feedCategory in Categories)
            {
                foreach (FormatTemplate template in feedCategory.ScanItems())
                {
                    yield return template;
                }
            }
        }

        private IEnumerable<FormatTemplateCategory> ScanCategories()
        {
            foreach (FormatTemplateCategory catCategory in Categories)
            {
                // Pre-order: each category is yielded before its own descendants.
                yield return catCategory;
                foreach (FormatTemplateCategory cat in catCategory.ScanCategories())
                {
                    yield return cat;
                }
            }
        }

        #endregion
    }
}
