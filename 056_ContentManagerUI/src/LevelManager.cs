/*
 * Classifies tree levels into NodeType flags and derives their display details: placement rules,
 * image-list keys, colours, item-count labels and history descriptors. It also resolves a NodeInfo
 * back to a level through IDataLookupHelper. NodeTypeForLevel is the hub: AllowedParent,
 * AllowedChild and ColorByLevel all map through it, so a type it does not recognise becomes None,
 * is refused by both checks and is coloured white. For icons, ImageKeyForLevel picks a key from
 * the runtime type and, for content, falls back to ImageKeyForContentType plus a workflow suffix
 * from ImageKeyForWorkflowItem. The only shared state is the two rule tables and the colours, all
 * set during type initialisation.
 */
using ZALVATRO.CmCpWebShared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;

namespace ContentManager.UI
{
  using ContentManager.DataModel.Apps;

  public static class LevelManager
  {
    /// <summary>
    /// Appended to a base key by ImageKeyForWorkflowItem, so a revised item whose base key is "app"
    /// gets "app-revised"; the same holds for the pending and rejected suffixes below.
    /// </summary>
    public static readonly string RevisedImageKeySuffix = "-revised";
    public static readonly string PendingImageKeySuffix = "-pending";
    public static readonly string RejectedImageKeySuffix = "-rejected";

    /// <summary>
    /// Fills both rule tables once. Each entry is a NodeType value combined with |, which
    /// AllowedParent and AllowedChild test with &amp;. Each table is read by only one of those
    /// methods, so a pair must appear in both tables for both checks to accept it.
    /// </summary>
    static LevelManager()
    {
      _allowedParents[NodeType.Level1] = NodeType.Level1;
      _allowedChildren[NodeType.Level1] = NodeType.Level1 | NodeType.Level2;

      _allowedParents    [NodeType.Level2] = NodeType.Level1 | NodeType.Level2;
      _allowedChildren[NodeType.Level2] = NodeType.Level2 |
                                            NodeType.Level3 |
                                            NodeType.LevelPlaylist |
                                            NodeType.LevelChannel;

      _allowedParents    [NodeType.Level3] = NodeType.Level2 | NodeType.Level3;
      _allowedChildren[NodeType.Level3] = NodeType.Level3 |
                                        NodeType.Level4 |
                                        NodeType.LevelChannel |
                                        NodeType.LevelSubscription |
                                        NodeType.LevelApp;

      _allowedParents    [NodeType.LevelApp] = NodeType.Level3 | NodeType.LevelPlaylist | NodeType.LevelChannel;
      // None as the child set makes every AllowedChild test on an app fail, since the & can never
      // leave bits.
      _allowedChildren[NodeType.LevelApp] = NodeType.None;

      _allowedParents    [NodeType.Level4] = NodeType.Level3 | NodeType.LevelPlaylist | NodeType.LevelChannel;
      _allowedChildren[NodeType.Level4] = NodeType.LevelRegion;

      _allowedParents    [NodeType.LevelRegion] = NodeType.Level4;
      _allowedChildren[NodeType.LevelRegion] = NodeType.Level6 |
                                                                 NodeType.LevelCategory |
                                                                 NodeType.LevelApp;

      _allowedParents    [NodeType.Level6] = NodeType.LevelRegion;
      _allowedChildren[NodeType.Level6] = NodeType.None;

      _allowedParents    [NodeType.LevelCategory] = NodeType.LevelRegion | NodeType.LevelCategory;
      // A category may sit under a region or another category, and may hold regions or nested
      // categories.
      _allowedChildren[NodeType.LevelCategory] = NodeType.LevelRegion | NodeType.LevelCategory;

      _allowedParents    [NodeType.LevelPlaylist] = NodeType.Level2 |
                                               NodeType.LevelPlaylist |
                                               NodeType.LevelChannel;
      _allowedChildren[NodeType.LevelPlaylist] = NodeType.Level4 |
                                            NodeType.LevelPlaylist |
                                            NodeType.LevelApp;

      _allowedParents    [NodeType.LevelChannel] = NodeType.Level2 | NodeType.Level3 | NodeType.LevelChannel;
      _allowedChildren[NodeType.LevelChannel] = NodeType.Level4 |
                                           NodeType.LevelPlaylist |
                                           NodeType.LevelChannel |
                                           NodeType.LevelApp;

      _allowedParents    [NodeType.LevelSubscription] = NodeType.Level3 | NodeType.LevelSubscription;
      _allowedChildren[NodeType.LevelSubscription] = NodeType.LevelSubscription;
    }

