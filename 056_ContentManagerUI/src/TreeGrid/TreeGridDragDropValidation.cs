/*
 * Decides whether dragging or pasting tree items onto a target in the content tree is allowed,
 * returning a ValidationState that is either Valid or the first conflict found. ValidateDragOver
 * sorts the request by the source item's type and the size of the selection, then hands it to a
 * type-specific helper. The helpers chain their checks and stop at the first non-Valid result:
 * tree level rules, media type fit, the user's permissions, workflow approval and whether a
 * channel is app aware. When the source is to be removed (deleteSource), the delete permission on
 * the source is checked last through the shared OperationChecker. No state is kept between calls.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.TreeGrid
{
    /// <summary>
    /// Evaluates one proposed drop or paste per call; the only instance state is the
    /// OperationChecker supplied at construction.
    /// </summary>
    public class TreeGridDragDropValidation
    {
        /// <summary>
        /// The checker is used only by ValidateDeleteTreeItem, so every static helper here works
        /// without it.
        /// </summary>
        public TreeGridDragDropValidation(OperationChecker opChecker)
        {
            OpChecker = opChecker;
        }

        private OperationChecker OpChecker { get; }

        /// <summary>
        /// The order of the branches below matters: each source type is matched only if no earlier
        /// branch applies. A multi-selection with an ICompanyItem source is routed to
        /// ValidateMultipleCompanyItems before the same-item test. Scheduled items and Content
        /// dropped on ScheduledContent are handled before the generic LevelManager parent and child
        /// rules. deleteSource marks a move rather than a copy, and forDragDrop is passed only to
        /// ValidateChannel.
        /// </summary>
        public ValidationState ValidateDragOver(ILevel sourceLevel, ILevel targetLevel, IDataLookupHelper dataHelper, IEnumerable<ILevel> selectedItems, bool deleteSource, bool forDragDrop)
        {
            // Only dataHelper is checked for null up front; null source and target become NoSource
            // and NoTarget results instead of exceptions.
            if (dataHelper == null)
            {
                throw new ArgumentNullException(nameof(dataHelper));
            }

            ValidationState validationState;

            if (sourceLevel == null)
            {
                validationState = ValidationState.NoSource;
            }
            else if (targetLevel == null)
            {
                validationState = ValidationState.NoTarget;
            }
            else if (selectedItems.Count() > 1 && sourceLevel is ICompanyItem)
            {
                validationState = ValidateMultipleCompanyItems(sourceLevel, targetLevel, dataHelper, selectedItems, deleteSource);
            }
            else if (ReferenceEquals(sourceLevel, targetLevel))
            {
                validationState = ValidationState.LevelConflict;
            }
            else if (sourceLevel is ScheduledFormatTemplate template)
            {
                validationState = ValidateScheduledFormatTemplate(template, targetLevel, dataHelper);
            }
            else if (sourceLevel is ScheduledSignApp app)
            {
                validationState = ValidateScheduledSignApp(app, targetLevel, dataHelper);
            }
            else if (sourceLevel is ScheduledFormatTemplateRegion)
            {
                validationState = ValidationState.LevelConflict;
            }
            else if (sourceLevel is ScheduledContent sourceScheduledContent)
            {
                validationState = ValidateScheduledContent(sourceScheduledContent, targetLevel, dataHelper, deleteSource);
            }
            else if (sourceLevel is Content content && targetLevel is ScheduledContent scheduledContent)
            {
                validationState = ValidateContentOverScheduledContent(content, scheduledContent, dataHelper);
            }
            else if (LevelManager.AllowedChild(targetLevel, sourceLevel) && LevelManager.AllowedParent(sourceLevel, targetLevel))
            {
                if (sourceLevel is FormatTemplate formatTemplate)
                {
                    validationState = ValidateFormatTemplate(targetLevel, dataHelper, formatTemplate);
                }
                else if (sourceLevel is SignApp signApp)
                {
                    validationState = ValidateSignApp(targetLevel, dataHelper, signApp);
                }
                else if (sourceLevel is Channel channel)
                {
                    validationState = ValidateChannel(channel, targetLevel, forDragDrop, dataHelper);
                }
                else if (sourceLevel is Playlist)
                {
                    validationState = ValidatePlaylist(targetLevel, dataHelper);
                }
                else if (sourceLevel is Subscription subscription)
                {
                    validationState = ValidateSubscription(subscription, targetLevel, dataHelper, deleteSource);
                }
                else if (sourceLevel is Location && targetLevel is Location)
                {
                    validationState = ValidateLocationOverLocation(sourceLevel, targetLevel, dataHelper);
                }
                else
                {
                    validationState = ValidationState.LevelConflict;
                }

                // On a single-item move whose type check passed, the source must also be
                // deletable. A failure is reported as AddItemPermissionConflict rather than as a
                // delete-specific state.
                if (validationState == ValidationState.Valid && selectedItems.Count() == 1 && deleteSource)
                {
                    validationState = ValidateDeleteTreeItem(sourceLevel, dataHelper, ValidationState.AddItemPermissionConflict);
                }
            }
            else
            {
                validationState = ValidationState.LevelConflict;
            }

            return validationState;
        }

        /// <summary>
        /// Handles a selection of more than one item. The branch is chosen from the parent of the
        /// item under the pointer and from the target. Location children can go to a non-company
        /// Location. Channel or Playlist children can go to a Playlist or Channel. Scheduled
        /// content can go to a template region. A set made up only of Locations can go to a
        /// Company. Any other combination is a LevelConflict.
        /// </summary>
        private ValidationState ValidateMultipleCompanyItems(ILevel sourceLevel, ILevel targetLevel, IDataLookupHelper dataHelper, IEnumerable<ILevel> selectedItems, bool deleteSource)
        {
            ValidationState validationState;

            // Company is excluded here so that dropping onto a Company falls through to the
            // Locations-only branch further down.
            if (sourceLevel.Parent is Location && targetLevel is Location targetLocation && !(targetLevel is Company))
            {
                validationState = ValidateLocationChildren(dataHelper, selectedItems, deleteSource, targetLocation);
            }
            else if (sourceLevel.Parent is Playlist || sourceLevel.Parent is Channel)
            {
                if (targetLevel is Playlist || targetLevel is Channel)
                {
                    validationState = ValidateChannelPlaylistChildren(targetLevel, dataHelper, selectedItems, deleteSource);
                }
                else
                {
                    validationState = ValidationState.LevelConflict;
                }
            }
            else if (sourceLevel is ScheduledFormatTemplateRegion)
            {
                validationState = ValidationState.LevelConflict;
            }
            else if (sourceLevel is ScheduledContent content && targetLevel is ScheduledFormatTemplateRegion targetRegion)
            {
                // The region checks run first, and the source's delete permission is checked only
                // when they pass and the items are being moved.
                validationState = ValidateMultipleScheduledItems(content, targetRegion, selectedItems, deleteSource, dataHelper);
                if (validationState == ValidationState.Valid && deleteSource)
                {
                    validationState = ValidateDeleteTreeItem(sourceLevel, dataHelper, ValidationState.ScheduleContentPermissionConflict);
                }
            }
            else if (targetLevel is Company targetCompany && selectedItems.All(x => x is Location))
            {
                // The All check just above guarantees the cast succeeds. Only the first selected
                // Location is passed on for the location, ancestor and delete checks.
                Location location = (Location)selectedItems.First();
                validationState = ValidateLocationChildren(dataHelper, deleteSource, targetCompany, location);
            }
            else
            {
                validationState = ValidationState.LevelConflict;
            }

            return validationState;
        }

        /// <summary>
        /// Validates a mixed selection moved between channels and playlists in up to three stages:
        /// the first scheduled format template (regions excluded), then the first scheduled sign
        /// app, then the subscriptions. Each stage runs only if the previous one left the state
        /// Valid. A selection holding none of these types returns Valid.
        /// </summary>
        private ValidationState ValidateChannelPlaylistChildren(ILevel targetLevel, IDataLookupHelper dataHelper, IEnumerable<ILevel> selectedItems, bool deleteSource)
        {
            ValidationState validationState = ValidationState.Valid;

            if (selectedItems.FirstOrDefault(x => x is ScheduledFormatTemplate && !(x is ScheduledFormatTemplateRegion)) is ScheduledFormatTemplate template)
            {
                validationState = ValidateScheduledFormatTemplate(template, targetLevel, dataHelper);

                if (validationState == ValidationState.Valid && deleteSource)
                {
                    validationState = ValidateDeleteTreeItem(template, dataHelper, ValidationState.ScheduleContentPermissionConflict);
                }
            }

            if (validationState == ValidationState.Valid)
            {
                if (selectedItems.FirstOrDefault(x => x is ScheduledSignApp) is ScheduledSignApp app)
                {
                    validationState = ValidateScheduledSignApp(app, targetLevel, dataHelper);

                    if (validationState == ValidationState.Valid && deleteSource)
                    {
                        validationState = ValidateDeleteTreeItem(app, dataHelper, ValidationState.ScheduleContentPermissionConflict);
                    }
                }
            }

            if (validationState == ValidationState.Valid)
            {
                if (selectedItems.FirstOrDefault(x => x is Subscription) is Subscription subscription)
                {
                    // The level rules are checked once, on the first subscription, on the basis
                    // that the rest share its type.
                    bool allowedChild = LevelManager.AllowedChild(targetLevel, subscription);
                    bool allowedParent = LevelManager.AllowedParent(subscription, targetLevel);

                    if (!allowedChild || !allowedParent)
                    {
                        validationState = ValidationState.LevelConflict;
                    }

                    if (validationState == ValidationState.Valid && deleteSource)
                    {
                        validationState = ValidateDeleteTreeItem(subscription, dataHelper, ValidationState.SubscriptionPermissionConflict);
                    }

                    if (validationState == ValidationState.Valid)
                    {
                        // Every selected subscription, including the first one, is validated
                        // against the target machine, and the loop stops at the first conflict.
                        // Example: if the second of three subscriptions already exists on the
                        // target machine, the result is SubscriptionAlreadyExists and the third is
                        // never examined.
                        foreach (Subscription sub in selectedItems.Where(x => x is Subscription).Select(y => (Subscription)y))
                        {
                            validationState = ValidateSubscription(sub, targetLevel, dataHelper, deleteSource);

                            if (validationState != ValidationState.Valid)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return validationState;
        }

        /// <summary>
        /// Validates a multi-selection dropped on a Location. It first checks for a Channel or
        /// Playlist (create-player permission, plus delete permission when moving), then for
        /// Locations.
        /// </summary>
        private ValidationState ValidateLocationChildren(IDataLookupHelper dataHelper, IEnumerable<ILevel> selectedItems, bool deleteSource, Location targetLocation)
        {
            ValidationState validationState = ValidationState.Valid;

            // Only the first Channel or Playlist found is checked, since the create-player
            // permission depends on the target location and not on which child is moved.
            if (selectedItems.FirstOrDefault(x => x is Channel || x is Playlist) is ILevel child)
            {
                validationState = ValidateChannelPlaylistOverLocation(targetLocation, dataHelper);

                if (validationState == ValidationState.Valid && deleteSource)
                {
                    validationState = ValidateDeleteTreeItem(child, dataHelper, ValidationState.AddItemPermissionConflict);
                }
            }

            if (validationState == ValidationState.Valid && selectedItems.FirstOrDefault(x => x is Location) is Location oldLocation)
            {
                validationState = ValidateLocationChildren(dataHelper, deleteSource, targetLocation, oldLocation);

                if (validationState == ValidationState.Valid)
                {
                    // Each selected Location is checked against the target's ancestor chain, so no
                    // Location can be dropped into itself or into one of its own descendants. One
                    // failure anywhere in the set makes the whole drop a LevelConflict.
                    validationState = selectedItems.Where(x => x is Location).Select(y => (Location)y)
                        .All(x => CheckTargetAncestors(x, targetLocation) == ValidationState.Valid)
                            ? ValidationState.Valid
                            : ValidationState.LevelConflict;
                }
            }

            return validationState;
        }

        /// <summary>
        /// Checks one location-on-location move: the ancestor and create-location checks come
        /// first, and the delete permission is checked only when moving.
        /// </summary>
        private ValidationState ValidateLocationChildren(IDataLookupHelper dataHelper, bool deleteSource, Location targetLocation, Location sourceLocation)
        {
            ValidationState validationState = ValidateLocationOverLocation(sourceLocation, targetLocation, dataHelper);

            if (validationState == ValidationState.Valid && deleteSource)
            {
                validationState = ValidateDeleteTreeItem(sourceLocation, dataHelper, ValidationState.AddItemPermissionConflict);
            }

            return validationState;
        }

        /// <summary>
        /// Decides whether library Content can be scheduled by dropping it onto an already
        /// scheduled item. The result starts as MediaTypeConflict, so ordinary content whose target
        /// has no parent region, or whose region rejects the content, keeps that state.
        /// </summary>
        private static ValidationState ValidateContentOverScheduledContent(Content sourceContent, ScheduledContent targetScheduledContent, IDataLookupHelper dataHelper)
        {
            ValidationState result = ValidationState.MediaTypeConflict;

            if (sourceContent is FormatTemplate || sourceContent is SignApp)
            {
                // For templates and apps, permission is judged against the playlist that holds the
                // target, not against the target item itself.
                Playlist parentPlaylist = targetScheduledContent.FindParentPlaylist();

                if (sourceContent is FormatTemplate format)
                {
                    if (dataHelper.IsAdministrator || PermissionsManager.CanScheduleFormatTemplate(dataHelper.User, format, parentPlaylist, dataHelper))
                    {
                        result = ValidationState.Valid;
                    }
                    else
                    {
                        result = ValidationState.ScheduleFormatTemplatePermissionConflict;
                    }
                }
                else if (sourceContent is SignApp app)
                {
                    // An app dropped inside a template region is refused when the playlist's
                    // parent channel is not app aware. Outside a region, this restriction is not
                    // applied.
                    if (targetScheduledContent.FindParentRegion() != null
                        && parentPlaylist.Parent is Channel channel && !channel.IsAppAware(dataHelper))
                    {
                        result = ValidationState.UnsupportedTypeConflict;
                    }
                    else if (dataHelper.IsAdministrator || PermissionsManager.CanScheduleApp(dataHelper.User, app, parentPlaylist, dataHelper))
                    {
                        result = HasWorkflowConflict(dataHelper.Settings, app.Configuration)
                            ? ValidationState.WorkflowConflict
                            : ValidationState.Valid;
                    }
                    else
                    {
                        // A refused app permission reports the same state as a refused format
                        // template permission.
                        result = ValidationState.ScheduleFormatTemplatePermissionConflict;
                    }
                }
            }
            else if (targetScheduledContent.FindParentRegion() is ScheduledFormatTemplateRegion parentRegion && parentRegion.Region.IsContentValid(dataHelper, sourceContent))
            {
                if (dataHelper.IsAdministrator || PermissionsManager.CanScheduleContent(dataHelper.User, sourceContent, parentRegion, dataHelper))
                {
                    result = HasWorkflowConflict(dataHelper.Settings, sourceContent)
                        ? ValidationState.WorkflowConflict
                        : ValidationState.Valid;
                }
                else
                {
                    result = ValidationState.ScheduleContentPermissionConflict;
                }
            }

            return result;
        }

        /// <summary>
        /// Reports a conflict only when workflow is enabled in the database settings and the item
        /// is not yet approved. With workflow off, unapproved items pass.
        /// </summary>
        private static bool HasWorkflowConflict(DatabaseSettings settings, IWorkflowItem wfItem)
        {
            return settings.WorkflowEnabled && !wfItem.IsApproved;
        }

        /// <summary>
        /// Validates several scheduled items dropped onto a template region. The item under the
        /// pointer gets the full ValidateScheduledContent check; the other items are checked only
        /// for media type fit and for app support.
        /// </summary>
        private static ValidationState ValidateMultipleScheduledItems(ScheduledContent sourceSchedContent, ScheduledFormatTemplateRegion targetRegion, IEnumerable<ILevel> selectedItems, bool deleteSource, IDataLookupHelper dataHelper)
        {
            ValidationState validationState = ValidateScheduledContent(sourceSchedContent, targetRegion, dataHelper, deleteSource);

            // A region that allows all content skips the per-item media check entirely.
            if (validationState == ValidationState.Valid && !targetRegion.Region.AllowAllContent)
            {
                // The source is left out because it was already checked above. Scheduled sign apps
                // are left out because their support is decided by the channel's app awareness
                // below.
                var scheduledContentsInSelection = selectedItems.Where(x => x is ScheduledContent && !(x is ScheduledSignApp) && !ReferenceEquals(x, sourceSchedContent))
                    .Select(y => (ScheduledContent)y);

                if (scheduledContentsInSelection.Any(x => !targetRegion.Region.IsContentValid(dataHelper, x.Content)))
                {
                    validationState = ValidationState.MediaTypeConflict;
                }
            }

            if (validationState == ValidationState.Valid)
            {
                // Validate Support static SignApp Content
                if (targetRegion.FindFirstAncestor<Channel>() is Channel channel && !channel.IsAppAware(dataHelper))
                {
                    // A single scheduled sign app anywhere in the selection refuses the whole drop
                    // when the region's channel is not app aware.
                    if (selectedItems.Any(x => x is ScheduledSignApp))
                    {
                        validationState = ValidationState.UnsupportedTypeConflict;
                    }
                }
            }
            return validationState;
        }

        /// <summary>
        /// Validates dropping a scheduled item onto another scheduled item; any other target is a
        /// LevelConflict.
        /// </summary>
        private static ValidationState ValidateScheduledContent(ScheduledContent sourceScheduledContent, ILevel targetLevel, IDataLookupHelper dataHelper, bool deleteSource)
        {
            ValidationState validationState = ValidationState.LevelConflict;
            if (targetLevel is ScheduledContent targetSchContent)
            {
                if (sourceScheduledContent.Parent is ScheduledCategory sourceParentCategory)
                {
                    ScheduledContent nearestContainer = targetSchContent.FindNearestContainer();

                    // Because && binds tighter than ||, two cases pass here. The first is a move
                    // (deleteSource) within the same category, where the target's nearest
                    // container is the source's own category. The second is a copy (no
                    // deleteSource) whose target's nearest container is a template region. A move
                    // into a region, or a copy within the category, is a LevelConflict.
                    if (ReferenceEquals(sourceParentCategory, nearestContainer) && deleteSource
                        || (nearestContainer is ScheduledFormatTemplateRegion && !deleteSource))
                    {
                        if (dataHelper.IsAdministrator || PermissionsManager.CanScheduleContent(dataHelper.User, sourceScheduledContent.Content, nearestContainer, dataHelper))
                        {
                            validationState = ValidationState.Valid;
                        }
                        else
                        {
                            validationState = ValidationState.ScheduleContentPermissionConflict;
                        }
                    }
                    else
                    {
                        validationState = ValidationState.LevelConflict;
                    }
                }
                else
                {
                    // For items that are not in a category, the target's enclosing region must
                    // exist and accept the content's media type. Otherwise the result is
                    // MediaTypeConflict rather than LevelConflict.
                    ScheduledFormatTemplateRegion targetRegion = targetSchContent.FindParentRegion();

                    if (targetRegion != null && targetRegion.Region.IsContentValid(dataHelper, sourceScheduledContent.Content))
                    {
                        if (dataHelper.IsAdministrator || PermissionsManager.CanScheduleContent(dataHelper.User, sourceScheduledContent.Content, targetRegion, dataHelper))
                        {
                            validationState = ValidationState.Valid;
                        }
                        else
                        {
                            validationState = ValidationState.ScheduleContentPermissionConflict;
                        }
                    }
                    else
                    {
                        validationState = ValidationState.MediaTypeConflict;
                    }
                }
            }

            return validationState;
        }

        /// <summary>
        /// A scheduled format template may go directly onto a Channel or Playlist. It may also go
        /// onto a scheduled template, or onto a scheduled app that is not directly inside a region,
        /// in which case the enclosing playlist becomes the target. The permission check then runs
        /// against that resolved container.
        /// </summary>
        private static ValidationState ValidateScheduledFormatTemplate(ScheduledFormatTemplate sourceScheduledFormatTemplate, ILevel targetLevel,
            IDataLookupHelper dataHelper)
        {
            ValidationState validationState;
            // Starts as the target itself, so a Channel target is passed to the permission check
            // as the container.
            ILevel playlist = targetLevel;

            if (targetLevel is Channel || targetLevel is Playlist)
            {
                validationState = ValidationState.Valid;
            }
            else if (targetLevel is ScheduledFormatTemplate || ((targetLevel is ScheduledSignApp) && !(targetLevel.Parent is ScheduledFormatTemplateRegion)))
            {
                // The type test on the branch above guarantees this cast. A null enclosing
                // playlist turns the drop into a LevelConflict.
                playlist = ((ScheduledContent)targetLevel).FindParentPlaylist();
                validationState = playlist != null ? ValidationState.Valid : ValidationState.LevelConflict;
            }
            else
            {
                validationState = ValidationState.LevelConflict;
            }

            if (validationState == ValidationState.Valid && !dataHelper.IsAdministrator &&
                !PermissionsManager.CanScheduleFormatTemplate(dataHelper.User, sourceScheduledFormatTemplate.Template, playlist, dataHelper))
            {
                validationState = ValidationState.ScheduleFormatTemplatePermissionConflict;
            }
            return validationState;
        }

        /// <summary>
        /// Follows the same target rules as ValidateScheduledFormatTemplate, with one more case.
        /// Any other scheduled item is accepted unless its nearest container is a category, and
        /// that container is then used for the permission check.
        /// </summary>
        private static ValidationState ValidateScheduledSignApp(ScheduledSignApp sourceSchApp, ILevel targetLevel,
            IDataLookupHelper dataHelper)
        {
            ValidationState validationState;
            ILevel playlist = targetLevel;

            if (targetLevel is Channel || targetLevel is Playlist)
            {
                validationState = ValidationState.Valid;
            }
            else if (targetLevel is ScheduledFormatTemplate || ((targetLevel is ScheduledSignApp) && !(targetLevel.Parent is ScheduledFormatTemplateRegion)))
            {
                playlist = ((ScheduledContent)targetLevel).FindParentPlaylist();
                validationState = playlist != null ? ValidationState.Valid : ValidationState.LevelConflict;
            }
            else if (targetLevel is ScheduledContent targetScheduledContent)
            {
                ScheduledContent nearestContainer = targetScheduledContent.FindNearestContainer();
                playlist = nearestContainer;
                validationState = nearestContainer is ScheduledCategory ? ValidationState.LevelConflict : ValidationState.Valid;
            }
            else
            {
                validationState = ValidationState.LevelConflict;
            }
            if(validationState == ValidationState.Valid)
            {
                // App awareness is checked on the nearest Channel above the target. When there is
                // no Channel ancestor, this check is skipped.
                Channel parentChannel = targetLevel.FindFirstAncestor<Channel>();
                if(parentChannel!=null && !parentChannel.IsAppAware(dataHelper))
	            {
                    validationState = ValidationState.UnsupportedTypeConflict;
	            }
                if(validationState == ValidationState.Valid && !dataHelper.IsAdministrator &&
                                 !PermissionsManager.CanScheduleApp(dataHelper.User, sourceSchApp.App, playlist, dataHelper))
                {
                    validationState = ValidationState.ScheduleContentPermissionConflict;
                }
            }

            return validationState;
        }

        /// <summary>
        /// Refuses a location drop that would create a cycle, then requires create-location
        /// permission at the target unless the user is an administrator.
        /// </summary>
        private static ValidationState ValidateLocationOverLocation(ILevel sourceLevel, ILevel targetLevel, IDataLookupHelper dataHelper)
        {
            ValidationState validationState = CheckTargetAncestors(sourceLevel, targetLevel);

            if (validationState == ValidationState.Valid && !dataHelper.IsAdministrator &&
                !PermissionsManager.CanCreateLocation(dataHelper.User, targetLevel, dataHelper))
            {
                validationState = ValidationState.AddItemPermissionConflict;
            }
            return validationState;
        }

        /// <summary>
        /// Walks from the target up through each Parent, starting with the target itself, and
        /// reports LevelConflict if the source appears anywhere on that chain. Example: with target
        /// C whose chain is C, then B, then A, dragging A onto C finds A at the third step and
        /// returns LevelConflict. A null target returns Valid.
        /// </summary>
        private static ValidationState CheckTargetAncestors(ILevel sourceLevel, ILevel parent)
        {
            ValidationState validationState = ValidationState.Valid;

            while (parent != null && validationState == ValidationState.Valid)
            {
                if (ReferenceEquals(sourceLevel, parent))
                {
                    validationState = ValidationState.LevelConflict;
                }
                parent = parent.Parent;
            }
            return validationState;
        }

        /// <summary>
        /// Channels and playlists both need create-player permission at the destination location;
        /// administrators bypass the check.
        /// </summary>
        private static ValidationState ValidateChannelPlaylistOverLocation(Location targetLocation, IDataLookupHelper dataHelper)
        {
            ValidationState validationState = ValidationState.Valid;

            if (!dataHelper.IsAdministrator && !PermissionsManager.CanCreatePlayer(dataHelper.User, targetLocation, dataHelper))
            {
                validationState = ValidationState.AddItemPermissionConflict;
            }
            return validationState;
        }

        /// <summary>
        /// A Channel may be dropped onto a Location, or onto a Channel of the same kind (both
        /// Machine or both not). In those cases the destination location is then checked for
        /// create-player permission. Dropping a plain Channel onto a Machine during drag and drop
        /// means subscribing the machine to it, and every other pairing is a LevelConflict.
        /// </summary>
        private static ValidationState ValidateChannel(Channel sourceChannel, ILevel targetLevel, bool forDragDrop, IDataLookupHelper dataHelper)
        {
            ValidationState validationState = ValidationState.LevelConflict;
            Location channelLocation = null;

            if (targetLevel is Location targetLocation)
            {
                channelLocation = targetLocation;
                validationState = ValidationState.Valid;
            }
            else if (targetLevel is Channel targetChannel)
            {
                // True when both are Machines or neither is; the new channel then lives in the
                // target channel's location.
                if (((sourceChannel is Machine) && (targetChannel is Machine)) ||
                    ((!(sourceChannel is Machine)) && (!(targetChannel is Machine))))
                {
                    channelLocation = targetChannel.Location;
                    validationState = ValidationState.Valid;
                }
                else if (forDragDrop && !(sourceChannel is Machine) && targetChannel is Machine machine)
                {
                    // The subscription path leaves channelLocation null, so the create-player
                    // check at the end does not run. Only the subscribe permission applies.
                    validationState = ValidationState.Valid;

                    Subscription sub = machine.Playlist.Subscriptions.FirstOrDefault(s => s.ChannelUniqueId == sourceChannel.UniqueId);

                    if (sub == null)
                    {
                        if (!dataHelper.IsAdministrator && !PermissionsManager.CanSubscribe(dataHelper.User, sourceChannel, targetLevel, dataHelper))
                        {
                            validationState = ValidationState.SubscriptionPermissionConflict;
                        }
                    }
                    else
                    {
                        validationState = ValidationState.SubscriptionAlreadyExists;
                    }
                }
            }

            if (validationState == ValidationState.Valid && channelLocation != null)
            {
                validationState = ValidateChannelPlaylistOverLocation(channelLocation, dataHelper);
            }
            return validationState;
        }

        /// <summary>
        /// A Playlist may go onto a Location or next to another Playlist, which gives that
        /// playlist's location. Both paths need create-player permission at the resulting location.
        /// </summary>
        private static ValidationState ValidatePlaylist(ILevel targetLevel, IDataLookupHelper dataHelper)
        {
            ValidationState validationState = ValidationState.LevelConflict;
            Location playlistLocation = null;

            if (targetLevel is Location targetLocation)
            {
                playlistLocation = targetLocation;
                validationState = ValidationState.Valid;
            }
            else if (targetLevel is Playlist targetPlaylist)
            {
                playlistLocation = targetPlaylist.Location;
                validationState = ValidationState.Valid;
            }

            if (validationState == ValidationState.Valid && playlistLocation != null)
            {
                validationState = ValidateChannelPlaylistOverLocation(playlistLocation, dataHelper);
            }
            return validationState;
        }

        /// <summary>
        /// The machine is either the target Machine or the parent of a target Subscription. The
        /// cast assumes a Subscription's parent is a Machine. If no machine is resolved, or the
        /// subscribed channel cannot be found, the result stays Valid.
        /// </summary>
        private static ValidationState ValidateSubscription(Subscription sub, ILevel targetLevel, IDataLookupHelper dataHelper, bool deleteSource)
        {
            ValidationState validationState = ValidationState.Valid;
            Machine machineForSubscription = null;

            if (targetLevel is Machine machine)
            {
                machineForSubscription = machine;
            }
            else if (targetLevel is Subscription subscription)
            {
                machineForSubscription = (Machine)subscription.Parent;
            }

            Channel subscriptionChannel = dataHelper.FindChannel(sub.ChannelUniqueId);

            if ((machineForSubscription != null) && (subscriptionChannel != null))
            {
                if (!machineForSubscription.Playlist.Subscriptions.Any(s => s.ChannelUniqueId == subscriptionChannel.UniqueId))
                {
                    if (!dataHelper.IsAdministrator && !PermissionsManager.CanSubscribe(dataHelper.User, subscriptionChannel, targetLevel, dataHelper))
                    {
                        validationState = ValidationState.SubscriptionPermissionConflict;
                    }
                }
                else if (!ReferenceEquals(sub.Parent, machineForSubscription) || !deleteSource)
                {
                    validationState = ValidationState.SubscriptionAlreadyExists;
                }
            }

            return validationState;
        }

        /// <summary>
        /// Only Channel and Playlist targets need the schedule permission. Other targets that
        /// passed the level rules in ValidateDragOver are accepted as they are.
        /// </summary>
        private static ValidationState ValidateFormatTemplate(ILevel targetLevel, IDataLookupHelper dataHelper, FormatTemplate template)
        {
            ValidationState validationState = ValidationState.Valid;

            if ((targetLevel is Channel) || (targetLevel is Playlist))
            {
                if (!dataHelper.IsAdministrator && !PermissionsManager.CanScheduleFormatTemplate(dataHelper.User, template, targetLevel, dataHelper))
                {
                    validationState = ValidationState.ScheduleFormatTemplatePermissionConflict;
                }
            }
            return validationState;
        }
        /// <summary>
        /// Checks the same permission as ValidateFormatTemplate, but for apps. It then checks
        /// workflow approval of the app's configuration, and a refused permission reports the
        /// format template permission state.
        /// </summary>
        private static ValidationState ValidateSignApp(ILevel targetLevel, IDataLookupHelper dataHelper, SignApp app)
        {
            ValidationState validationState = ValidationState.Valid;

            if ((targetLevel is Channel) || (targetLevel is Playlist))
            {
                if (dataHelper.IsAdministrator || PermissionsManager.CanScheduleApp(dataHelper.User, app, targetLevel, dataHelper))
                {
                    validationState = HasWorkflowConflict(dataHelper.Settings, app.Configuration)
                        ? ValidationState.WorkflowConflict
                        : ValidationState.Valid;
                }
                else
                {
                    validationState = ValidationState.ScheduleFormatTemplatePermissionConflict;
                }
            }
            return validationState;
        }

        /// <summary>
        /// Converts the checker's delete decision into Valid or the error state chosen by the
        /// caller. This lets each caller report the conflict that fits its context, such as
        /// ScheduleContentPermissionConflict or SubscriptionPermissionConflict.
        /// </summary>
        private ValidationState ValidateDeleteTreeItem(ILevel itemToDelete, IDataLookupHelper dataHelper, ValidationState errorState)
        {
            if (!OpChecker.CanDeleteTreeItem(itemToDelete, dataHelper))
            {
                return errorState;
            }
            return ValidationState.Valid;
        }
    }
}
