using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;

namespace ZALVATRO.ContentManagerShared
{
	/// <summary>
	/// Utility class that encapsulates functionality used to determine whether a user can delete one or multiple items and their child items.
	/// </summary>
	public static class DeleteUtils
	{
		/// <summary>
		/// Stops at the first item that fails and returns only its status; the failing item's type
		/// is dropped. An empty sequence returns Success.
		/// </summary>
		public static DeleteStatus CheckDeleteTreeItems(IEnumerable<ILevel> itemsToDelete, IDataLookupHelper dataHelper) {
			DeleteCheckResult result = new DeleteCheckResult(DeleteStatus.Success);
			foreach (ILevel item in itemsToDelete)
			{
				// Each result replaces the previous one, so the returned status is always the last
				// item checked.
				result = CheckDeleteTreeItem(item, dataHelper);
				if (!result.IsSuccess)
				{
					break;
				}
			}
			return result.Status;
		}

		/// <summary>
		/// Determines whether a user can delete an item
		/// </summary>
		/// <param name="level">The item to delete</param>
		/// <param name="dataHelper">The data lookup.</param>
		/// <returns>
		/// 	The status of the check and the type of the item that may not be deleted.
		/// </returns>
		public static DeleteCheckResult CheckDeleteTreeItem(ILevel level, IDataLookupHelper dataHelper)
		{
			// Administrators skip every permission check below, but they still go through the
			// workflow check.
			DeleteStatus status = DeleteStatus.Success;

			User user = dataHelper.User;
			string itemNotAllowedType = string.Empty;

			// Check permissions
			if (!dataHelper.IsAdministrator)
			{
				if (level is Location)
				{
					Location location = (Location)level;
					// Deleting a location is checked against its parent location, not against the
					// location itself.
					if (!PermissionsManager.CanDeleteLocation(user, location.Parent, dataHelper))
					{
						itemNotAllowedType = "location";
						status = DeleteStatus.ErrorPermissions;
					}
				}
				else if (level is Channel)
				{
					Channel channel = (Channel)level;
					// Channels, machines and playlists all use the player-delete permission on
					// their owning location.
					if (!PermissionsManager.CanDeletePlayer(user, channel.Location, dataHelper))
					{
						itemNotAllowedType = "channel";
						status = DeleteStatus.ErrorPermissions;
					}
				}
				else if (level is Machine)
				{
					Machine machine = (Machine)level;
					if (!PermissionsManager.CanDeletePlayer(user, machine.Location, dataHelper))
					{
						itemNotAllowedType = "player";
						status = DeleteStatus.ErrorPermissions;
					}
				}
				else if (level is Playlist)
				{
					Playlist playlist = (Playlist)level;
					if (!PermissionsManager.CanDeletePlayer(user, playlist.Location, dataHelper))
					{
						itemNotAllowedType = "playlist";
						status = DeleteStatus.ErrorPermissions;
					}
				}
				else if (level is ScheduledFormatTemplate)
				{
					ScheduledFormatTemplate scheduledFormatTemplate = (ScheduledFormatTemplate)level;
					// Unscheduling is checked against the playlist that contains the scheduled
					// item, not the item's direct parent.
					Playlist parentPlaylist = scheduledFormatTemplate.FindParentPlaylist();
					if (!PermissionsManager.CanUnscheduleFormatTemplate(user, scheduledFormatTemplate.Template, parentPlaylist, dataHelper))
					{
						itemNotAllowedType = "scheduled template";
						status = DeleteStatus.ErrorPermissions;
					}
				}
				else if (level is ScheduledSignApp)
				{
					// This branch must come before ScheduledContent, because a ScheduledSignApp is
					// itself a ScheduledContent (FindReferringScheduledApps pattern-matches it
					// that way). Moving it after would route apps to the content check.
					ScheduledSignApp scheduledApp = (ScheduledSignApp)level;
                    Playlist parentPlaylist = scheduledApp.FindParentPlaylist();
                    if(!PermissionsManager.CanUnscheduleApp(user, scheduledApp.App, parentPlaylist, dataHelper)) {
                        itemNotAllowedType = "scheduled app";
                        status = DeleteStatus.ErrorPermissions;
                    }
				}
				else if (level is ScheduledContent)
				{
					ScheduledContent scheduledContent = (ScheduledContent)level;
					if (!dataHelper.IsAdministrator && !PermissionsManager.CanUnscheduleContent(user, scheduledContent.Content, scheduledContent.FindNearestContainer(), dataHelper))
					{
						itemNotAllowedType = "scheduled item";
						status = DeleteStatus.ErrorPermissions;
					}
				}
				else if (level is Subscription)
				{
					Subscription subscription = (Subscription)level;
					// If the subscribed channel can't be found, no permission check runs and the
					// subscription counts as deletable.
					Channel channelForSubscription = dataHelper.FindChannel(subscription.ChannelUniqueId);
					if (channelForSubscription != null) {
						if (!PermissionsManager.CanSubscribe(user, channelForSubscription, subscription.Parent, dataHelper))
						{
							itemNotAllowedType = "subscription";
							status = DeleteStatus.ErrorPermissions;
						}
					}
				}
			}

			// Check workflow approval
			if (status == DeleteStatus.Success && dataHelper.Settings.WorkflowEnabled)
			{
				// It looks at the item and all its descendants, so one pending scheduled app
				// anywhere in the subtree blocks the whole delete.
				if (!WorkflowUtils.DescendantScheduledAppsAreNewOrApproved(level))
				{
					status = DeleteStatus.ErrorWorkflow;
				}
			}

			// itemNotAllowedType stays empty on success and on a workflow error.
			return new DeleteCheckResult(status, itemNotAllowedType);
		}