    /// <summary>
    /// Static field initialisers run before the static constructor body, even though they appear
    /// after it, so both dictionaries exist when the constructor fills them.
    /// </summary>
    private static Dictionary<NodeType, NodeType> _allowedParents = new Dictionary<NodeType, NodeType>();
    private static Dictionary<NodeType, NodeType> _allowedChildren = new Dictionary<NodeType, NodeType>();

    /// <summary>
    /// Looks up the set of allowed parent types for the child's type and checks whether the
    /// parent's type is in it. An unmapped or null child leaves parentTypesAllowed at zero, so the
    /// test fails for every parent. For example, a Machine (Level3) under a Location (Level2)
    /// checks (Level2 | Level3) &amp; Level2, which is non-zero, so the result is true.
    /// </summary>
    public static bool AllowedParent(ILevel child, ILevel parent)
    {
      _allowedParents.TryGetValue(NodeTypeForLevel(child), out NodeType parentTypesAllowed);
      return (parentTypesAllowed & NodeTypeForLevel(parent)) != 0;
    }

    /// <summary>
    /// Mirrors AllowedParent but reads the child table keyed by the parent's type. An unmapped
    /// parent yields zero and therefore false.
    /// </summary>
    public static bool AllowedChild(ILevel parent, ILevel child)
    {
      _allowedChildren.TryGetValue(NodeTypeForLevel(parent), out NodeType childTypesAllowed);
      return (childTypesAllowed & NodeTypeForLevel(child)) != 0;
    }

    /// <summary>
    /// Counts only direct nodes that are workflow items and not subcategories. When workflow is
    /// enabled, items for which WorkflowUtils.HasWorkingCopy is true are also left out of the
    /// count.
    /// </summary>
    public static string ContentCategoryName(ContentCategory category, bool isWorkflowEnabled)
    {
      var itemCount = 0;
      if (category != null && category.Nodes != null)
      {
        itemCount = category.Nodes.Count(x => x is IWorkflowItem && !(x is ContentCategory) && 
                                                          (!isWorkflowEnabled || !WorkflowUtils.HasWorkingCopy((IWorkflowItem)x)));

      }

      // A null category, or one with no Nodes, gives "Category (0 items)".
      return ItemCountLabel(category?.Name ?? "Category", itemCount);
    }

    /// <summary>
    /// category must not be null, because its Nodes and Name are read without a check. Every direct
    /// node that is not itself a category is counted.
    /// </summary>
    public static string GeneralCategoryName(CategoryBase category)
    {
      var itemCount = category.Nodes != null ? category.Nodes.Count(x => !(x is CategoryBase)) : 0;

      return ItemCountLabel(category.Name, itemCount);
    }

    /// <summary>
    /// Builds a format string from the group name and fills in the count with string.Format. The
    /// braces in the name are doubled first so that string.Format treats them as literal text: for
    /// "A{b}" with 2, the label is "A{{b}} ({0} item" plus "s" and ")", which formats to "A{b} (2
    /// items)".
    /// </summary>
    public static string ItemCountLabel(string groupName, int itemCount)
    {
      var label = groupName?.Replace("{", "{{").Replace("}", "}}") + " ({0} item";
      // Pluralises every count except exactly 1, so 0 gives "0 items". A null group name gives
      // just " (0 items)".
      if (itemCount < 1 || itemCount > 1)
      {
        label += "s";
      }
      return string.Format(label + ")", itemCount);
    }

