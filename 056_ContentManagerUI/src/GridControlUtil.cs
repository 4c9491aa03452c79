/*
 * Drag-and-drop helpers for template and app grids, plus a handler that updates a docked pane's
 * title. TemplateOrAppGridDragOver and TemplateOrAppGridItemsMoved both start from
 * GetDropTargetCategory, which hit-tests the mouse position through the controller and resolves
 * the node under it to a category: either the node itself or the parent of an item. DragOver then
 * sets the allowed drop effect from permissions and tree ancestry. ItemsMoved returns the target
 * category with the dragged levels that are not already in it. All mapping between grid nodes and
 * ids goes through the controller's TryGetKey, TryGetValue and LevelFromNode.
 */
using System;
using System.Windows.Forms;
using ContentManager.DataModel.Security;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.Util;
using ZalvaTro.Base;
using Infragistics.Win.UltraWinDock;
using ContentManager.UI.TreeGrid;

namespace ContentManager.UI
{
    /// <summary>
    /// Holds no state; every method works only on its arguments.
    /// </summary>
    public static class GridControlUtil
    {
        /// <summary>
        /// Sets e.Effect during a drag. The effect starts as Scroll, Copy and Move together. It
        /// drops to None when the user may not create apps or templates in the resolved category.
        /// It becomes Move alone once the dragged data resolves to a node, unless the drop would
        /// put a node back into its own parent or into its own subtree. If the data does not
        /// resolve to a node, the initial combined effect stays.
        /// </summary>
        public static void TemplateOrAppGridDragOver(System.Windows.Forms.DragEventArgs e, GridControllerBase controller, Func<Guid, CategoryBase> findCategoryFunction, Func<Guid, Content> findItemFunction)
        {
            var dh = controller.DataProviderService;
            CategoryBase category = GetDropTargetCategory(e, controller, findCategoryFunction, findItemFunction);

            e.Effect = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move;

            ITreeGridNode tgTarget=null;

            if (category != null)
            {
                // We have an explicit category. The mouse (e.X, e.Y) may be anywhere in the grid
                controller.TryGetValue(category.UniqueId, out tgTarget);
            }
            else
            {
                // We allow select one level up when the mouse indicates an item
                var p = new System.Drawing.Point(e.X, e.Y);
                tgTarget = controller.DragDropHitTest(p);

                // When GetDropTargetCategory found nothing, the node under the mouse is looked up
                // directly, so hovering over a template or app means dropping into its category.
                if (tgTarget != null && controller.TryGetKey(tgTarget, out Guid key) && Guid.Empty != key)
                {
                    var level = dh.Find(key);
                    if (level is CategoryBase || level is FormatTemplate || level is ContentManager.DataModel.Apps.SignApp)
                    {
                        // A category is used as is. A FormatTemplate or SignApp is replaced by its
                        // Parent, and the cast throws InvalidCastException if that parent is not a
                        // CategoryBase.
                        category = level as CategoryBase ?? (CategoryBase)level.Parent;
                    }
                }
            }

            // The same permission check for an explicit category and for one found under the mouse.
            if (category is ContentManager.DataModel.Apps.SignAppCategory && !PermissionsManager.CanCreateApp(dh.User, category as ContentManager.DataModel.Apps.SignAppCategory, dh))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (category is FormatTemplateCategory && !PermissionsManager.CanCreateFormatTemplate(dh.User, category as FormatTemplateCategory, dh))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Rebuilds the dragged node from the drag data; null leaves the effect set above
            // unchanged.
            var tgSelectedNode = controller.TreeGridNodeFactory.CreateFromDataObject(e.Data);
            if (tgSelectedNode != null)
            {
                e.Effect = DragDropEffects.Move; //No one needs copy of templates or apps to the same library

                // Check if the is an ancestor of the selected - moving to a descendant is an error
                foreach (var selectedNode in controller.GetGridSelectedNodes(tgSelectedNode))
                {
                    // Dropping onto a node's current parent would move nothing, so it is refused.
                    if (EqualsHelpers.ObjectEquals(tgTarget, selectedNode.Parent))
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                    if (selectedNode.HasChildren)
                    {
                        // Walks from the target up through its ancestors. p ends as the selected
                        // node if the target lies inside its subtree, otherwise as null.
                        var p = tgTarget;
                        while (p != null)
                        {
                            if (p.Equals(selectedNode))
                            {
                                break;
                            }
                            p = p.Parent;
                        }

                        // Example: when category A is dragged onto its grandchild C, the walk
                        // visits C, B and A and stops at A, so the effect becomes None.
                        if (EqualsHelpers.ObjectEquals(p, selectedNode))
                        {
                            e.Effect = DragDropEffects.None;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the drop target category and the levels to move. It returns null when the
        /// dragged data yields no node, when that node has no level, or when it is the target node
        /// itself. The category may be null when the drop point is not over anything resolvable.
        /// </summary>
        public static Tuple<CategoryBase, IEnumerable<ILevel>> TemplateOrAppGridItemsMoved(System.Windows.Forms.DragEventArgs e, GridControllerBase controller, Func<Guid, CategoryBase> findCategoryFunction, Func<Guid, Content> findItemFunction)
        {
            Tuple<CategoryBase, IEnumerable<ILevel>> result = null;

            CategoryBase targetCategory = GetDropTargetCategory(e, controller, findCategoryFunction, findItemFunction);
            ITreeGridNode tgTarget=null;

            Guid targetCategoryId = Guid.Empty;

            if (targetCategory != null)
            {
                targetCategoryId = targetCategory.UniqueId; controller.TryGetValue(targetCategoryId, out tgTarget);
            }

            var tgSelected = controller.TreeGridNodeFactory.CreateFromDataObject(e.Data);

            if (tgSelected != null && controller.LevelFromNode(tgSelected) != null && !tgSelected.Equals(tgTarget))
            {
                var selectedNodes = controller.GetGridSelectedNodes(tgSelected);

                var levels = new List<ILevel>();

                // scan selected level - do not include the target directly
                foreach (var node in selectedNodes)
                {
                    var level = controller.LevelFromNode(node);
                    // Skips the target category itself and any level whose parent is already the
                    // target, so only real moves are returned; the list can still be empty.
                    if (level != null && level.UniqueId != targetCategoryId && level.Parent != targetCategory)
                    {
                        levels.Add(level);
                    }
                }
                result = new Tuple<CategoryBase, IEnumerable<ILevel>>(targetCategory, levels);
            }
            return result;
        }

        /// <summary>
        /// Returns a category only when something is under the mouse, the dragged node has a level,
        /// the dragged node is not the node under the mouse, and that node has a non-empty key. The
        /// key is tried first as a category, then as an item. For an item with a parent, the
        /// category comes from the parent grid node through LevelFromNode, not from the item's
        /// Parent property.
        /// </summary>
        private static CategoryBase GetDropTargetCategory(System.Windows.Forms.DragEventArgs e, GridControllerBase controller, Func<Guid, CategoryBase> findCategoryFunction, Func<Guid, Content> findItemFunction)
        {
            CategoryBase category = null;

            var p = new System.Drawing.Point(e.X, e.Y);
            var hitTestNode = controller.DragDropHitTest(p);
            if (hitTestNode != null)
            {
                var item= controller.TreeGridNodeFactory.CreateFromDataObject(e.Data);
                if (item != null && controller.LevelFromNode(item) != null && !item.Equals(hitTestNode) && controller.TryGetKey(hitTestNode, out Guid key) && Guid.Empty != key)
                {
                    category = findCategoryFunction(key);
                    if (category == null)
                    {
                        var level = findItemFunction(key);
                        if (level != null && level.Parent is not null)
                        {
                            category = controller.LevelFromNode(hitTestNode.Parent) as CategoryBase;
                        }
                    }
                }
            }
            return category;
        }

        /// <summary>
        /// Climbs the WinForms parent chain from the grid's parent control to the first
        /// DockableWindow and writes the item-count label into its pane text. Nothing happens if no
        /// such window exists or if ParentControl is not a Control.
        /// </summary>
        public static void GridLabelUpdateRequested(object sender, FieldEventArgs<(ITreeGrid grid, int itemCount)> e)
        {
            ITreeGrid gridInfo = e.Value.grid;
            int itemCount = e.Value.itemCount;
            var c = gridInfo.ParentControl as System.Windows.Forms.Control;
            if (c is not null)
            {
                while (c is not null and not DockableWindow)
                {
                    c = c.Parent;
                }

                if (c is DockableWindow dw)
                {
                    dw.Pane.Text = Shared.LevelManager.PaneLabel(itemCount);
                }
            }
        }

    }
}
