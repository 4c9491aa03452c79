/*
 * Maps objects of the content tree (ILevel instances) to a node type, and from that to UI details:
 * tree icon keys, history icons and labels, item-count captions, colors and display names.
 * NodeTypeForLevel is the hub, since NodeInfo, the parent and child rules, FindLevel and
 * ColorByLevel all start from the type it picks. NodeInfo reduces a level to an id, a node type
 * and, for scheduled content, the library item's id, and FindLevel later turns that back into a
 * live object through an IDataLookupHelper. The static constructor fills two private rule tables,
 * which AllowedParent and AllowedChild then only read. Icon keys are plain strings, and workflow
 * items can get a status suffix appended.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ZALVATRO.CmCpWebShared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ContentManager.UI.Shared
{
    /// <summary>
    /// Value key for a tree node; two NodeInfo objects built from different instances of the same
    /// level compare equal, so it can be kept across reloads and resolved again with
    /// LevelManager.FindLevel.
    /// </summary>
    public class NodeInfo
    {
        /// <summary>
        /// Stays Guid.Empty unless the level is a ScheduledContent, so it tells apart two scheduled
        /// entries only by the library item they point to, on top of their own id.
        /// </summary>
        public System.Guid AssociatedId { get; } = Guid.Empty;
        /// <summary>
        /// level must not be null, since UniqueId is read without a check.
        /// </summary>
        public NodeInfo(ILevel level)
        {
            Id = level.UniqueId;
            ObjectType = LevelManager.NodeTypeForLevel(level);
            var x = level as ScheduledContent;
            if (x != null)
            {
                AssociatedId = x.ContentUniqueId;
            }
        }

        public Guid Id { get; }

        public NodeType ObjectType { get; }

        /// <summary>
        /// All three fields take part, so the same Id seen as a different node type, or pointing to
        /// a different library item, is a different node.
        /// </summary>
        public override bool Equals(object obj)
        {
            NodeInfo nodeInfo = obj as NodeInfo;

            if (nodeInfo == null)
            { return false; }

            return nodeInfo.Id == this.Id && nodeInfo.AssociatedId == this.AssociatedId && nodeInfo.ObjectType == this.ObjectType;
        }

        /// <summary>
        /// Built from the same three fields Equals compares, so equal NodeInfo objects always give
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode() + this.AssociatedId.GetHashCode() + this.ObjectType.GetHashCode();
        }

        /// <summary>
        /// The associated id is printed only when set, e.g. "ID: &lt;id&gt;, Type: Level3" for a
        /// machine, with ", Associated ID: &lt;id&gt;" inserted before the type for scheduled
        /// content.
        /// </summary>
        public override string ToString()
        {
            return "ID: " + this.Id.ToString() + (Guid.Empty == this.AssociatedId ? String.Empty : ", Associated ID: " + this.AssociatedId.ToString()) + ", Type: " + this.ObjectType.ToString();
        }
    }

    public static class LevelManager
    {
        /// <summary>
        /// Maps a node type to the combined flag set of node types it may sit under; AllowedParent
        /// reads only this table and AllowedChild reads only the child table, so a rule meant to
        /// hold both ways must be entered in both.
        /// </summary>
        private static readonly Dictionary<NodeType, NodeType> AllowedParents = new Dictionary<NodeType, NodeType>();
        private static readonly Dictionary<NodeType, NodeType> AllowedChildren = new Dictionary<NodeType, NodeType>();

        /// <summary>
        /// Runs once before the class is first used, so both tables are complete before any rule
        /// check reads them. Each value is a bitwise OR of NodeType flags, tested later with a
        /// bitwise AND.
        /// </summary>
        static LevelManager()
        {
            AllowedParents[NodeType.Level1] = NodeType.Level1;
            AllowedChildren[NodeType.Level1] = NodeType.Level1 | NodeType.Level2;

            AllowedParents[NodeType.Level2] = NodeType.Level1 | NodeType.Level2;
            AllowedChildren[NodeType.Level2] = NodeType.Level2 | NodeType.Level3 | NodeType.LevelPlaylist | NodeType.LevelChannel;

            AllowedParents[NodeType.Level3] = NodeType.Level2 | NodeType.Level3;
            AllowedChildren[NodeType.Level3] = NodeType.Level3 | NodeType.Level4 | NodeType.LevelChannel | NodeType.LevelSubscription | NodeType.LevelApp;

            AllowedParents[NodeType.LevelApp] = NodeType.Level3 | NodeType.LevelPlaylist | NodeType.LevelChannel;
            // App nodes and Level6 nodes are leaves: None allows no child type.
            AllowedChildren[NodeType.LevelApp] = NodeType.None;

            AllowedParents[NodeType.Level4] = NodeType.Level3 | NodeType.LevelPlaylist | NodeType.LevelChannel;
            AllowedChildren[NodeType.Level4] = NodeType.LevelRegion;

            AllowedParents[NodeType.LevelRegion] = NodeType.Level4;
            AllowedChildren[NodeType.LevelRegion] = NodeType.Level6 | NodeType.LevelCategory | NodeType.LevelApp;

            AllowedParents[NodeType.Level6] = NodeType.LevelRegion;
            AllowedChildren[NodeType.Level6] = NodeType.None;

            AllowedParents[NodeType.LevelCategory] = NodeType.LevelCategory | NodeType.LevelRegion;
            AllowedChildren[NodeType.LevelCategory] = NodeType.LevelCategory | NodeType.LevelRegion;

            AllowedParents[NodeType.LevelPlaylist] = NodeType.Level2 | NodeType.LevelPlaylist | NodeType.LevelChannel;
            AllowedChildren[NodeType.LevelPlaylist] = NodeType.Level4 | NodeType.LevelPlaylist | NodeType.LevelApp;

            AllowedParents[NodeType.LevelChannel] = NodeType.Level2 | NodeType.Level3 | NodeType.LevelChannel;
            AllowedChildren[NodeType.LevelChannel] = NodeType.Level4 | NodeType.LevelPlaylist | NodeType.LevelChannel | NodeType.LevelApp;

            AllowedParents[NodeType.LevelSubscription] = NodeType.Level3 | NodeType.LevelSubscription;
            AllowedChildren[NodeType.LevelSubscription] = NodeType.LevelSubscription;
        }

        /// <summary>
        /// Looks up the child's type in the parents table and ANDs it with the parent's type. For
        /// example, a FormatTemplate child (Level4) under a Channel (LevelChannel) passes, because
        /// Level4's entry includes LevelChannel. A child type with no entry gets the enum's default
        /// value from TryGetValue.
        /// </summary>
        public static bool AllowedParent(ILevel child, ILevel parent)
        {
            NodeType allowedParentType = NodeType.None;
            AllowedParents.TryGetValue(LevelManager.NodeTypeForLevel(child), out allowedParentType);
            return (allowedParentType & LevelManager.NodeTypeForLevel(parent)) != NodeType.None;
        }

        /// <summary>
        /// Builds a caption such as "News (2 items)". Subcategories and any node that is not an
        /// IWorkflowItem are not counted. When workflow is on, items that have a working copy are
        /// skipped too: three items, one with a working copy, count as 2. A null category gives
        /// "Category (0 items)".
        /// </summary>
        public static string ContentCategoryName(ContentCategory category, bool isWorkflowEnabled)
        {
            int count = 0;
            if (category != null && category.Nodes != null)
            {
                count = category.Nodes.Count(x => x is IWorkflowItem item &&
                                            !(x is ContentCategory) &&
                                            (!isWorkflowEnabled || !WorkflowUtils.HasWorkingCopy(item)));
            }
            return LevelManager.ItemCountLabel(category?.Name ?? "Category", count);
        }

        /// <summary>
        /// Unlike ContentCategoryName, category must not be null. It counts every direct node that
        /// is not itself a category, and a null Nodes list counts as 0.
        /// </summary>
        public static string GeneralCategoryName(CategoryBase category)
        {
            int count = category.Nodes?.Count(x => !(x is CategoryBase)) ?? 0;
            return LevelManager.ItemCountLabel(category.Name, count); 
        }

        /// <summary>
        /// Joins the group name and the parenthesised count with one space.
        /// </summary>
        private static string ItemCountLabel(string groupName, int itemCount)
        {
            return $"{groupName} {LevelManager.ItemCountLabelParen(itemCount)}";
        }

        private static string ItemCountLabelParen(int itemCount)
        {
            return $"({LevelManager.ItemCountLabel(itemCount)})";
        }

        /// <summary>
        /// Singular only for exactly 1: 0 gives "0 items", 1 gives "1 item" and 2 gives "2 items".
        /// </summary>
        private static string ItemCountLabel(int itemCount)
        {
            return $"{itemCount} item{(itemCount < 1 || itemCount > 1 ? "s" : "")}";
        }

        /// <summary>
        /// The two leading spaces are part of the returned text.
        /// </summary>
        public static string PaneLabel(int itemCount)
        {
            return "  " + LevelManager.ItemCountLabel(itemCount);
        }

        /// <summary>
        /// Checks run in order and the first match wins. Because "is" also matches subtypes, a type
        /// that passes several tests gets the earliest one; ScheduledContent is tested before
        /// Content, so scheduled items map to LevelRegion rather than Level6. A null level or an
        /// unlisted type gives None.
        /// </summary>
        public static NodeType NodeTypeForLevel(ILevel level)
        {
            NodeType type = NodeType.None;
            if (level != null)
            {
                if (level is Company)
                {
                    type = NodeType.Level1;
                }
                else if (level is Location)
                {
                    type = NodeType.Level2;
                }
                else if (level is Machine)
                {
                    type = NodeType.Level3;
                }
                else if (level is SignApp)
                {
                    type = NodeType.LevelApp;
                }
                else if (level is ScheduledSignApp)
                {
                    type = NodeType.LevelApp;
                }
                else if (level is FormatTemplate)
                {
                    type = NodeType.Level4;
                }
                else if (level is ScheduledFormatTemplate)
                {
                    type = NodeType.Level4;
                }
                else if (level is ContentCategory)
                {
                    type = NodeType.LevelCategory;
                }
                else if (level is ScheduledCategory)
                {
                    type = NodeType.LevelCategory;
                }
                else if (level is CategoryBase)
                {
                    type = NodeType.LevelCategory;
                }
                else if (level is ScheduledContent)
                {
                    type = NodeType.LevelRegion;
                }
                else if (level is Content)
                {
                    type = NodeType.Level6;
                }
                else if (level is Playlist)
                {
                    type = NodeType.LevelPlaylist;
                }
                else if (level is Channel)
                {
                    type = NodeType.LevelChannel;
                }
                else if (level is Subscription)
                {
                    type = NodeType.LevelSubscription;
                }
            }

            return type;
        }

        /// <summary>
        /// Appended to a base icon key by ImageKeyForWorkflowItem.
        /// </summary>
        public const string RevisedImageKeySuffix = "-revised";
        public const string PendingImageKeySuffix = "-pending";
        public const string RejectedImageKeySuffix = "-rejected";

        /// <summary>
        /// Chooses a tree icon key from the level's kind and state. Some branches read helper: the
        /// machine orientation scan runs only when helper is not null, but SignAppConfiguration and
        /// workflow-tracked content reach ImageKeyForWorkflowItem, which reads helper.Settings
        /// without a check. A null level gives an empty string.
        /// </summary>
        public static string ImageKeyForLevel(ILevel level, IDataLookupHelper helper)
        {
            string imageKey = string.Empty;
            if (level != null)
            {
                if (level is Company)
                {
                    imageKey = "network";
                }
                else if (level is Location)
                {
                    imageKey = "location";
                }
                else if (level is CloudApp)
                {
                    imageKey = "cloud-app";
                }
                else if (level is Machine)
                {
                    Machine machine = (Machine)level;
                    imageKey = (machine.Enabled ? "machine-type-unk" : "machine-disabled");
                    // Only enabled, non-cloud machines with a helper get the orientation scan. A
                    // disabled Cloud machine fails this test and reaches the Cloud branch below,
                    // giving "cloud-deployment-disabled". An enabled non-cloud machine with a null
                    // helper matches no branch and keeps "machine-type-unk".
                    if (machine.Enabled && helper != null && !new[] { MachineDeploymentType.Cloud, MachineDeploymentType.CloudApp }.Contains(machine.DeploymentType))
                    {
                        // Both flags start true and each resolved template can only clear them: a
                        // landscape template rules out vertical, a portrait one rules out
                        // horizontal, and a square one rules out both.
                        bool canBeHorizontal = true;
                        bool canBeVertical = true;
                        int templateCount = 0;
                        foreach (var node in level.Nodes)
                        {
                            var template = node as ScheduledFormatTemplate;
                            if (template != null)
                            {
                                templateCount++;
                                // A template that cannot be resolved is still counted but leaves
                                // both flags as they are. If no template resolves, both stay true
                                // and the result is "machine-type-h".
                                var templateContent = helper.FindTemplate(template.ContentUniqueId);
                                if (templateContent != null)
                                {
                                    if (templateContent.Width > templateContent.Height)
                                    {
                                        canBeVertical = false;
                                    }
                                    else if (templateContent.Width < templateContent.Height)
                                    {
                                        canBeHorizontal = false;
                                    }
                                    else
                                    {
                                        canBeVertical = false;
                                        canBeHorizontal = false;
                                    }
                                    // Once both flags are false the result is fixed, so the rest
                                    // of the nodes are not looked up.
                                    if (!canBeHorizontal && !canBeVertical)
                                    { break; }
                                }
                            }
                        }
                        // Horizontal wins over vertical. Two templates of 1920x1080 and 1280x720
                        // give "machine-type-h". One landscape and one portrait give
                        // "machine-type-unk", which is also the result with no templates.
                        imageKey = templateCount > 0 ?
                            (canBeHorizontal ? "machine-type-h" : (canBeVertical ? "machine-type-v" : imageKey)) :
                            imageKey;
                    }
                    else if (machine.DeploymentType == MachineDeploymentType.Cloud)
                    {
                        imageKey = (machine.Enabled ? "cloud-deployment" : "cloud-deployment-disabled");
                    }
                    else if (machine.DeploymentType == MachineDeploymentType.CloudApp)
                    {
                        // A CloudApp machine gets this key whether or not it is enabled.
                        imageKey = "cloud-app";
                    }
                }
                else if (level is Channel)
                {
                    imageKey = (((Channel)level).Enabled ? "channel" : "channel-disabled");
                }
                else if (level is Subscription)
                {
                    imageKey = "subscription";
                }
                else if (level is Playlist)
                {
                    imageKey = ((Playlist)level).Enabled ? "playlist" : "playlist-disabled";
                }
                else if (level is User)
                {
                    imageKey = "system-user";
                }
                else if (level is Group)
                {
                    imageKey = "system-users";
                }
                else if (level is ContentCategory || level is CategoryBase)
                {
                    imageKey = "category";
                }
                else if (level is SignApp || level is ScheduledSignApp)
                {
                    imageKey = "app";
                }
                else if (level is SignAppConfiguration configuration)
                {
                    // Only app configurations get a workflow suffix here, e.g. "app-pending";
                    // plain and scheduled apps above always get "app".
                    imageKey = LevelManager.ImageKeyForWorkflowItem(configuration, helper, "app");
                }
                else if (level is ScheduledFormatTemplateRegion || level is FormatTemplateRegion)
                {
                    imageKey = "region";
                }
                else if (level is FormatTemplate || level is ScheduledFormatTemplate)
                {
                    imageKey = "template";
                }
                else
                {
                    // A ScheduledContent must have its library item loaded; without it the method
                    // throws instead of guessing an icon.
                    if (level is ScheduledContent scheduledContent && scheduledContent.Content == null)
                    {
                        throw new Exception(
                            $"Scheduled item \"{level.Name}\" ({level.UniqueId}) does not have an associated library item. Try to repair the database.");
                    }
                    // A scheduled item takes the icon of the library item it points to, including
                    // that item's workflow suffix. Any other level goes to ImageKeyForContent,
                    // which returns "undefined" for types that ImageKeyForContentType does not
                    // list.
                    imageKey = LevelManager.ImageKeyForContent((level as ScheduledContent)?.Content ?? level, helper);
                }
            }
            return imageKey;
        }

        /// <summary>
        /// Appends a workflow status suffix to baseKey only when settings exist and workflow is
        /// enabled; for example "app" with ApprovalPending becomes "app-pending". helper must not
        /// be null here.
        /// </summary>
        public static string ImageKeyForWorkflowItem(IWorkflowItem wfItem, IDataLookupHelper helper, string baseKey)
        {
            string imageKey = baseKey;
            if (helper.Settings is { WorkflowEnabled: true })
            {
                // Statuses not listed here keep baseKey unchanged.
                imageKey = wfItem.WorkflowStatus switch
                {
                    ApprovalStatus.ApprovalPending => baseKey + LevelManager.PendingImageKeySuffix,
                    ApprovalStatus.Rejected => baseKey + LevelManager.RejectedImageKeySuffix,
                    ApprovalStatus.Revised => baseKey + LevelManager.RevisedImageKeySuffix,
                    _ => imageKey,
                };
            }
            return imageKey;
        }

        /// <summary>
        /// Works from a Type, not an instance, so there is no enabled, orientation or workflow
        /// variant: a Machine is always "machine-type-unk" here. Matches are exact type equality,
        /// except that any subclass of CategoryBase gives "category". Types not listed fall through
        /// to ImageKeyForContentType.
        /// </summary>
        public static string ImageKeyForLevelHistory(Type levelType)
        {
            // The null test comes first, so a null type gives "network" before IsSubclassOf is
            // ever called on it.
            if (levelType == typeof(Company) || levelType == null)
            {
                return "network";
            }
            if (levelType == typeof(Location))
            {
                return "location";
            }
            if (levelType == typeof(Machine))
            {
                return "machine-type-unk";
            }
            if (levelType == typeof(CloudApp))
            {
                return "cloud-app";
            }
            if (levelType == typeof(Channel))
            {
                return "channel";
            }
            if (levelType == typeof(Subscription))
            {
                return "subscription";
            }
            if (levelType == typeof(Playlist))
            {
                return "playlist";
            }
            if (levelType == typeof(User))
            {
                return "system-user";
            }
            if (levelType == typeof(Group))
            {
                return "system-users";
            }
            if (levelType == typeof(AccessControlList))
            {
                return "acl";
            }
            if (levelType == typeof(DatabaseSettings))
            {
                return "settings";
            }
            if (levelType == typeof(SignApp))
            {
                return "app";
            }
            if (levelType == typeof(ContentCategory) || levelType.IsSubclassOf(typeof(CategoryBase)))
            {
                return "category";
            }
            if (levelType == typeof(ScheduledFormatTemplateRegion) || levelType == typeof(FormatTemplateRegion))
            {
                return "region";
            }
            if (levelType == typeof(FormatTemplate) || levelType == typeof(ScheduledFormatTemplate))
            {
                return "template";
            }

            return ImageKeyForContentType(levelType);
        }

        /// <summary>
        /// Returns user-facing names, which differ from the class names: Company is "Project",
        /// Machine is "Channel" and Channel is "Takeover". Exact types are compared first, and any
        /// subclass of Content is then described by ContentDescriptor.MediaType. Unmatched types
        /// give an empty string. levelType must not be null, because a null type that reaches
        /// IsSubclassOf throws.
        /// </summary>
        public static string DescriptorForLevelHistory(Type levelType)
        {
            if (levelType == typeof(Company))
            {
                return "Project";
            }
            else if (levelType == typeof(Location))
            {
                return "Folder";
            }
            else if (levelType == typeof(Machine))
            {
                return "Channel";
            }
            else if (levelType == typeof(Channel))
            {
                return "Takeover";
            }
            else if (levelType == typeof(Subscription))
            {
                return "Subscription";
            }
            else if (levelType == typeof(Playlist))
            {
                return "Playlist";
            }
            else if (levelType == typeof(User))
            {
                return "User";
            }
            else if (levelType == typeof(Group))
            {
                return "Group";
            }
            else if (levelType == typeof(AccessControlList))
            {
                return "Access control list";
            }
            else if (levelType == typeof(DatabaseSettings))
            {
                return "Settings";
            }
            else if (levelType == typeof(FormatTemplateCategory))
            {
                return "Template category";
            }
            else if (levelType == typeof(SignAppCategory))
            {
                return "App category";
            }
            else if (levelType == typeof(SignApp))
            {
                return "App";
            }
            else if (levelType == typeof(ContentCategory))
            {
                return "Content category";
            }
            else if (levelType == typeof(FormatTemplateRegion))
            {
                return "Region";
            }
            else if (levelType == typeof(FormatTemplate))
            {
                return "Template";
            }
            else if (levelType == typeof(ScheduledSignApp))
            {
                return "Scheduled app";
            }
            else if (levelType == typeof(ScheduledCategory))
            {
                return "Scheduled category";
            }
            else if (levelType == typeof(ScheduledFormatTemplateRegion))
            {
                return "Scheduled region";
            }
            else if (levelType == typeof(ScheduledFormatTemplate))
            {
                return "Scheduled template";
            }
            else if (levelType.IsSubclassOf(typeof(Content)))
            {
                return ContentDescriptor.MediaType(levelType);
            }

            return string.Empty;
        }

        /// <summary>
        /// Storage types outside these cases throw ArgumentException instead of returning a default
        /// icon.
        /// </summary>
        public static string ImageKeyForStorageType(StorageType st)
        {
            switch (st)
            {
                case StorageType.Database:
                    return "db-sql";

                case StorageType.Filesystem:
                    return "db-xml";

                case StorageType.Hosted:
                    return "db-hosted";

                default:
                    throw new ArgumentException("Unknown storage type: " + st.ToString());
            }
        }

        /// <summary>
        /// If it's ready to be deleted. For <see cref="ScheduledFormatTemplateRegion"/>,
        /// <see cref="Company"/> and <see cref="ScheduledContent"/> inside a <see cref="ScheduledCategory"/>
        /// return false (can not delete), otherwise returns true. 
        /// </summary>
        /// <param name="level">Target object to delete.</param>
        /// <returns>If it's ready to be deleted.</returns>
        public static bool CanDeleteTreeItem(ILevel level)
        {
            // For anything but ScheduledContent, the null-conditional gives a null parent, so only
            // the last two type tests apply. A null level matches none of them and returns true.
            return !(((level as ScheduledContent)?.Parent is ScheduledCategory) ||
                level is ScheduledFormatTemplateRegion || level is Company);
        }

        /// <summary>
        /// Compares exact types, so a subclass of a listed content type does not match and gets
        /// "undefined", as does a null type. EventListContent, DetailEventListContent and
        /// JoinedDataSet share "live-data".
        /// </summary>
        public static string ImageKeyForContentType(Type contentType)
        {
            string imageKey = "undefined";
            if (contentType == typeof(PowerPointContent))
            {
                imageKey = "ppt";
            }
            else if (contentType == typeof(FlashContent))
            {
                imageKey = "flash";
            }
            else if (contentType == typeof(ImageContent))
            {
                imageKey = "img";
            }
            else if (contentType == typeof(QuickTimeContent))
            {
                imageKey = "quicktime";
            }
            else if (contentType == typeof(VideoContent))
            {
                imageKey = "video";
            }
            else if (contentType == typeof(PdfContent))
            {
                imageKey = "pdf";
            }
            else if (contentType == typeof(SyndicatedContent))
            {
                imageKey = "rss";
            }
            else if (contentType == typeof(DocumentContent))
            {
                imageKey = "doc";
            }
            else if (contentType == typeof(ExcelContent))
            {
                imageKey = "xls";
            }
            else if (contentType == typeof(TextContent))
            {
                imageKey = "text";
            }
            else if (contentType == typeof(ControlPanelContent))
            {
                imageKey = "controlpad";
            }
            else if (contentType == typeof(ContentFeedContent))
            {
                imageKey = "contentfeed";
            }
            else if (contentType == typeof(EventListContent) ||
                contentType == typeof(DetailEventListContent) ||
                contentType == typeof(JoinedDataSet))
            {
                imageKey = "live-data";
            }
            else if (contentType == typeof(HtmlAppContent))
            {
                imageKey = "html-app";
            }
            else if (contentType == typeof(HtmlContent))
            {
                imageKey = "html";
            }
            else if (contentType == typeof(MapContent))
            {
                imageKey = "wayfinding";
            }
            else if (contentType == typeof(YahooWeatherContent))
            {
                imageKey = "weather";
            }
            else if (contentType == typeof(TvContent))
            {
                imageKey = "tv";
            }
            else if (contentType == typeof(ClockContent))
            {
                imageKey = "date";
            }
            else if (contentType == typeof(VirtualEarthContent))
            {
                imageKey = "bing";
            }
            else if (contentType == typeof(SlotTopperContent))
            {
                imageKey = "progressive";
            }
            else if (contentType == typeof(ContentCategory))
            {
                imageKey = "category";
            }
            else if (contentType == typeof(MixerContent))
            {
                imageKey = "mixer";
            }
            else if (contentType == typeof(ChartContent))
            {
                imageKey = "chart";
            }
            return imageKey;
        }

        /// <summary>
        /// Takes the content type's key and adds a workflow suffix for workflow items, e.g. an
        /// image pending approval becomes "img-pending". Content categories keep the plain key even
        /// if they track workflow. dataHelper must not be null when the suffix step runs.
        /// </summary>
        static string ImageKeyForContent(ILevel level, IDataLookupHelper dataHelper)
        {
            string imageKey = ImageKeyForContentType(level.GetType());
            if (level is IWorkflowItem wfItem && !(level is ContentCategory))
            {
                imageKey = ImageKeyForWorkflowItem(wfItem, dataHelper, imageKey);
            }
            return imageKey;
        }

        /// <summary>
        /// Resolves a NodeInfo back to a live object by calling the lookup that matches its node
        /// type; only Id is used, not AssociatedId. Returns null when nothing is found.
        /// </summary>
        public static ILevel FindLevel(IDataLookupHelper dataHelper, NodeInfo nodeInfo)
        {
            ILevel l = null;
            Guid guid = nodeInfo.Id;
            switch (nodeInfo.ObjectType)
            {
                case NodeType.Level1:
                    l = dataHelper.FindCompany(guid);
                    break;

                case NodeType.Level2:
                    l = dataHelper.FindLocation(guid);
                    break;

                case NodeType.Level3:
                    l = dataHelper.FindMachine(guid);
                    break;

                case NodeType.Level4:
                    // Scheduled templates are searched only when a company is loaded; if none is
                    // found this way, the id is tried as a library template.
                    if (dataHelper.Company != null)
                        l = dataHelper.FindScheduledItem(guid);
                    if (l == null)
                        l = dataHelper.FindTemplate(guid);
                    break;

                // Regions, apps and categories exist only as scheduled items, so with no company
                // loaded these cases return null.
                case NodeType.LevelRegion:
                    if (dataHelper.Company != null)
                        l = dataHelper.FindScheduledItem(guid);
                    break;

                case NodeType.Level6:
                    l = dataHelper.FindContent(guid);
                    break;

                case NodeType.LevelApp:
                    if (dataHelper.Company != null)
                        l = dataHelper.FindScheduledItem(guid);
                    break;

                case NodeType.LevelCategory:
                    if (dataHelper.Company != null)
                        l = dataHelper.FindScheduledItem(guid);
                    break;

                case NodeType.LevelChannel:
                    l = dataHelper.FindChannel(guid);
                    break;

                case NodeType.LevelPlaylist:
                    l = dataHelper.FindPlaylist(guid);
                    break;

                case NodeType.LevelSubscription:
                    l = dataHelper.FindSubscription(guid);
                    break;

                // None, or any type not listed above, uses the generic Find on the id.
                default:
                    l = dataHelper.Find(guid);
                    break;
            }

            return l;
        }

        /// <summary>
        /// A subscription is shown with the name of the channel it subscribes to, and keeps its own
        /// name if that channel is not found. level must not be null.
        /// </summary>
        public static string NameForLevel(ILevel level, IDataLookupHelper dataHelper)
        {
            string name = level.Name;
            if (level is Subscription subscription)
            {
                var ch = dataHelper.FindChannel(subscription.ChannelUniqueId);
                if (ch != null) name = ch.Name;
            }
            return name;
        }

        /// <summary>
        /// Mirrors AllowedParent using the children table. For example, a Machine (Level3) accepts
        /// a Channel (LevelChannel) but not a Content item (Level6), which may only sit under a
        /// scheduled region.
        /// </summary>
        public static bool AllowedChild(ILevel parent, ILevel child)
        {
            NodeType allowedChildren;
            AllowedChildren.TryGetValue(LevelManager.NodeTypeForLevel(parent), out allowedChildren);
            return (allowedChildren & LevelManager.NodeTypeForLevel(child)) != NodeType.None;
        }

        /// <summary>
        /// A scheduled item can always be previewed. A channel needs its assembled playlist to
        /// contain scheduled items, and a playlist needs at least one scheduled item. Everything
        /// else, including null, returns false.
        /// </summary>
        public static bool CanPreviewForLevel(ILevel level)
        {
            if (level is ScheduledContent)
            {
                return true;
            }
            else if (level is Channel channel)
            {
                return Playlist.AssembledPlaylistHasScheduledItems(channel);
            }
            else if (level is Playlist playlist)
            {
                return playlist.ScheduledItems.Any();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Static initializers run in the order they are written, so Level5Color must stay above
        /// Level6Color; moved below it, Level6Color would copy an unset color.
        /// </summary>
        private static readonly Color Level4Color = Color.YellowGreen;
        private static readonly Color Level5Color = Color.FromArgb(131, 132, 144);
        private static readonly Color Level6Color = Level5Color;
        /// <summary>
        /// Apps and categories share the template color, which is also the Level3 color.
        /// </summary>
        private static readonly Color LevelAppColor = Level4Color;
        private static readonly Color LevelCategoryColor = Level4Color;

        /// <summary>
        /// Only the tree levels listed here have a color. Playlist, Channel and Subscription node
        /// types reach the default case and throw ArgumentException.
        /// </summary>
        private static Color ColorByNodeType(NodeType nodeType)
        {
            Color color;
            switch (nodeType)
            {
                case NodeType.Level1:
                    color = Color.Red;
                    break;

                case NodeType.Level2:
                    color = Color.Orange;
                    break;

                case NodeType.Level3:
                    color = Color.YellowGreen;
                    break;

                case NodeType.Level4:
                    color = Level4Color;
                    break;

                case NodeType.LevelRegion:
                    color = Level5Color;
                    break;

                case NodeType.LevelCategory:
                    color = LevelCategoryColor;
                    break;

                case NodeType.Level6:
                    color = Level6Color;
                    break;

                case NodeType.LevelApp:
                    color = LevelAppColor;
                    break;

                case NodeType.None: // For None just use the default
                    color = Color.White;
                    break;

                default:
                    throw new ArgumentException("Unknown node type: " + nodeType.ToString());
            }
            return color;
        }

        /// <summary>
        /// A null level maps to None and so gets White, while playlists, channels and subscriptions
        /// throw through ColorByNodeType.
        /// </summary>
        public static Color ColorByLevel(ILevel level)
        {
            return ColorByNodeType(NodeTypeForLevel(level));
        }
    }
}