    /// <summary>
    /// Tests the types in order and the first match wins. A ScheduledContent therefore maps to
    /// LevelRegion, not Level6, because its test comes earlier than the Content test. A null or
    /// unlisted level stays None.
    /// </summary>
    public static NodeType NodeTypeForLevel(ILevel level)
    {
      var nodeType = NodeType.None;

      if (level != null)
      {
        if (level is Company)
        {
          nodeType = NodeType.Level1;
        }
        else if (level is Location)
        {
          nodeType = NodeType.Level2;
        }
        else if (level is Machine)
        {
          nodeType = NodeType.Level3;
        }
        else if (level is SignApp || level is ScheduledSignApp)
        {
          nodeType = NodeType.LevelApp;
        }
        else if (level is FormatTemplate || level is ScheduledFormatTemplate)
        {
          nodeType = NodeType.Level4;
        }
        else if (level is ContentCategory || level is ScheduledCategory || level is CategoryBase)
        {
          nodeType = NodeType.LevelCategory;
        }
        else if (level is FormatTemplateRegion || level is ScheduledContent || level is ScheduledFormatTemplateRegion)
        {
          nodeType = NodeType.LevelRegion;
        }
        else if (level is Content)
        {
          nodeType = NodeType.Level6;
        }
        else if (level is Playlist)
        {
          nodeType = NodeType.LevelPlaylist;
        }
        else if (level is Channel)
        {
          nodeType = NodeType.LevelChannel;
        }
        else if (level is Subscription)
        {
          nodeType = NodeType.LevelSubscription;
        }
      }

      return nodeType;
    }