        /// <summary>
        /// Check if user can delete Content items and all their referring items, as well as if user has permissions for any Scheduled items referring to the Content, as well as if those items can be deleted
        /// </summary>
        /// <param name="referringItems">List of Location(s) / Channel(s) / Machine(s) that refer to the Content</param>
        /// <param name="item">the Content being checked</param>
        /// <param name="dataHelper"></param>
        public static DeleteReferringItemsCheckResult CheckDeleteContentReferringItems(IEnumerable<ILevel> referringItems, Content item, IDataLookupHelper dataHelper)
        {
            List<ILevel> itemsToDelete = new List<ILevel>(); // these are all the top level items that need to be delted (i.e. Locations, Channels, Machines (and their child Locations, Channels, Machines)). This function will also return all scheduled items that refer to the Content that will be deleted as a result of deleting all these items

            // since deleting the content will also remove any scheduled app configurations referencing it, check segments and configs the same way we check individual scheduled apps
            DeleteStatus status = FindReferringScheduledApps(referringItems, item, dataHelper, out var referringSchApps);
            if(DeleteStatus.Success == status) {
                foreach(ILevel referringItem in referringItems) {
                    if(referringItem is SignApp referringApp) {
                        // Referring apps and contents are only edited, not deleted, so they don't
                        // go into itemsToDelete.
                        if(!dataHelper.IsAdministrator && !PermissionsManager.CanEditAppProperties(dataHelper.User, referringApp, dataHelper))
                            status = DeleteStatus.ErrorPermissions;
                        else if(!WorkflowItemIsEditable(referringApp.Configuration, dataHelper)) {
                            status = DeleteStatus.ErrorWorkflow;
                        }
                    } else if(referringItem is Content referringContent) {
                        // Unlike the app branch, there is no administrator bypass here, so
                        // administrators also need content edit permission.
                        if(!PermissionsManager.CanEditContentProperties(dataHelper.User, referringContent, dataHelper))
                            status = DeleteStatus.ErrorPermissions;
                        else if(!WorkflowItemIsEditable(referringContent, dataHelper)) {
                            status = DeleteStatus.ErrorWorkflow;
                        }
                    } else if(referringItem is DatabaseSettings && dataHelper.IsAdministrator == false) {
                        status = DeleteStatus.ErrorPermissions;
                        
                    } else {
                        // itemsToDelete is filled here but never read in this method.
                        itemsToDelete.Add(referringItem);
                    }

                    if(status != DeleteStatus.Success)
                        break; // no need to continue checking referring items
                }
            }

            // if the app config is new/approved, but a scheduled app is pending, still I don't see the need to let user move forward
            if(status == DeleteStatus.Success) {
                // because we may end up deleting multiple scheduled app configurations at once, make sure the user can unschedule all apps
                if(!dataHelper.IsAdministrator && referringSchApps.Any(x => !PermissionsManager.CanUnscheduleApp(dataHelper.User, x.sch.App, x.sch.FindParentPlaylist(), dataHelper))) {
                    status = DeleteStatus.ErrorPermissions;
                } else if(referringSchApps.Any(x => !WorkflowItemIsEditable(x.conf, dataHelper))) {
                    status = DeleteStatus.ErrorWorkflow;
                }
            }

            // Once this is false, the scheduled-item search is skipped, so a failure never reaches
            // CheckDeleteTreeItems.
            bool canDeleteContent = status == DeleteStatus.Success;

            // now find Scheduled Items referring to the Content on all the top level objects being removed
            IEnumerable<ScheduledContent> scheduleItems = new List<ScheduledContent>();
            if(canDeleteContent) { 
                scheduleItems = FindScheduledItemsForContent(referringItems, item);
                // Scheduled items go through the same per-item permission and workflow rules as a
                // direct delete.
                status = CheckDeleteTreeItems(scheduleItems, dataHelper);
            }          

            // return result
            if(status != DeleteStatus.Success) {
                // On failure the result carries only the referring items, with no scheduled items
                // or app configurations.
                return new DeleteReferringItemsCheckResult(referringItems, status);
            } else {
                // if we are returning a complete object, we should add any scheduled app configuration as well, as they will be deleted
                return new DeleteReferringItemsCheckResult(referringSchApps, scheduleItems, referringItems, status);
            }
            
        }

