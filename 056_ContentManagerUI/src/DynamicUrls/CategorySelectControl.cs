/*
 * Shows a tree of content, template or app categories, filtered by what the user may view, and
 * checks each attempted selection against the user's create rights. LoadCategories picks the
 * category kind, creates one root node and fills it through one of three recursive loaders. Each
 * loader hides levels the user cannot view and selects the node whose id matches
 * SelectedCategoryId. DataHelper must be assigned before loading or selecting, because every
 * permission check reads its User. Each selection attempt runs the BeforeSelect handler, which may
 * cancel it and reports a message through CategorySelectChangeStatus, an empty one when there is
 * nothing to say.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.Properties;

namespace ContentManager.UI.DynamicUrls
{
    /// <summary> Indicates if the select category has changed. </summary>
    /// <param name="status">
    /// Reason for the status change.
    /// </param>
    public delegate void CategorySelectStatusChangeDelegate(string status);

    /// <summary>
    /// TreeView whose nodes carry their category object in Tag; the root node has no Tag and stands
    /// for the top of the chosen bin.
    /// </summary>
    public class CategorySelectControl : TreeView
    {
        #region Constructors

        /// <summary> 
        /// Create a Category Select TreeView control with default values.
        /// </summary>
        public CategorySelectControl()
        {
            // Creates the components container that Dispose later releases.
            InitializeComponent();
            // Wires the draw and before-select handlers and the one-icon image list at
            // construction, so they apply before any category is loaded.
            LoadIcons();
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Data access to list or find new categories
        /// </summary>
        private IDataProviderHelper _dataHelper;

        /// <summary>
        /// Type of category loaded into the tree
        /// </summary>
        private Type _type;

        /// <summary>
        /// Root node for the tree
        /// </summary>
        private TreeNode _root;

        /// <summary>
        /// Initial category guid to highlight on dialog load
        /// </summary>
        private Guid _selectedcategoryId = Guid.Empty;

        /// <summary>
        /// Container released in Dispose; InitializeComponent creates it empty.
        /// </summary>
        private IContainer components;

        #endregion

        #region Events

        /// <summary> Indicates if the select category has changed. </summary>
        public event CategorySelectStatusChangeDelegate CategorySelectChangeStatus;

        #endregion

        #region Properties

        /// <summary>
        /// Data access helper.
        /// </summary>
        public IDataProviderHelper DataHelper
        {
            get { return _dataHelper; }
            // Assigning a helper loads nothing; LoadCategories must be called afterwards.
            set { _dataHelper = value; }
        }

        /// <summary>
        /// Tree root node.
        /// </summary>
        public TreeNode Root
        {
            // Null until LoadCategories has run.
            get{ return _root;}
        }

        /// <summary>
        /// Selected category guid to focus within the tree.
        /// </summary>
        public Guid SelectedCategoryId
        {
            get { return _selectedcategoryId; }
            // Takes effect only if set before LoadCategories, since it is compared only while
            // nodes are being added; the default Guid.Empty also lets app loading fall back to
            // selecting the root.
            set { _selectedcategoryId = value; }
        }

        #endregion

        #region Class Overrides

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from a finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// This method is called right before the tree selection changes.
        /// </summary>
        /// <param name="sender">Control which invokes the change.</param>
        /// <param name="e">
        /// TreeViewCancelEventArgs containing the tree node attempting to 
        /// be selected.
        /// </param>
        private void CategorySelectControl_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // path names the target in messages; for the root node, whose Tag is null, a fixed
            // root phrase is used instead.
            string path = "";
            string message = "";
            // _type, set by LoadCategories, picks which permission rule applies; with any other
            // value nothing is cancelled and an empty message is raised.
            if (_type == typeof(SignAppCategory))
            {
                SignAppCategory cat = e.Node.Tag as SignAppCategory;
                path = (cat != null) ? cat.Name : "the App bin root";
                // The root's null category is passed straight to the permission check.
                e.Cancel = !PermissionsManager.CanCreateApp(_dataHelper.User, cat, _dataHelper);

                if (e.Cancel)
                {
                    message = "You don't have permission to add apps to " + path + ".";
                }
            }
            else if (_type == typeof(FormatTemplateCategory))
            {
                FormatTemplateCategory category = e.Node.Tag as FormatTemplateCategory;
                path = (category != null) ? category.Name : "the Template bin root";
              
                e.Cancel = !PermissionsManager.CanCreateFormatTemplate(_dataHelper.User, category, _dataHelper);

                if (e.Cancel)
                {
                    message = "You don't have permission to add templates to " + path + ".";
                }
            }
            else if (_type == typeof (ContentCategory))
            {
                ContentCategory category = e.Node.Tag as ContentCategory;
                path = (category != null) ? category.Name : "the Content bin root";

                e.Cancel = !PermissionsManager.CanCreateContent(_dataHelper.User, category, _dataHelper);
               
                if (e.Cancel)
                {
                    message = "You don't have permission to add content to " + path + ".";
                }
                else if(!e.Cancel && category != null)
                {
                    var occurrences = _dataHelper.FindScheduledOccurrences(category);
                    if (occurrences.Any())
                    {
                        // This warning survives only if the scheduling check below does not
                        // cancel; otherwise it is replaced by the refusal text.
                        message = "Changing the category contents will cause all scheduled occurrences to be changed.";
                    }
                    // Cancels if the user lacks schedule permission on any single occurrence; with
                    // no occurrences Any returns false and the selection stands.
                    e.Cancel = occurrences.Any(c => !PermissionsManager.CanScheduleContent(_dataHelper.User, c, _dataHelper));
                    if (e.Cancel)
                    {
                        message = "You don't have permission to add content to the scheduled category " + path + ".";
                    }
                }
            }

            // Raised after every attempt, cancelled or not, so a listener's text is replaced each
            // time and an empty message clears it.
            if (CategorySelectChangeStatus != null)
            {
                CategorySelectChangeStatus(message);
            }

        }

        /// <summary>
        /// This method is called when the tree needs a node to be
        /// painted.  This method determines how the node is displayed.
        /// </summary>
        /// <param name="sender">Control which need's the node drawn.</param>
        /// <param name="e">DrawTreeNodeEventArgs containing the tree node to be drawn.</param>
        private void CategorySelectControl_DrawNode(Object sender, DrawTreeNodeEventArgs e)
        {
            // With owner-drawn text, DrawDefault hands painting back to the system, so nodes look
            // like a standard tree.
            e.DrawDefault = true;
        }

        #endregion

        #region Category Loading

        /// <summary>
        /// Load categories by type
        /// </summary>
        /// <param name="type">Type of category to load.</param>
        public void LoadCategories(Type type)
        {
            if (type == typeof(ContentCategory))
            {
                _type = typeof(ContentCategory);
                // The root gets no Tag, which BeforeSelect and LoadContentCategories read as the
                // top of the bin.
                _root = Nodes.Add("Content");
                // The root starts selected when the user may create content at the top; a later
                // match on SelectedCategoryId wins because it is assigned afterwards.
                if (PermissionsManager.CanCreateContent((Subject)_dataHelper.User, (ContentCategory)null, _dataHelper))
                {
                    SelectedNode = _root;
                }
                // Only viewable categories are kept, sorted by name; this one flat list is passed
                // to every level of LoadContentCategories, so a category whose parent was filtered
                // out never appears.
                var categories = from c in _dataHelper.FindContentCategoryItems()
                                 where PermissionsManager.CanViewLevel(_dataHelper.User, c, _dataHelper)
                                 orderby c.Name
                                 select c;

                LoadContentCategories(_root, categories);
            }
            else if (type == typeof(FormatTemplateCategory))
            {
                _type = typeof(FormatTemplateCategory);
                _root = Nodes.Add("Templates");
                if (PermissionsManager.CanCreateFormatTemplate(_dataHelper.User, null, _dataHelper))
                {
                    SelectedNode = _root;
                }
                // Only this first level is sorted by name; nested children keep the order of their
                // Categories collection.
                var categories = from c in _dataHelper.FindTemplateCategories()
                                 where PermissionsManager.CanViewLevel(_dataHelper.User, c, _dataHelper)
                                 orderby c.Name
                                 select c;
                LoadTemplateCategories(_root, categories);
            }
            else if(type == typeof(SignAppCategory))
            {
                _type = typeof(SignAppCategory);
                _root = Nodes.Add("Apps");
                // Root selection for apps is left to LoadAppCategories, which applies it only when
                // no initial id was given.
                var categories = from c in _dataHelper.FindAppCategories()
                                 where PermissionsManager.CanViewLevel(_dataHelper.User, c, _dataHelper)
                                 orderby c.Name
                                 select c;
                                LoadAppCategories(_root, categories);
                
            }
            // Expands the root so the first level is visible after loading.
            _root.Expand();


        }

        /// <summary>
        /// Adds each app category and, recursively, its viewable children, selecting and expanding
        /// the node that matches _selectedcategoryId.
        /// </summary>
        private void LoadAppCategories(TreeNode root, IEnumerable<SignAppCategory> topLevelCategoryList)
        {
            foreach (SignAppCategory category in topLevelCategoryList)
            {
                TreeNode childNode = root.Nodes.Add(category.Name);
                childNode.Tag = category;
                if (category.UniqueId == _selectedcategoryId)
                {
                    SelectedNode = childNode;
                    SelectedNode.Expand();
                }
                LoadAppCategories(childNode, category.Categories.Where(c => PermissionsManager.CanViewLevel(_dataHelper.User, c, _dataHelper)));
            }
            // Runs at the end of every recursive call, so with no initial id the root ends up
            // selected if the user may create apps at the top; when an id is set, the matching
            // node chosen above is kept.
            if (_selectedcategoryId == Guid.Empty && PermissionsManager.CanCreateApp(_dataHelper.User, null, _dataHelper))
            {
                SelectedNode = _root;
                SelectedNode.Expand();
            }
        }

        /// <summary>
        /// Same walk as the app loader but with no root fallback, because LoadCategories already
        /// selected the template root.
        /// </summary>
        private void LoadTemplateCategories(TreeNode root, IEnumerable<FormatTemplateCategory> topLevelCategoryList)
        {
            foreach (FormatTemplateCategory category in topLevelCategoryList)
            {
                TreeNode childNode = root.Nodes.Add(category.Name);
                childNode.Tag = category;
                if(category.UniqueId == _selectedcategoryId)
                {
                    SelectedNode = childNode;
                    SelectedNode.Expand();
                }
                LoadTemplateCategories(childNode, category.Categories.Where(c => PermissionsManager.CanViewLevel(_dataHelper.User, c, _dataHelper)));
            }
        }

        private void LoadContentCategories(TreeNode root, IEnumerable<ContentCategory> categoryList)
        {
            // Content categories are linked by ParentId rather than nested collections, so each
            // call filters the full list for children of the node being filled.
            ContentCategory folderCategory = root.Tag as ContentCategory;
            Guid parentId = (folderCategory != null) ? folderCategory.UniqueId : Guid.Empty;
            // For example, with A (ParentId Guid.Empty) and B (ParentId equal to A's id), the call
            // on the root adds A, the call on A adds B, and the call on B finds no children and
            // stops.
            IEnumerable<ContentCategory> topLevelCategoryList = categoryList.Where(c => c.ParentId == parentId);
            foreach (ContentCategory category in topLevelCategoryList)
            {
                // Only content nodes get a key, the category id as a string, so they can be looked
                // up by id in a Nodes collection.
                TreeNode childNode = root.Nodes.Add(category.UniqueId.ToString(), category.Name);
                childNode.Tag = category;
                if (category.UniqueId == _selectedcategoryId)
                {
                    SelectedNode = childNode;
                    SelectedNode.Expand();
                }
                LoadContentCategories(childNode, categoryList);

            }
        }

        private void LoadIcons()
        {
            // OwnerDrawText makes DrawNode fire; its handler then restores default drawing.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            DrawNode += CategorySelectControl_DrawNode;
            BeforeSelect += CategorySelectControl_BeforeSelect;
            ShowPlusMinus = true;
            // Keeps the selection highlighted when the tree loses focus, so the chosen category
            // stays visible.
            HideSelection = false;
            // The list holds only the category icon, so every node shows that icon.
            ImageList imageList = new ImageList();
            imageList.Images.Add(Resources.cm_ico_16x16_category);
            ImageList = imageList;
        }
        #endregion
    }
}