    /// <summary>
    /// Chooses an image-list key from the level's runtime type, and returns an empty string for
    /// null. Machines get an orientation-based key, and content falls through to
    /// ImageKeyForContent.
    /// </summary>
    public static string ImageKeyForLevel(ILevel level, IDataLookupHelper helper)
    {
      var typeKeyName = string.Empty;

      if (level != null)
      {
        if (level is Company)
        {
          typeKeyName = "network";
        }
        else if (level is Location)
        {
          typeKeyName = "location";
        }
        else if (level is Machine)
        {
          var machine = level as Machine;
          // This default can be replaced below. A disabled machine whose deployment type is Cloud
          // or CloudApp still reaches the cloud branches, so it gets a cloud key rather than
          // "machine-disabled".
          typeKeyName = machine.Enabled ? "machine-type-unk" : "machine-disabled";

          // The orientation scan runs only for enabled, non-cloud machines and only when a helper
          // is available to look up templates. Without a helper, an enabled machine keeps
          // "machine-type-unk".
          if (machine.Enabled && helper != null
            && machine.DeploymentType != MachineDeploymentType.Cloud
            && machine.DeploymentType != MachineDeploymentType.CloudApp)
          {
            var isHorizontal = true;
            var isVertical = true;
            var contentInLoop = 0;

            // Scans the machine's direct ScheduledFormatTemplate nodes. A landscape template
            // clears isVertical, a portrait one clears isHorizontal, and a square one clears both.
            // For example, templates of 1920x1080 and 1080x1920 clear both flags, which triggers
            // the break, and the key stays "machine-type-unk".
            foreach (var node in level.Nodes)
            {
              var sft = node as ScheduledFormatTemplate;
              if (sft != null)
              {
                // Counted even when FindTemplate returns nothing. If no template is found at all,
                // both flags stay true and the horizontal key wins because it is tested first.
                contentInLoop++;

                var template = helper.FindTemplate(sft.ContentUniqueId);
                if (template != null)
                {
                  if (template.Width > template.Height)
                  {
                    isVertical = false;
                  }
                  else if (template.Width < template.Height)
                  {
                    isHorizontal = false;
                  }
                  else
                  {
                    isVertical = false;
                    isHorizontal = false;
                  }

                  // Once both orientations are ruled out, no later template can change the result,
                  // so the scan stops early.
                  if (!isHorizontal && !isVertical)
                    break;
                }
              }
            }

            if (contentInLoop > 0 & isHorizontal)
            {
              typeKeyName = "machine-type-h";
            }
            else if (contentInLoop > 0 & isVertical)
            {
              typeKeyName = "machine-type-v";
            }
          }
          else if (machine.DeploymentType == MachineDeploymentType.Cloud)
          {
            typeKeyName = "cloud-deployment";
          }
          else if (machine.DeploymentType == MachineDeploymentType.CloudApp)
          {
            typeKeyName = "cloud-app";
          }
        }
        else if (level is CloudApp)
        {
          typeKeyName = "cloud-app";
        }
        else if (level is Channel)
        {
          typeKeyName = ((Channel)level).Enabled ? "channel" : "channel-disabled";
        }
        else if (level is Subscription)
        {
          typeKeyName = "subscription";
        }
        else if (level is Playlist)
        {
          typeKeyName = ((Playlist) level).Enabled ? "playlist" : "playlist-disabled";
        }
        else if (level is User)
        {
          typeKeyName = "system-user";
        }
        else if (level is Group)
        {
          typeKeyName = "system-users";
        }
        else if (level is ContentCategory || level is CategoryBase)
        {
          typeKeyName = "category";
        }
        else if (level is SignApp || level is ScheduledSignApp)
        {
          typeKeyName = "app";
        }
        else if (level is SignAppConfiguration)
        {
          // helper is dereferenced inside ImageKeyForWorkflowItem, so this branch needs a non-null
          // helper.
          typeKeyName = ImageKeyForWorkflowItem(level as SignAppConfiguration, helper, "app");
        }
        else if (level is ScheduledFormatTemplateRegion || level is FormatTemplateRegion)
        {
          typeKeyName = "region";
        }
        else if (level is FormatTemplate || level is ScheduledFormatTemplate)
        {
          typeKeyName = "template";
        }
        else if (level is ScheduledContent && ((ScheduledContent)level).Content == null)
        {
          // A scheduled item with no library item would have nothing to take its icon from, so it
          // is reported by name and id instead of being given a key.
          throw new Exception(string.Format("Scheduled item \"{0}\" ({1}) does not have an associated library item.", level.Name, level.UniqueId));
        }
        else
        {
          // A scheduled item is shown with the icon of its library content. Any other level left
          // unmatched is keyed by its own runtime type.
          var matchedLevel = level is ScheduledContent ? ((ScheduledContent) level).Content : level;
          typeKeyName = ImageKeyForContent(matchedLevel, helper);
        }
      }

      return typeKeyName;
    }

    /// <summary>
    /// Adds a status suffix only when the helper's settings have workflow enabled. Other statuses,
    /// or workflow being off, return baseKey unchanged; for example, "video" with ApprovalPending
    /// becomes "video-pending". helper must not be null.
    /// </summary>
    public static string ImageKeyForWorkflowItem(IWorkflowItem wfItem, IDataLookupHelper helper, string baseKey)
    {
      string resultKey = baseKey;

      if (helper.Settings != null && helper.Settings.WorkflowEnabled)
      {
        switch (wfItem.WorkflowStatus)
        {
          case ApprovalStatus.ApprovalPending:
            resultKey = baseKey + PendingImageKeySuffix;
            break;
          case ApprovalStatus.Revised:
            resultKey = baseKey + RevisedImageKeySuffix;
            break;
          case ApprovalStatus.Rejected:
            resultKey = baseKey + RejectedImageKeySuffix;
            break;
        }
      }

      return resultKey;
    }

