/*
 * Holds a clipboard of tree levels from a cut or copy and replays them onto a target level when
 * the user pastes. SetLevelsToPaste stores the levels, the source node and the cut flag. CanPaste
 * checks that stored state with the drag-drop validation rules. PasteCompanyItems routes by the
 * source's type for a single item, or by the target's type for several, to private helpers. Each
 * helper turns the target into a container and an insertion index, then calls the
 * MainFormController's Move method for a cut or its Copy method otherwise.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.TreeGrid;

/// <summary>
/// A class to handle the cut, copy, and paste functionality between TreeGrids
/// </summary>
public class TreeGridCutCopyPasteController
{
    /// <summary>
    /// Backing store for the clipboard. It is cleared and refilled in place, never replaced, so
    /// ItemsToPaste always exposes this one list.
    /// </summary>
    private readonly List<ILevel> _levelsToPaste = new List<ILevel>();

    /// <summary>
    /// Initializes a new instance of the <see cref="TreeGridCutCopyPasteController"/> class
    /// </summary>
    /// <param name="controller">the main form controller that performs the paste operations</param>
    public TreeGridCutCopyPasteController(MainFormController controller)
    {
        Controller = controller;
    }

    /// <summary>
    /// can cut or copy level
    /// </summary>
    /// <param name="level">level to check</param>
    /// <returns>true if level can be cut or copied</returns>
    public static bool CanCutOrCopy(ILevel level)
    {
        // Only template regions and companies are refused. Every other level type may be cut or
        // copied.
        return !(level is ScheduledFormatTemplateRegion || level is Company);
    }

    /// <summary>
    /// Determines if the levels selected for the Cut or Copy operation allow pasting, performing the necessary checks
    /// </summary>
    /// <param name="level">target level for pasting</param>
    /// <param name="dataHelper">data helper</param>
    /// <param name="pastingLocationToLocation">whether we're pasting and moving or copying a location into another location</param>
    /// <returns>true if there is something to paste</returns>
    public bool CanPaste(ILevel level, IDataLookupHelper dataHelper, out bool pastingLocationToLocation)
    {
        // A fresh validator is built on each call from the controller's operation checker, so no
        // validation state carries over between checks.
        var validator = new TreeGridDragDropValidation(Controller.OpChecker);
        // If the list is empty or the source is null, validation is skipped and the result is
        // NoSource, so the method returns false. Otherwise the same rules used for drag-over
        // decide, with IsCut passed so a move and a copy can be judged differently.
        var result = HasItemsToPaste ? validator.ValidateDragOver(SourceItem, level, dataHelper, ItemsToPaste, this.IsCut, false) : ValidationState.NoSource;
        // This is set whatever the validation result. It is true only for a single stored Location
        // pasted onto a non-Company Location, which lets the caller offer PasteLocationToLocation
        // with its child-or-sibling choice.
        pastingLocationToLocation = ItemsToPaste.Count() == 1 && SourceItem is Location && level is Location && !(level is Company);
        return result == ValidationState.Valid;
    }

    /// <summary>
    /// Sets the list of levels that will be pasted on a Paste action.
    /// </summary>
    /// <param name="levelsToPaste">The list of levels that will be pasted.</param>
    /// <param name="sourceItem">The selected node being copied or cut.</param>
    /// <param name="isCut">Whether the levels have been cut or copied.</param>
    public void SetLevelsToPaste(IEnumerable<ILevel> levelsToPaste, ILevel sourceItem, bool isCut)
    {
        // Clear followed by AddRange copies the enumerable's current elements, so later changes to
        // the caller's selection do not change what is pasted.
        _levelsToPaste.Clear();
        _levelsToPaste.AddRange(levelsToPaste);
        this.SourceItem = sourceItem;
        this.IsCut = isCut;
    }

    /// <summary>
    /// Clears reference to data being copied between trees
    /// </summary>
    public void ClearLevelsToPaste()
    {
        // IsCut is left as it was. HasItemsToPaste still becomes false because the list is empty
        // and the source is null.
        _levelsToPaste.Clear();
        this.SourceItem = null;
    }

    /// <summary>
    /// Pastes one or more levels on the target level for the company side.
    /// </summary>
    /// <param name="targetLevel">The target level.</param>
    public void PasteCompanyItems(ILevel targetLevel)
    {
        // Pastes from the stored state. The cut flag becomes deleteSource, so a cut moves the
        // levels and a copy duplicates them.
        PasteCompanyItems(this.SourceItem, this.ItemsToPaste, targetLevel, this.IsCut);
        // After a cut the originals have moved, so the stored references are dropped and the cut
        // cannot be pasted twice. A copy stays stored for repeated pastes.
        if (this.IsCut)
        {
            this.ClearLevelsToPaste();
        }
    }

    /// <summary>
    /// Pastes one or more levels on the target level for the company side, and allows for copying of levels.
    /// </summary>
    /// <param name="sourceLevel">The source level that was cut or copied.</param>
    /// <param name="selectedLevels">The selected levels for the paste.</param>
    /// <param name="targetLevel">The target level.</param>
    /// <param name="deleteSource">if set to <c>true</c> [delete source].</param>
    public void PasteCompanyItems(ILevel sourceLevel, IEnumerable<ILevel> selectedLevels, ILevel targetLevel, bool deleteSource)
    {
        // With more than one selected level, the target's type decides the routing and sourceLevel
        // is ignored. Otherwise sourceLevel's type is tested in the order below, and the first
        // match wins.
        if (selectedLevels.Count() > 1)
        {
            PasteMultipleCompanyItems(selectedLevels, targetLevel, deleteSource);
            return;
        }

        // A single location pasted this way always becomes a child of the target.
        if (sourceLevel is Location location)
        {
            PasteLocation(location, targetLevel, deleteSource, true);
            return;
        }

        if (sourceLevel is Machine machine)
        {
            PasteMachine(machine, targetLevel, deleteSource);
            return;
        }

        if (sourceLevel is Channel channel)
        {
            PasteChannel(channel, targetLevel, deleteSource);
            return;
        }

        if (sourceLevel is Subscription subscription)
        {
            PasteSubscription(subscription, targetLevel, deleteSource);
            return;
        }

        if (sourceLevel is Playlist playlist)
        {
            PastePlaylist(playlist, targetLevel, deleteSource);
            return;
        }

        if (sourceLevel is ScheduledFormatTemplate scheduledFormatTemplate)
        {
            PasteScheduledFormatTemplate(scheduledFormatTemplate, targetLevel, deleteSource);
            return;
        }

        if (sourceLevel is ScheduledSignApp scheduledApp)
        {
            PasteScheduledApp(scheduledApp, targetLevel, deleteSource);
            return;
        }

        // Templates and apps are handled above, and regions are stopped here because a region also
        // counts as ScheduledContent and would otherwise fall into the next branch.
        if (sourceLevel is ScheduledFormatTemplateRegion)
        {
            // We don't support pasting regions.
        }
        else if (sourceLevel is ScheduledContent scheduledContent)
        {
            // Works out the container and the position after the target. A null container makes
            // the paste below do nothing.
            FindParentContainerAndItemIndex(scheduledContent, targetLevel, out var schContainer, out var insertIndex);
            PasteScheduledContent(scheduledContent, schContainer, deleteSource, insertIndex);
        }
    }

    /// <summary>
    /// Pastes the location as a location, which pastes in the target as a child of the provided target level.
    /// </summary>
    /// <param name="targetLocation">The target location.</param>
    /// <param name="pasteLocationAsChild">Whether to paste the location a child of the <paramref name="targetLocation"/> or alongside it.</param>
    public void PasteLocationToLocation(Location targetLocation, bool pasteLocationAsChild)
    {
        // Does nothing unless the stored source is a Location. Unlike PasteCompanyItems, this does
        // not clear the stored state after a cut.
        if (SourceItem is Location sourceLocation)
        {
            PasteLocation(sourceLocation, targetLocation, this.IsCut, pasteLocationAsChild);
        }
    }

    /// <summary>
    /// locations for paste in to tree view
    /// </summary>
    /// <param name="sourceLocation">source location</param>
    /// <param name="targetLocation">parent location</param>
    /// <param name="deleteSource">if delete</param>
    /// <param name="pasteLocationAsChild">pasting as child?</param>
    public void PasteLocationToLocation(Location sourceLocation, Location targetLocation, bool deleteSource, bool pasteLocationAsChild)
    {
        PasteLocation(sourceLocation, targetLocation, deleteSource, pasteLocationAsChild);
    }

    private void PasteMultipleCompanyItems(IEnumerable<ILevel> selectedLevels, ILevel targetLevel, bool deleteSource)
    {
        // For a multi-selection the target's type picks the strategy. Target types not matched
        // here paste nothing.
        if (targetLevel is Location targetLocation)
        {
            PasteMultipleItemsIntoLocation(selectedLevels, targetLocation, deleteSource);
            return;
        }

        if (targetLevel is Channel || targetLevel is Playlist)
        {
            // A Channel target is resolved to its own playlist, so scheduled items land in the
            // playlist either way.
            var targetPlaylist = (targetLevel as Playlist) ?? ((Channel)targetLevel).Playlist;
            PasteScheduledItemsIntoPlaylist(selectedLevels, targetPlaylist, deleteSource);

            // This is reached only when the target also matches Channel or Playlist. For a Machine
            // target, the scheduled items go into its playlist and the selected subscriptions are
            // also resubscribed to it.
            if (targetLevel is Machine targetMachine)
            {
                PasteSubscriptionsIntoMachine(selectedLevels, targetMachine, deleteSource);
            }

            return;
        }

        if (targetLevel is ScheduledFormatTemplateRegion targetSftr)
        {
            PasteScheduledContentsIntoScheduledRegion(selectedLevels, targetSftr, deleteSource);
        }
    }

    private void PasteMultipleItemsIntoLocation(IEnumerable<ILevel> selectedLevels, Location targetLocation, bool deleteSource)
    {
        // Each kind is pasted in its own pass with its own counter starting at 0, which keeps the
        // selection order within each kind. For example, two locations and one machine get
        // location indexes 0 and 1 and machine index 0.
        var locations = selectedLevels.Where(x => x is Location);
        var machines = selectedLevels.Where(x => x is Machine);
        var playlists = selectedLevels.Where(x => x is Playlist);
        // Machines are excluded from the channel pass so that a machine in the selection is pasted
        // only once, by the machine pass.
        var channels = selectedLevels.Where(x => x is Channel && !(x is Machine));
        int index = 0;

        foreach (Location location in locations)
        {
            PasteLocation(location, targetLocation, deleteSource, true, index++);
        }

        index = 0;

        foreach (Machine machine in machines)
        {
            PasteMachine(machine, targetLocation, deleteSource, index++);
        }

        index = 0;

        foreach (Playlist playlist in playlists)
        {
            PastePlaylist(playlist, targetLocation, deleteSource, index++);
        }

        index = 0;

        foreach (Channel channel in channels)
        {
            PasteChannel(channel, targetLocation, deleteSource, index++);
        }
    }

    private void PasteScheduledItemsIntoPlaylist(IEnumerable<ILevel> selectedLevels, Playlist targetPlaylist, bool deleteSource)
    {
        // Of the scheduled items, only templates and apps are pasted. Other kinds are skipped, and
        // the index advances only for items actually pasted, so pasted items stay contiguous.
        var scheduledItems = selectedLevels.Where(x => x is ScheduledContent);
        int index = 0;

        foreach (ScheduledContent item in scheduledItems)
        {
            if (item is ScheduledFormatTemplate template)
            {
                PasteScheduledFormatTemplate(template, targetPlaylist, deleteSource, index++);
                continue;
            }

            if (item is ScheduledSignApp app)
            {
                PasteScheduledApp(app, targetPlaylist, deleteSource, index++);
            }
        }
    }

    private void PasteSubscriptionsIntoMachine(IEnumerable<ILevel> selectedLevels, Machine targetMachine, bool deleteSource)
    {
        // Subscriptions carry no position. Each one is simply resubscribed to the target machine.
        var subscriptions = selectedLevels.Where(x => x is Subscription);

        foreach (Subscription item in subscriptions)
        {
            PasteSubscription(item, targetMachine, deleteSource);
        }
    }

    private void PasteScheduledContentsIntoScheduledRegion(IEnumerable<ILevel> selectedLevels, ScheduledFormatTemplateRegion targetSftr, bool deleteSource)
    {
        int index = 0;
        // The cast in foreach requires every selected level to be ScheduledContent; any other type
        // throws InvalidCastException. Items go into the region at 0, 1, 2 and so on, in selection
        // order.
        foreach (ScheduledContent item in selectedLevels)
        {
            PasteScheduledContent(item, targetSftr, deleteSource, index++);
        }
    }

    /// <summary>
    /// Targets that are not Locations are ignored. As a child, the target is the parent and the
    /// given index is used, so a single paste lands first. As a sibling, the target's parent
    /// becomes the parent and the index is one past the target: a target at IndexOf 2 gives index
    /// 3, directly after it.
    /// </summary>
    private void PasteLocation(Location location, ILevel targetLevel, bool deleteSource, bool pasteLocationAsChild, int index = 0)
    {
        if (targetLevel is Location targetLocation)
        {
            var parent = targetLocation;
            var uid = Guid.Empty;

            if (!pasteLocationAsChild)
            {
                parent = targetLocation.ParentLocation;
                index = parent.Locations.ToList().IndexOf(targetLocation) + 1;
                uid = targetLevel.UniqueId;
            }

            // The model index and the tree node index are separate values, and both are handed to
            // Move or Copy. The target's id is passed only for a sibling paste.
            var nodeIndex = Controller.IndexForAddedTreeItem(parent, LevelManager.NodeTypeForLevel(location), uid, index);

            if (deleteSource)
            {
                Controller.MoveLocation(location, parent, index, nodeIndex);
            }
            else
            {
                Controller.CopyLocation(location, parent, index, nodeIndex);
            }
        }
    }

    /// <summary>
    /// The Machine test comes before the Channel test, so a Machine target only gets the channel
    /// subscribed and no move or copy follows, because location stays null.
    /// </summary>
    private void PasteChannel(Channel source, ILevel targetLevel, bool deleteSource, int targetIndexIntoChannels = 0)
    {
        Location location = null;
        var uniqueId = Guid.Empty;

        if (targetLevel is Machine)
        {
            Controller.Subscribe(source, targetLevel);
            location = null;
        }
        else if (targetLevel is Location location1)
        {
            location = location1;
        }
        else if (targetLevel is Channel targetChannel)
        {
            // On a Channel target the pasted channel becomes a sibling right after it. The cast
            // requires the target channel's parent to be a Location.
            location = (Location)targetChannel.Parent;
            targetIndexIntoChannels = location.Channels.ToList().IndexOf(targetChannel) + 1;
            uniqueId = targetLevel.UniqueId;
        }

        if (location != null)
        {
            int nodeIndex = Controller.IndexForAddedTreeItem(location, LevelManager.NodeTypeForLevel(source), uniqueId, targetIndexIntoChannels);

            if (deleteSource)
            {
                Controller.MoveChannel(source, location, targetIndexIntoChannels, nodeIndex);
            }
            else
            {
                Controller.CopyChannel(source, location, targetIndexIntoChannels, nodeIndex);
            }
        }
    }

    private void PastePlaylist(Playlist source, ILevel targetLevel, bool deleteSource, int indexIntoPlaylists = 0)
    {
        Location location = null;
        var uniqueId = Guid.Empty;

        // A Location target inserts at the given index, which is 0 for a single paste. A Playlist
        // target inserts just after that playlist within its own location. Any other target does
        // nothing.
        if (targetLevel is Location location1)
        {
            location = location1;
        }
        else if (targetLevel is Playlist targetPlaylist)
        {
            location = targetPlaylist.Location;
            indexIntoPlaylists = location.Playlists.ToList().IndexOf(targetPlaylist) + 1;
            uniqueId = targetLevel.UniqueId;
        }

        if (location != null)
        {
            int nodeIndex = Controller.IndexForAddedTreeItem(location, LevelManager.NodeTypeForLevel(source), uniqueId, indexIntoPlaylists);

            if (deleteSource)
            {
                Controller.MovePlaylist(source, location, indexIntoPlaylists, nodeIndex);
            }
            else
            {
                Controller.CopyPlaylist(source, location, indexIntoPlaylists, nodeIndex);
            }
        }
    }

    private void PasteMachine(Machine source, ILevel targetLevel, bool deleteSource, int targetIndexIntoMachines = 0)
    {
        Location location = null;
        var uniqueId = Guid.Empty;

        // Same placement as playlists: into a Location at the given index, or right after a target
        // Machine inside the target's location.
        if (targetLevel is Location location1)
        {
            location = location1;
        }
        else if (targetLevel is Machine targetMachine)
        {
            location = targetMachine.Location;
            targetIndexIntoMachines = location.Machines.ToList().IndexOf(targetMachine) + 1;
            uniqueId = targetLevel.UniqueId;
        }

        if (location != null)
        {
            int nodeIndex = Controller.IndexForAddedTreeItem(location, LevelManager.NodeTypeForLevel(source), uniqueId, targetIndexIntoMachines);

            if (deleteSource)
            {
                Controller.MoveMachine(source, location, targetIndexIntoMachines, nodeIndex);
            }
            else
            {
                Controller.CopyMachine(source, location, targetIndexIntoMachines, nodeIndex);
            }
        }
    }

    private void PasteSubscription(Subscription source, ILevel targetLevel, bool deleteSource)
    {
        // Pasting a subscription onto itself does nothing, which stops a cut from deleting the
        // very subscription it targets.
        if (source == targetLevel)
        {
            return;
        }

        // The channel is looked up from the subscription's id before any deletion. On a cut the
        // original subscription is deleted first, so the net effect is a move to the new target.
        var channel = Controller.DataProviderService.FindChannel(source.ChannelUniqueId);

        if (deleteSource)
        {
            Controller.DeleteTreeItems(new List<ILevel>(new ILevel[] { source }));
        }

        Controller.Subscribe(channel, targetLevel);
    }

    private void PasteScheduledContent(ScheduledContent sourceScheduledContent, ScheduledContent schContainer, bool deleteSource, int insertIndex)
    {
        // A cut moves the content into any container. A copy is made only when the container is a
        // ScheduledFormatTemplateRegion; for other containers a copy does nothing.
        if (schContainer != null)
        {
            if (deleteSource)
            {
                Controller.MoveScheduledContent(sourceScheduledContent, schContainer, insertIndex);
            }
            else if (schContainer is ScheduledFormatTemplateRegion sftr)
            {
                Controller.CopyScheduledContent(sourceScheduledContent, sftr, insertIndex);
            }
        }
    }

    private void PasteScheduledFormatTemplate(ScheduledFormatTemplate sourceScheduledFormatTemplate, ILevel targetLevel, bool deleteSource, int index = 0)
    {
        Playlist playlist;

        // A Channel or Playlist target keeps the given index, which is 0 for a single paste, so
        // the template goes first.
        if (targetLevel is Channel targetChannel)
        {
            playlist = targetChannel.Playlist;
        }
        else if (targetLevel is Playlist targetPlaylist)
        {
            playlist = targetPlaylist;
        }
        else if (targetLevel is ScheduledSignApp)
        {
            var targetSchedApp = (ScheduledContent)targetLevel;
            // An app inside a region is replaced by its owning template, so the new template goes
            // into the playlist after that template rather than into the region. For example, a
            // template at position 4 gives index 5.
            var realTargetSchedContent = targetSchedApp.Parent is ScheduledFormatTemplateRegion ? targetSchedApp.FindParentTemplate() : targetSchedApp;
            playlist = realTargetSchedContent.FindParentPlaylist();
            index = playlist.IndexOfScheduledItem(realTargetSchedContent) + 1;
        }
        else if (targetLevel is ScheduledFormatTemplate)
        {
            var targetSchedFormat = (ScheduledContent)targetLevel;
            playlist = targetSchedFormat.FindParentPlaylist();
            index = playlist.IndexOfScheduledItem(targetSchedFormat) + 1;
        }
        else
        {
            // Any other target yields no playlist, so nothing is pasted.
            playlist = null;
            index = -1;
        }

        if (playlist != null)
        {
            if (deleteSource)
            {
                Controller.MoveScheduledTemplate(sourceScheduledFormatTemplate, playlist, index);
            }
            else
            {
                Controller.CopyScheduledTemplate(sourceScheduledFormatTemplate, playlist, index);
            }
        }
    }

    private void PasteScheduledApp(ScheduledSignApp sourceScheduledApp, ILevel targetLevel, bool deleteSource, int index = 0)
    {
        Playlist playlist;
        ScheduledFormatTemplateRegion region = null;
        switch (targetLevel)
        {
            // Channel and Playlist targets insert into the playlist at the given index.
            case Channel targetChannel:
                playlist = targetChannel.Playlist;
                break;
            case Playlist targetPlaylist:
                playlist = targetPlaylist;
                break;
            default:
            {
                switch (targetLevel)
                {
                    case ScheduledFormatTemplate:
                    // Templates and top-level apps put the new app right after them in their
                    // playlist. An app inside a region skips this case and reaches the general
                    // ScheduledContent case below.
                    case ScheduledSignApp and { Parent: not ScheduledFormatTemplateRegion }:
                    {
                        var targetSchedSched = (ScheduledContent)targetLevel;
                        playlist = targetSchedSched.FindParentPlaylist();
                        index = playlist.IndexOfScheduledItem(targetSchedSched) + 1;
                        break;
                    }
                    // Dropping onto a region inserts at the given index, which is 0 for a single
                    // paste.
                    case ScheduledFormatTemplateRegion targetRegion:
                        region = targetRegion;
                        playlist = null;
                        break;
                    case ScheduledContent targetSubElement:
                        // Other scheduled content places the app right after the target within its
                        // enclosing region. If no region is found, both playlist and region stay
                        // null and nothing is pasted.
                        region = targetSubElement.FindParentRegion();
                        playlist = null;
                        index = 0;

                        if (region != null)
                        {
                            index = region.IndexOfScheduledContent(targetSubElement) + 1;
                        }

                        break;
                    default:
                        playlist = null;
                        index = -1;
                        break;
                }

                break;
            }
        }

        // A found playlist takes precedence; otherwise a found region receives the app as
        // scheduled content.
        if (playlist != null)
        {
            if (deleteSource)
            {
                Controller.MoveScheduledApp(sourceScheduledApp, playlist, index);
            }
            else
            {
                Controller.CopyScheduledApp(sourceScheduledApp, playlist, index);
            }
        }
        else if (region != null)
        {
            if (deleteSource)
            {
                Controller.MoveScheduledContent(sourceScheduledApp, region, index);
            }
            else
            {
                Controller.CopyScheduledContent(sourceScheduledApp, region, index);
            }
        }
    }

    private void FindParentContainerAndItemIndex(ScheduledContent sourceScheduledContent, ILevel targetLevel, out ScheduledContent schContainer, out int insertIndex)
    {
        schContainer = null;
        insertIndex = -1;

        // Targets that are not scheduled content leave the container null and the index at -1, so
        // the caller pastes nothing.
        if (!(targetLevel is ScheduledContent targetScheduledContent))
        {
            return;
        }

        // The source counts as coming from a different category when its parent is not the
        // target's nearest container.
        var fromDifferentCategory = sourceScheduledContent.Parent != targetScheduledContent.FindNearestContainer();

        if (fromDifferentCategory && !(targetLevel is ScheduledFormatTemplateRegion))
        {
            // Climbs until the level sits directly inside a region, so content from another
            // category is placed beside that top-level item, not nested deeper. This requires such
            // an ancestor to exist.
            while (!(targetLevel.Parent is ScheduledFormatTemplateRegion))
            {
                targetLevel = targetLevel.Parent;
            }

            targetScheduledContent = (ScheduledContent)targetLevel;
        }

        // The target itself becomes the container when it is a region, or when it is a
        // ScheduledCategory in the source's own category. Otherwise the target's parent is the
        // container.
        schContainer = targetLevel is ScheduledFormatTemplateRegion || (!fromDifferentCategory && targetLevel is ScheduledCategory) ? targetScheduledContent : targetLevel.Parent as ScheduledContent;
        // The index is one past the target's position in the container. For example, a target at
        // position 1 gives 2, directly after it.
        insertIndex = schContainer == null ? -1 : schContainer.IndexOfScheduledContent(targetScheduledContent) + 1;
    }

    private MainFormController Controller { get; }

    /// <summary>
    /// Read-only view over the stored list; it reflects every Clear and refill.
    /// </summary>
    private IEnumerable<ILevel> ItemsToPaste => _levelsToPaste;

    /// <summary>
    /// Both a non-empty list and a stored source are needed, so CanPaste returns false after
    /// ClearLevelsToPaste.
    /// </summary>
    private bool HasItemsToPaste => ItemsToPaste.Any() && SourceItem != null;

    /// <summary>
    /// Survives ClearLevelsToPaste and changes only on the next SetLevelsToPaste.
    /// </summary>
    private bool IsCut { get; set; }

    private ILevel SourceItem { get; set; }
}