        // same as CheckDeleteContentReferringItems, but no permission checks on items
        public static DeleteReferringItemsCheckResult CheckDeleteReferringItems(IEnumerable<ILevel> referringItems, Content item, IDataLookupHelper dataHelper) {
            IEnumerable<ScheduledContent> scheduleItems = new List<ScheduledContent>();
            scheduleItems = FindScheduledItemsForContent(referringItems, item);
            
            DeleteStatus status = CheckDeleteTreeItems(scheduleItems, dataHelper);
            
            if(status != DeleteStatus.Success) {
                return new DeleteReferringItemsCheckResult(referringItems, status);
            } else {
                return new DeleteReferringItemsCheckResult(scheduleItems, referringItems, status);
            }
        }

        /// <summary>
        /// Only locations and channels contribute playlists. Machines and other referring items add
        /// nothing.
        /// </summary>
        private static IEnumerable<ScheduledContent> FindScheduledItemsForContent(IEnumerable<ILevel> referringItems, Content item) {
            var result = new List<ScheduledContent>();
            foreach(ILevel referringItem in referringItems) {
                var playlists = new List<Playlist>();
                if(referringItem is Location loc) {
                    if(loc.Playlists != null)
                        playlists.AddRange(loc.Playlists);
                } else if(referringItem is Channel channel) {
                    // Adds channel.Playlist unchecked; a null playlist would throw in the loop
                    // below.
                    playlists.Add(channel.Playlist);
                }

                foreach(Playlist pl in playlists) {
                    // find all scheduled items for content
                    pl.IterateScheduledContent(delegate (ScheduledContent scheduledContent, out bool keepGoing) {
                        keepGoing = true;
                        // Matches on content id alone. ScheduledSignApps also come through this
                        // iterator and are matched the same way.
                        if(item.UniqueId == scheduledContent.ContentUniqueId) {
                            result.Add(scheduledContent);
                        }
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Returns Success or ErrorWorkflowApprovedSchedApps. referringSchApps is always assigned,
        /// even when the scan stops early.
        /// </summary>
        private static DeleteStatus FindReferringScheduledApps(IEnumerable<ILevel> referringItems, Content item, IDataLookupHelper dataHelper, out IEnumerable<(ScheduledSignApp sch, SignAppConfiguration conf)> referringSchApps) {

            DeleteStatus result = DeleteStatus.Success;
            var foundSchApps = new List<(ScheduledSignApp sch, SignAppConfiguration conf)>();

            // we do not need to check scheduled apps if no apps are available. if no apps are available then there will be no configs to check
            bool workflowEnabled = dataHelper.Settings?.WorkflowEnabled ?? false;

            // With no apps defined, the scan is skipped and referringSchApps is empty.
            bool appsAvailable = dataHelper.FindApps().Any();

            if(appsAvailable) {
                foreach(ILevel referringItem in referringItems) {
                    var playlists = new List<Playlist>();
                    if(referringItem is Location loc) {
                        if(loc.Playlists != null)
                            playlists.AddRange(loc.Playlists);
                    } else if(referringItem is Channel channel) {
                        playlists.Add(channel.Playlist);

                        // Channel-level app configurations are keyed by scheduled-item id. Keys
                        // that don't resolve to a ScheduledSignApp are ignored.
                        foreach(var kv in channel.ScheduledAppConfigurations) {
                            if(dataHelper.FindScheduledItem(kv.Key) is ScheduledSignApp scapp) {
                                // With workflow enabled, an approved reference takes precedence
                                // over a plain reference (see CheckConfiguration).
                                var configStatus = CheckConfiguration(kv.Value, item.UniqueId, workflowEnabled, scapp.App.Manifest.MetaParameters);

                                // exit out immediately if the config is approved... not going to find any other configs
                                if(configStatus == DeleteStatus.ErrorWorkflowApprovedSchedApps) {
                                    result = configStatus;
                                    // This break leaves only the configuration loop. The outer
                                    // loop stops at the status check that follows.
                                    break;
                                }

                                // Collect scheduled apps that refer to this content. We must prompt the user if the scheduled app's owner is diffrent from the location the content is scheduled on
                                if(configStatus == DeleteStatus.Success) {
                                    // The value is cast to SignAppConfiguration; any other value
                                    // type throws InvalidCastException here.
                                    foundSchApps.Add((scapp, kv.Value));
                                }
                            }
                        }
                    }

                    // Leaves before this item's playlists are scanned, so apps collected so far
                    // remain in referringSchApps.
                    if(result != DeleteStatus.Success)
                        break;

                    // Only the playlists of the current referring item are scanned here.
                    foreach(Playlist pl in playlists) {
                        pl.IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) => {
                            keepGoing = true;
                            // if this is a scheduled app, check it to see if we should restrict the user. If workflow is enabled and the app is approved, stop iterating
                            if(scheduledContent is ScheduledSignApp scapp) {
                                var configStatus = CheckConfiguration(scapp.Configuration, item.UniqueId, workflowEnabled, scapp.App.Manifest.MetaParameters);

                                // exit out immediately if the config is approved... not going to find any other configs
                                if(configStatus == DeleteStatus.ErrorWorkflowApprovedSchedApps) {
                                    result = configStatus;
                                    // Stops only the current playlist's iteration. The remaining
                                    // playlists are still iterated, and the loop only breaks after
                                    // the current referring item's playlists are done.
                                    keepGoing = false;
                                    return;
                                }

                                // Collect scheduled apps that refer to this content. We must prompt the user if the scheduled app's owner is diffrent from the location the content is scheduled on
                                if(configStatus == DeleteStatus.Success) {
                                    foundSchApps.Add((scapp, scapp.Configuration));
                                }
                            }
                        });
                    }
                }
            }

            referringSchApps = foundSchApps;
            return result;
        }

		private static bool WorkflowItemIsEditable(IWorkflowItem wfItem, IDataLookupHelper dataHelper) {
			bool wfEditable = true;
			// With workflow disabled, every item counts as editable.
			if(dataHelper.Settings.WorkflowEnabled) {
				wfEditable = WorkflowUtils.WorkflowItemIsEditable(wfItem, dataHelper);
			}
			return wfEditable;
		}

		/// <summary>
		/// Returns None when there is no reference, Success for a plain reference, and
		/// ErrorWorkflowApprovedSchedApps for an approved reference while workflow is enabled.
		/// </summary>
		private static DeleteStatus CheckConfiguration(SignAppConfiguration config, Guid contentId, bool workflowEnabled, SignAppMetaParameter[]? metaParameters) {
			DeleteStatus result = DeleteStatus.None;
			if(workflowEnabled && config.HasApprovedContentReference(contentId, metaParameters)) {
				result = DeleteStatus.ErrorWorkflowApprovedSchedApps;
			} else if(config.HasContentReference(contentId, metaParameters)) {
				result = DeleteStatus.Success;
			}
			return result;
		}
    }
}