    /// <summary>
    /// Works from a Type alone, so there are no enabled or disabled variants, no orientation and no
    /// workflow suffixes, and a Machine is always "machine-type-unk". Matches are exact type
    /// equality, except for the category test. Null is caught by the first test, before
    /// IsSubclassOf could be called on it.
    /// </summary>
    public static string ImageKeyForLevelHistory(Type levelType)
    {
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
      // IsSubclassOf is false for CategoryBase itself, so only derived category types and
      // ContentCategory reach "category" here.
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

      // Anything not matched above is keyed as content, and this yields "undefined" for unknown
      // types.
      return ImageKeyForContentType(levelType);
    }

    /// <summary>
    /// Gives a readable type name for history entries. Types are compared exactly, and any
    /// unmatched type that is not a Content subclass gives an empty string.
    /// </summary>
    public static string DescriptorForLevelHistory(Type levelType)
    {
      if (levelType == typeof(Company))
      {
        return "Company";
      }
      if (levelType == typeof(Location))
      {
        return "Location";
      }
      if (levelType == typeof(Machine))
      {
        return "Machine";
      }
      if (levelType == typeof(Channel))
      {
        return "Channel";
      }
      if (levelType == typeof(Subscription))
      {
        return "Subscription";
      }
      if (levelType == typeof(Playlist))
      {
        return "Playlist";
      }
      if (levelType == typeof(User))
      {
        return "User";
      }
      if (levelType == typeof(Group))
      {
        return "Group";
      }
      if (levelType == typeof(AccessControlList))
      {
        return "Access control list";
      }
      if (levelType == typeof(DatabaseSettings))
      {
        return "Settings";
      }
      if (levelType == typeof(Advertiser))
      {
        return "Advertiser";
      }
      if (levelType == typeof(FormatTemplateCategory))
      {
        return "Template category";
      }
      if (levelType == typeof(SignAppCategory))
      {
        return "App category";
      }
      if (levelType == typeof(SignApp))
      {
        return "App";
      }
      if (levelType == typeof(ContentCategory))
      {
        return "Content category";
      }
      if (levelType == typeof(FormatTemplateRegion))
      {
        return "Region";
      }
      if (levelType == typeof(FormatTemplate))
      {
        return "Template";
      }
      if (levelType == typeof(ScheduledSignApp))
      {
        return "Scheduled app";
      }
      if (levelType == typeof(ScheduledCategory))
      {
        return "Scheduled category";
      }
      if (levelType == typeof(ScheduledFormatTemplateRegion))
      {
        return "Scheduled region";
      }
      if (levelType == typeof(ScheduledFormatTemplate))
      {
        return "Scheduled template";
      }
      // Only subclasses pass this test, so a plain Content type falls through to the empty string.
      if (levelType.IsSubclassOf(typeof(Content)))
      {
        return ContentDescriptor.MediaType(levelType);
      }

      return string.Empty;
    }

