/*
 * Helpers for tree-grid nodes. They build display captions for levels, resolve image-list indexes
 * for app icons (decoding and caching manifest icons with overlay variants the first time), walk
 * node trees recursively to collect the ids of expanded or selected nodes, clear highlighting on
 * nodes by id, and fill a category node's column values. The methods share no state; callers pass
 * in the image list, the node maps and the target sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Shared;
using ContentManager.UI.Utilities;
using ContentManager.UI.Properties;
using static Logging;

namespace ContentManager.UI.TreeGrid
{
    internal static class TreeUtil
    {
        /// <summary>
        /// Subscriptions are named after their channel, or after the deployment id when no channel
        /// is set. Scheduled apps get their workflow status appended only when workflow is enabled
        /// and they are not approved. Flash content that is not screen-flush gets " (Unsupported)"
        /// appended. For example, an empty channel id with DeploymentId "X" gives Subscription to
        /// "X".
        /// </summary>
        public static string TreeViewNodeCaption(IDataLookupHelper helper, ILevel level)
        {
            if (helper == null)
                throw new ArgumentNullException(nameof(helper));

            string name;
            // A null Settings object counts as workflow disabled, so apps then fall through to the
            // plain-name branch.
            var workflowEnabled = helper.Settings?.WorkflowEnabled == true;

            if (level is Subscription sub)
            {
                name = "Subscription";
                // An empty channel id means the caption is built from the deployment id; an empty
                // deployment id gives "to empty takeover".
                if (sub.ChannelUniqueId == Guid.Empty)
                {
                    name += string.IsNullOrEmpty(sub.DeploymentId) ? " to empty " + "Takeover".ToLower() : " to \"" + sub.DeploymentId + "\"";
                }
                else
                {
                    var channel = helper.FindChannel(sub.ChannelUniqueId);
                    // A channel id that the lookup cannot resolve produces "to unknown takeover"
                    // instead of throwing.
                    name += channel == null ? " to unknown " + "Takeover".ToLower() : " to \"" + channel.Name + "\"";
                }
            }
            else if (level is ScheduledSignApp app && workflowEnabled)
            {
                var status = app.Configuration.WorkflowStatus;
                name = level.Name;
                if (status != ApprovalStatus.Approved)
                {
                    name = $"{level.Name} - ({app.Configuration.WorkflowStatus})";
                }
            }
            else
            {
                if (level is ScheduledContent sc && sc.Content is FlashContent fc && !fc.IsScreenFlush())
                    name = level.Name + " (Unsupported)";
                else
                    name = level.Name;
            }
            return name;
        }

        /// <summary>
        /// Cache key for decoded icons, derived only from the level name, so apps with the same
        /// Name share one cached icon.
        /// </summary>
        private static string AppIconKey(ILevel app)
        {
            return app.Name + "-icon";
        }

        /// <summary>
        /// Without manifest icon data, this uses the level-based key. Otherwise it looks up the
        /// workflow-specific key and, on a miss, decodes the base64 icon, adds it, and looks it up
        /// again. IndexOfKey returns -1 if no key matches, and that value is passed back unchanged.
        /// </summary>
        public static int ImageIndexForApp(SignApp app, SignAppConfiguration appConfig, ImageList imageList, IDataLookupHelper helper)
        {
            int imageIndex;

            if (app.Manifest == null || string.IsNullOrEmpty(app.Manifest.SmallIconData))
            {
                imageIndex = imageList.Images.IndexOfKey(LevelManager.ImageKeyForLevel(appConfig, helper));
            }
            else
            {
                string key = AppIconKey(app);
                string workflowKey = LevelManager.ImageKeyForWorkflowItem(appConfig, helper, key);
                imageIndex = imageList.Images.IndexOfKey(workflowKey);
                // A negative index means this icon has not been cached yet; after the first
                // successful add, later calls return from the lookup above.
                if (imageIndex < 0)
                {
                    try
                    {
                        Image image;
                        using (var memoryStream = new MemoryStream(Convert.FromBase64String(app.Manifest.SmallIconData)))
                        {
                            image = new Bitmap(memoryStream);
                        }

                        // Icons larger than 16 pixels in either dimension are scaled down, and the
                        // original bitmap is disposed once the replacement exists.
                        if (image.Width > 16 || image.Height > 16)
                        {
                            var old = image;
                            image = UiUtil.OptimizedImageUsingDrawImage(old, 16, 16);
                            old.Dispose();
                        }

                        imageList.Images.Add(key, image);
                        // Adds one overlay variant per suffix alongside the plain icon; the lookup
                        // below then resolves workflowKey against the enlarged list.
                        UiUtil.AddOverlayImageToImageList(key, "-revised", Resources.cm_ico_16x16_overlay_revised, imageList);
                        UiUtil.AddOverlayImageToImageList(key, "-pending", Resources.cm_ico_16x16_overlay_pending, imageList);
                        UiUtil.AddOverlayImageToImageList(key, "-rejected", Resources.cm_ico_16x16_overlay_rejected, imageList);
                        imageIndex = imageList.Images.IndexOfKey(workflowKey);
                    }
                    catch (Exception e)
                    {
                        // Any failure here, such as invalid base64 or unreadable image data, falls
                        // back to the default icon keyed by the level.
                        Logger.Error("MainFormController.AddAppRows: error loading app icon from file. Using default icon.", e);
                        imageIndex = imageList.Images.IndexOfKey(LevelManager.ImageKeyForLevel(app, helper));
                    }
                }
            }

            return imageIndex;
        }

        /// <summary>
        /// Gets IDs of all nodes that are expanded.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="nodeMap">The node map.</param>
        /// <param name="expandedIds">The expanded IDs.</param>
        public static void GetExpanded(IEnumerable<ITreeGridNode> nodes, BidiMap<NodeInfo, ITreeGridNode> nodeMap, ISet<Guid> expandedIds)
        {
            // The walk is depth-first, and children are visited before their parent is checked.
            if (nodes == null || !nodes.Any())
                return;

            foreach (var node in nodes)
            {
                if (node.Items != null)
                {
                    GetExpanded(node.TypedItems, nodeMap, expandedIds);
                }

                NodeInfo info;
                // Only nodes present in the map are recorded; unmapped nodes are skipped, but
                // their children are still visited.
                if (nodeMap.TryGetKey(node, out info) && node.Expanded)
                {
                    expandedIds.Add(info.Id);
                }
            }
        }

        /// <summary>
        /// Gets IDs of all nodes that are expanded or selected.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="nodeMap">The node map.</param>
        /// <param name="expandedIds">The expanded IDs.</param>
        /// <param name="selectedIds">The selected IDs.</param>
        public static void GetExpandedSelected(IEnumerable<ITreeGridNode> nodes, BidiMap<Guid, ITreeGridNode> nodeMap,
            ISet<Guid> expandedIds, ISet<Guid> selectedIds)
        {
            // Either target set may be null to skip collecting that kind of id.
            if (nodes == null || !nodes.Any())
                return;

            foreach (var node in nodes)
            {
                if (node.Items != null)
                {
                    GetExpandedSelected(node.TypedItems, nodeMap, expandedIds, selectedIds);
                }

                Guid id;
                if (nodeMap.TryGetKey(node, out id))
                {
                    if (expandedIds != null && node.Expanded)
                    {
                        expandedIds.Add(id);
                    }

                    if (selectedIds != null && node.Selected)
                    {
                        selectedIds.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the node highlighting of the specified ITreeGrid.
        /// </summary>
        public static void ClearNodeHighlighting(ITreeGrid grid, BidiMap<Guid, ITreeGridNode> nodeMap, ICollection<Guid> newIds)
        {
            // BeginUpdate and EndUpdate bracket the changes; ids with no node in the map are
            // ignored, but they are still cleared from newIds.
            grid.BeginUpdate();
            foreach (var treeGridNode in newIds.Where(x => nodeMap.ContainsKey(x)).Select(x => nodeMap[x]))
            {
                treeGridNode.Highlighted = false;
                treeGridNode.Invalidate();
            }

            newIds.Clear();
            grid.EndUpdate();
        }

        #region CategoryModule

        public static void FillCategoryNode(CategoryBase category, ITreeGridNode node, ITreeGrid grid, IDictionary<string, int> columnMap)
        {
            // The array is sized to the grid's column count, and columns other than Name and
            // Description stay null. columnMap must contain both keys, or the indexer throws.
            var values = new object[grid.ColumnCount];
            values[columnMap["Name"]] = new NameLevelValue(category);
            values[columnMap["Description"]] = category.Description;
            node.Value = values;
            node.Items.Clear(); //remove placeholder child items
        }

        #endregion //CategoryModule
    }
}