    /// <summary>
    /// Resolves a NodeInfo to a level by choosing the lookup from its ObjectType. Types not listed
    /// fall back to the generic Find.
    /// </summary>
    internal static ILevel FindLevel(IDataLookupHelper dataHelper, NodeInfo nodeInfo)
    {
      ILevel matchedLevel = null;
      var nodeId = nodeInfo.Id;
      var nodeType = nodeInfo.ObjectType;
      switch (nodeType)
      {
        case NodeType.Level1:
          matchedLevel = dataHelper.FindCompany(nodeId);
          break;
        case NodeType.Level2:
          matchedLevel = dataHelper.FindLocation(nodeId);
          break;
        case NodeType.Level3:
          matchedLevel = dataHelper.FindMachine(nodeId);
          break;
        case NodeType.Level4:
          // Scheduled items are searched only when the helper has a Company. A Level4 node falls
          // back to the library template when no scheduled item matches.
          if (dataHelper.Company != null)
          {
            matchedLevel = dataHelper.FindScheduledItem(nodeId);
          }
          if (matchedLevel == null)
          {
            matchedLevel = dataHelper.FindTemplate(nodeId);
          }
          break;
        // Regions, apps and categories have no library fallback, so they stay null whenever
        // dataHelper.Company is null.
        case NodeType.LevelRegion:
          if (dataHelper.Company != null)
          {
            matchedLevel = dataHelper.FindScheduledItem(nodeId);
          }
          break;
        case NodeType.Level6:
          matchedLevel = dataHelper.FindContent(nodeId);
          break;
        case NodeType.LevelApp:
          if (dataHelper.Company != null)
          {
            matchedLevel = dataHelper.FindScheduledItem(nodeId);
          }
          break;
        case NodeType.LevelCategory:
          if (dataHelper.Company != null)
          {
            matchedLevel = dataHelper.FindScheduledItem(nodeId);
          }
          break;
        case NodeType.LevelChannel:
          matchedLevel = dataHelper.FindChannel(nodeId);
          break;
        case NodeType.LevelPlaylist:
          matchedLevel = dataHelper.FindPlaylist(nodeId);
          break;
        case NodeType.LevelSubscription:
          matchedLevel = dataHelper.FindSubscription(nodeId);
          break;
        default:
          matchedLevel = dataHelper.Find(nodeId);
          break;
      }

      return matchedLevel;
    }

    /// <summary>
    /// A subscription is shown under the name of the channel it subscribes to, so FindChannel must
    /// find that channel. Every other level keeps its own Name, and level must not be null.
    /// </summary>
    internal static string NameForLevel(ILevel level, IDataLookupHelper dataHelper)
    {
      var name = level.Name;
      var sub = level as Subscription;
      if (sub != null)
      {
        name = dataHelper.FindChannel(sub.ChannelUniqueId).Name;
      }

      return name;
    }

    /// <summary>
    /// Any storage type other than the three listed throws, so adding a StorageType value needs a
    /// case here.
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
          throw new ArgumentException("Unknown storage type: " + st);
      }
    }

    /// <summary>
    /// Refuses deletion for scheduled regions, companies, and scheduled content whose parent is a
    /// scheduled category. Every other level passes, and so does null, because each is test is
    /// false for it.
    /// </summary>
    public static bool CanDeleteTreeItem(ILevel level)
    {
      return !(level is ScheduledFormatTemplateRegion)
          && !(level is Company)
          && !(level is ScheduledContent && ((ScheduledContent)level).Parent is ScheduledCategory);
    }

    /// <summary>
    /// Compares types exactly, so a subclass of a listed content type gets "undefined" rather than
    /// its base type's key.
    /// </summary>
    public static string ImageKeyForContentType(Type contentType)
    {
      string typeKeyName = "undefined";
      if (contentType == typeof(PowerPointContent))
      {
        typeKeyName = "ppt";
      }
      else if (contentType == typeof(FlashContent))
      {
        typeKeyName = "flash";
      }
      else if (contentType == typeof(ImageContent))
      {
        typeKeyName = "img";
      }
      else if (contentType == typeof(QuickTimeContent))
      {
        typeKeyName = "quicktime";
      }
      else if (contentType == typeof(VideoContent))
      {
        typeKeyName = "video";
      }
      else if (contentType == typeof(PdfContent))
      {
        typeKeyName = "pdf";
      }
      else if (contentType == typeof(SyndicatedContent))
      {
        typeKeyName = "rss";
      }
      else if (contentType == typeof(DocumentContent))
      {
        typeKeyName = "doc";
      }
      else if (contentType == typeof(ExcelContent))
      {
        typeKeyName = "xls";
      }
      else if (contentType == typeof(TextContent))
      {
        typeKeyName = "text";
      }
      else if (contentType == typeof(ControlPanelContent))
      {
        typeKeyName = "controlpad";
      }
      else if (contentType == typeof(ContentFeedContent))
      {
        typeKeyName = "contentfeed";
      }
      else if (contentType == typeof(EventListContent) || contentType == typeof(DetailEventListContent) ||
               contentType == typeof(JoinedDataSet))
      {
        typeKeyName = "live-data";
      }
      else if (contentType == typeof(HtmlContent))
      {
        typeKeyName = "html";
      }
      else if (contentType == typeof(MapContent))
      {
        typeKeyName = "wayfinding";
      }
      else if (contentType == typeof(YahooWeatherContent))
      {
        typeKeyName = "weather";
      }
      else if (contentType == typeof(TvContent))
      {
        typeKeyName = "tv";
      }
      else if (contentType == typeof(ClockContent))
      {
        typeKeyName = "date";
      }
      else if (contentType == typeof(VirtualEarthContent))
      {
        typeKeyName = "bing";
      }
      else if (contentType == typeof(SlotTopperContent))
      {
        typeKeyName = "progressive";
      }
      else if (contentType == typeof(ContentCategory))
      {
        typeKeyName = "category";
      }
      else if (contentType == typeof(MixerContent))
      {
        typeKeyName = "mixer";
      }
      else
      {
        typeKeyName = "undefined";
      }

      return typeKeyName;
    }

    /// <summary>
    /// Takes the base key from the content's runtime type and adds a workflow suffix when the level
    /// is a workflow item. Content categories keep the plain "category" key even if they are
    /// workflow items.
    /// </summary>
    private static string ImageKeyForContent(ILevel level, IDataLookupHelper dataHelper)
    {
      var baseKeyName = ImageKeyForContentType(level.GetType());
      var wfItem = level as IWorkflowItem;
      var isCategory = level is ContentCategory;
      if (wfItem != null && !isCategory)
      {
        baseKeyName = ImageKeyForWorkflowItem(wfItem, dataHelper, baseKeyName);
      }

      return baseKeyName;
    }

    /// <summary>
    /// Scheduled items can always be previewed. A channel can be previewed when its assembled
    /// playlist has scheduled items, and a playlist when its own ScheduledItems is not empty;
    /// everything else, including null, gives false.
    /// </summary>
    public static bool CanPreviewForLevel(ILevel level)
    {
      var canPreview = false;
      if (level is ScheduledContent || level is ScheduledFormatTemplateRegion || level is ScheduledFormatTemplate || level is ScheduledSignApp)
      {
        canPreview = true;
      }
      else if (level is Channel)
      {
        canPreview = Playlist.AssembledPlaylistHasScheduledItems((Channel)level);
      }
      else if (level is Playlist)
      {
        canPreview = ((Playlist)level).ScheduledItems.Any();
      }

      return canPreview;
    }

    /// <summary>
    /// Channel, Playlist and Subscription levels come out white, as do null and unmapped levels.
    /// </summary>
    public static Color ColorByLevel(ILevel level)
    {
      var nodeType = NodeTypeForLevel(level);
      return ColorByNodeType(nodeType);
    }

    /// <summary>
    /// Maps each node type to its tree colour. Any NodeType value outside these cases throws, so a
    /// new value that NodeTypeForLevel can return also needs a case here.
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
          color = Color.PaleGreen;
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
        case NodeType.LevelChannel:
        case NodeType.LevelPlaylist:
        case NodeType.LevelSubscription:
        case NodeType.None:
          color = Color.White;
          break;
        default:
          throw new ArgumentException("Unknown node type: " + nodeType);
      }

      return color;
    }

    /// <summary>
    /// Fixed colours for the lower tree levels; Level5Color is the one used for LevelRegion.
    /// </summary>
    private static readonly Color Level4Color = Color.FromArgb(168, 107, 234);
    private static readonly Color Level5Color = Color.FromArgb(209, 192, 41);
    private static readonly Color Level6Color = Color.FromArgb(71, 203, 252);
    private static readonly Color LevelAppColor = Color.FromArgb(30, 180, 30);
    private static readonly Color LevelCategoryColor = Color.FromArgb(100, 100, 255);
  }
}
