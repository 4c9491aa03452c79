using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Deploy.Apps;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Deploy.Exceptions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Download.Markup;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using static Logging;
using ZalvaTro.Download;
using ZalvaTro.Download.LiveData;
using ZALVATRO.Import.Apps;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Responsible for packaging all the parts of a <see cref="Machine"/> that are
    /// needed to carry out a deployment.
    /// </summary>
    public class DeploymentDataBuilder
    {
        #region Construction

        public DeploymentDataBuilder(IDataLookupHelper dataHelper)
        {
            _dataHelper = dataHelper;
            IncludePlaylists = true;
        }

        private readonly IDataLookupHelper _dataHelper;

        #endregion

        #region Public members

        public bool IncludePlaylists { get; set; }
        public IAppExpander AppExpander { get; set; }

        public DeploymentData Create(Machine machineToDeploy)
        {
            IEnumerable<DeploymentProblem> problems;
            return CreateCore(machineToDeploy, false, out problems);
        }

        public DeploymentData Create(Machine machineToDeploy, bool isPreviewing)
        {
            IEnumerable<DeploymentProblems.DeploymentProblem> problems;
            return CreateCore(machineToDeploy, isPreviewing, out problems);
        }

        public DeploymentData Create(Machine machineToDeploy, out IEnumerable<DeploymentProblem> problems)
        {
            return CreateCore(machineToDeploy, false, out problems);
        }

        private DeploymentData CreateCore(Machine machineToDeploy, bool isPreviewing, out IEnumerable<DeploymentProblem> problems)
        {
            var problemsList = new List<DeploymentProblem>();

            var company = _dataHelper.Company;
            var companyClone = new Company
            {
                City = company.City,
                FAX = company.FAX,
                LocalStagingPath = company.LocalStagingPath,
                Phone = company.Phone,
                State = company.State,
                Street1 = company.Street1,
                Street2 = company.Street2,
                Street3 = company.Street3,
                ZIP = company.ZIP
            };

            // Create a clone of the machine.
            var machine = (Machine) machineToDeploy.Clone();

            // Clone its RemoteConnectionProperties...(if they exist)
            var remote = SftpConnectionProperties.FindRemoteConnectionProperties(machineToDeploy);
            // Machines without remote properties still get an empty SftpConnectionProperties, so
            // the deployed machine never has it null.
            machine.SftpConnectionProperties = remote == null ? new SftpConnectionProperties() : (SftpConnectionProperties) remote.Clone();

            var vars = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);
            // Variables are collected with inheritance through the levels; only the resolved value
            // is kept, flattened onto the clone.
            machineToDeploy.CollectAllVariables(vars, _dataHelper.Settings);
            foreach (var var in vars)
                machine.Variables[var.Key] = var.Value.Item2;

            // Clone its Resources.. (if they exist)
            var resourceDataSources = new List<ResourceDataSource>();
            machineToDeploy.CollectAllResourceDataSources(resourceDataSources, _dataHelper.Settings);
            machine.Resources = resourceDataSources.Select(r => (ResourceDataSource) r.Clone());

            var fonts = new List<CustomFont>();
            machineToDeploy.CollectAllFonts(fonts);
            machine.Fonts = fonts.Select(f => (CustomFont) f.Clone());

            var screenFlushProps = ScreenFlushProperties.EffectiveScreenFlush(machineToDeploy);
            machine.ScreenFlushDuration = screenFlushProps.ScreenFlushDuration;
            machine.ScreenFlushInterval = screenFlushProps.ScreenFlushInterval;
            machine.ScreenFlushRecurrence = (Recurrence) screenFlushProps.ScreenFlushRecurrence?.Clone();
            machine.ScreenFlushImageUrl = (DynamicUrl) screenFlushProps.ScreenFlushImageUrl?.Clone();

            // See if the sign is using a different connection for its updates...
            var zalvatroServices = machineToDeploy.EffectiveZalvatroServicesConnectionProperties();
            // The services connection is copied only when it is inherited from another level; a
            // machine's own connection is already on the clone.
            if (!zalvatroServices.Item1.Equals(machineToDeploy))
                machine.ZalvatroServicesConnectionProperties = (SftpConnectionProperties) zalvatroServices.Item2.Clone();

            if (IncludePlaylists)
            {
                // When IncludePlaylists is false the clone keeps its own playlist, unassembled.
                machine.Playlist = Playlist.Assemble(machineToDeploy);
            }

            var result = new DeploymentData
            {
                StorageVersion = _dataHelper.StorageVersion // before Company.AddPlayer because it recreates the Company
            };

            var context = new PlayerContext(machine, _dataHelper);
            result.ReportingInfo = DeploymentReportingInfo.CreateFromChannel(machine, _dataHelper.Settings);
            var templatesAddedByAppExpanion = new HashSet<ScheduledContent>();

            bool isAppAware = machine.IsAppAware(_dataHelper);

            // Expansion happens only for players that are not app-aware; app-aware players receive
            // ScheduledSignApp items unchanged.
            if (AppExpander != null && !isAppAware)
            {
                var nonAppsItems = new List<ScheduledContent>();
                foreach (var s in machine.Playlist.ScheduledItems)
                {
                    var schApp = s as ScheduledSignApp;

                    if(schApp != null)
                    {
                        // This call may result in the modification of the schApp.
                        CheckForMissingRequiredParameters(schApp, machine, result, problemsList);

                        IEnumerable<FormatTemplate> uniqueTemplates = null;
                        IEnumerable<Content> uniqueContent = null;

                        System.Collections.Generic.IEnumerable<ScheduledFormatTemplate> expandedSchedule = null;

                        try
                        {
                            // A failing app is logged and reported, and then left out of the
                            // playlist since nothing is added for it.
                            expandedSchedule = AppExpander.Expand(schApp, machine, _dataHelper, out uniqueTemplates, out uniqueContent);
                        }
                        catch(Exception ex)
                        {
                            Logger.Error($"Error expanding app \"{schApp.Name}\".", ex);
                            var problem = new DeploymentProblemAppExpansion(schApp, machineToDeploy);
                            problemsList.Add(problem);
                        }

                        if (expandedSchedule != null)
                        {
                            nonAppsItems.AddRange(expandedSchedule);
                            foreach (var schItem in expandedSchedule)
                            {
                                templatesAddedByAppExpanion.Add(schItem);
                            }

                            var firstItem = expandedSchedule.FirstOrDefault();

                            if (firstItem != null)
                            {
                                // Scheduled app info is filled only when expansion yielded at
                                // least one item; its first template is the entry point.
                                var appInfo = result.GetOrCreateScheduledAppInfo(schApp.UniqueId);
                                appInfo.Name = schApp.App.Name;
                                appInfo.DisplayName = schApp.Name;
                                appInfo.FirstTemplateId = firstItem.UniqueId.ToString();
                            }
                        }

                        if (uniqueTemplates != null)
                        {
                            foreach (var template in uniqueTemplates)
                            {
                                result.AddItemToRepository(template);
                            }

                            var firstItem = uniqueTemplates.FirstOrDefault();

                            if (firstItem != null)
                            {
                                var sa = schApp.App;
                                var appInfo = result.GetOrCreateAppInfo(sa.UniqueId);
                                appInfo.Name = sa.Name;
                                appInfo.DisplayName = schApp.Name;
                                appInfo.FirstTemplateId = firstItem.UniqueId.ToString();
                                appInfo.BarCodes = sa.BarCodes?.ToArray();
                            }
                        }

                        if (uniqueContent != null)
                        {
                            foreach (var c in uniqueContent)
                                result.AddItemToRepository(c);
                        }

                        var container = new LiveDataContainer(new ScheduledContentContext(context, schApp));
                        EnsureAppContentFeedItemsAdded(machine, schApp, result, _dataHelper, container);
                    }
                    else
                    {
                        nonAppsItems.Add(s);
                    }
                }

                // The playlist is replaced only here, after every item is visited, because it is
                // being enumerated above; apps that failed to expand are dropped from it, while
                // their missing-parameter and content-feed work above has already run.
                machine.Playlist.SetScheduledItems(nonAppsItems);
            }

            // Add the machine to the company (MUST BE DONE BEFORE UPDATING THE DEPLOYMENT DATA'S COMPANY PROPERTY)
            // so that if we are dealing with the ClicpaxServer.DataController as the source of the DeploymentData,
            // AddPlayer will REALLY add the player to the company (which would cause it to be duplicated).

            companyClone.AddPlayer(machine);

            result.Company = companyClone;

            // Templates are serialized only when apps were expanded here; app-aware players, or
            // builds with no expander, receive the app itself and skip templates.
            result.Company.SerializationFlags = (isAppAware || AppExpander == null) ? SerializationFlags.SkipTemplates : SerializationFlags.None;

            // Moved the processing of @scheduled apps until after the contentcontexts and templates are added to the DeploymentData instance.
            // This allows us to resolve content feed urls in the context of an app.
            var scheduledApps = new List<ScheduledSignApp>();

            // to populate the company lookup, pass result
            Playlist allItems = result.FindMachine().Playlist;

            var corruptScheduledItems = new List<ScheduledContent>();
            bool hasFlash = false;

            // This delegate function is where we exclude scheduled content items that are not
            //  needed from the final ScheduledContent list.
            allItems.IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) =>
            {
                keepGoing = true;
                if (scheduledContent is ScheduledSignApp scheduledSignApp)
                {
                    scheduledApps.Add(scheduledSignApp);
                    return;
                }

                var contentId = scheduledContent.ContentUniqueId;

                #region EVENTS

                if (scheduledContent is ScheduledEvent scheduledEvent)
                {
                    RecurrenceRelease recurrenceRelease;

                    switch (scheduledEvent.EventDurationRule)
                    {
                        case ScheduledEvent.EventRuleType.HasDuration:
                            scheduledEvent.SetEventDuration(scheduledEvent.EventDuration);
                            break;

                        case ScheduledEvent.EventRuleType.AnotherEvent:

                            // NOTE: For older firmware: I can assume that if Event End is set to be Another Event, it is to release on itself.

                            if (scheduledEvent.ReleaseEvent != null)
                            {
                                if (scheduledEvent.ReleaseEvent is ScheduledEvent && ContentManagerSerializer.SerializationVersion
                                                                                  >= ContentManagerSerializer.SerializationVersion2022Jan28)
                                {
                                    scheduledEvent.SetEventEndsWhen((ScheduledEvent) scheduledEvent.ReleaseEvent);
                                }
                                else if (Logger.IsInfoEnabled)
                                {
                                    Logger.InfoFormat("Event released by app {0} we cannot assume duration and are skipping this " +
                                                      "event.  Firmware version 4.2.4.2 or better will be needed for deployment with this item.",
                                        scheduledEvent.UniqueId);
                                }
                            }
                            else
                                scheduledEvent.SetEventDuration(ScheduledEvent.NoEndSpecified);
                            break;
                    }

                    switch (scheduledEvent.EventRecurrence)
                    {
                        case ScheduledEvent.EventRecurrenceOptions.Once:
                            scheduledEvent.Recurrence = null;
                            break;

                        case ScheduledEvent.EventRecurrenceOptions.Period:
                            // A missing begin or end date falls back to the default
                            // DateTimeOffset; the end is stretched to the end of that day.
                            scheduledEvent.Recurrence = Recurrence.ForPeriod(scheduledEvent.RecurrenceBeginDate.GetValueOrDefault().DateTime, scheduledEvent.RecurrenceEndDate.GetValueOrDefault().EndOfDay());
                            break;

                        case ScheduledEvent.EventRecurrenceOptions.Forever:
                            scheduledEvent.Recurrence = Recurrence.ForPeriod(scheduledEvent.RecurrenceBeginDate.GetValueOrDefault().DateTime);
                            break;
                    }

                    // If this recurrence has an ending date but doesn't specify a release, then set the date range of the recurrence on itself.
                    // This means that all flight recipients will have their date range set to that of the recurrence, with a +/- offset
                    // from the settings of the scheduled event.

                    if (MetaEvents.IsEventEligible(scheduledEvent))
                    {
                        foreach (var release in scheduledEvent.ReleaseRecurrence.Releases)
                        {
                            recurrenceRelease = release;
                            Recurrence recurrence = recurrenceRelease.Recurrence;

                            if (recurrence != null && recurrence.EndDate != null)
                            {
                                // If a start date isn't specified, assume the first MetaEvent date is the first publish date.
                                if (recurrence.StartDate == null)
                                    recurrence.StartDate = MetaEvents.GetMetaEvents(scheduledEvent).First().BeginDate;
                            }
                        }
                    }
                }
                #endregion EVENTS

                #region VIDEO AND PRESENTATION
                if (scheduledContent is IVideo video)
                {
                    // NOTE: Existing presentation formats/deployment should work if MediaOptions.ScaleImagePreserveAspect is explicitly selected.
                    if (video.MediaOptions.ScaleImagePreserveAspect.GetValueOrDefault()
                        && ContentManagerSerializer.SerializationVersion >= ContentManagerSerializer.SerializationVersion2015Feb15)
                    {
                        scheduledContent.Transformation = new TransformationSettings.Builder
                        {
                            Scaling = TransformationScalingState.PreserveAspect,
                            HorizontalAlignment = HorizontalAlignmentState.Center,
                            VerticalAlignment = VerticalAlignmentState.Center
                        }.ToSettings();
                    }
                }

                if (scheduledContent is IPresentation pres)
                {
                    // NOTE: Existing presentation formats/deployment should work if PresentationOptions.ScaleImagePreserveAspect is explicitly selected.
                    if (pres.PresentationOptions.ScaleImagePreserveAspect.GetValueOrDefault()
                        && ContentManagerSerializer.SerializationVersion >= ContentManagerSerializer.SerializationVersion2015Feb15)
                    {
                        scheduledContent.Transformation = new TransformationSettings.Builder
                        {
                            Scaling = TransformationScalingState.PreserveAspect,
                            HorizontalAlignment = HorizontalAlignmentState.Center,
                            VerticalAlignment = VerticalAlignmentState.Center
                        }.ToSettings();
                    }
                }

                #endregion VIDEO AND PRESENTATION

                // Skip the scheduled contentId if it is empty
                if (contentId == Guid.Empty)
                    return;

                bool isCorrupt = false;

                switch (scheduledContent.ContentKind)
                {
                    case ContentKind.Widget:

                        // For some reason, the flash item is not a library item.
                        hasFlash = true;
                        break;

                    case ContentKind.Image:
                    case ContentKind.Video:
                    case ContentKind.Audio:
                    case ContentKind.File:
                    case ContentKind.RSSFeed:
                    case ContentKind.LiveVideo:
                    case ContentKind.Stocks:

                        // Add the referenced item to the Deployment Data
                        isCorrupt = !EnsureReferencedItemIncluded(result, scheduledContent, _dataHelper, guid => _dataHelper.FindContent(guid));
                        break;

                    case ContentKind.Presentation:

                        // Add the referenced item to the Deployment Data
                        isCorrupt = !EnsureReferencedItemIncluded(result, scheduledContent, _dataHelper, guid => _dataHelper.FindContent(guid));
                        break;

                    case ContentKind.MetaEvent:
                    case ContentKind.TemplateRegion:
                        break;

                    default:
                        // A scheduled template is looked up in the library only when it is not
                        // inside a template produced by app expansion; expanded templates were
                        // already added to the repository above, so a template nested in an
                        // expanded app is skipped, and any other unknown kind reaches the throw
                        // and aborts the whole build.
                        if (scheduledContent is ScheduledFormatTemplate && ScheduledContentPartofExpandedApp(scheduledContent, templatesAddedByAppExpanion) == false)
                        {
                            isCorrupt = !EnsureReferencedItemIncluded(result, scheduledContent, _dataHelper, guid => _dataHelper.FindTemplate(guid));
                        }
                        else if (!(scheduledContent is ScheduledFormatTemplate))
                        {
                            // This exception escapes IterateScheduledContent and CreateCore, so
                            // one unrecognised kind fails the deployment instead of being reported
                            // as a problem.
                            throw new DeploymentContentException(string.Format("Unknown ContentKind for scheduled item, UniqueId = {0}", scheduledContent.UniqueId));
                        }

                        break;
                }

                // Corrupt items are only collected here; removing them from the playlist inside
                // the iteration would change the tree being walked.
                if(isCorrupt)
                {
                    corruptScheduledItems.Add(scheduledContent);
                }
            });

            // work around
            foreach (var sub in allItems.Subscriptions)
            {
                if (sub.ChannelUniqueId != Guid.Empty)
                {
                    var reference = _dataHelper.FindChannel(sub.ChannelUniqueId);

                    if (reference != null)
                        sub.AssignChannelProperties(reference);
                }
            }

            // Run after every library item is added, so references can point at entries now in the
            // repository.
            result.UpdateReferences();

            // Now that we have the 'final' ScheduledContent list,
            //  we want to tell the Sign if it is ok to delete content
            //  that is not in this latest deployment.
            result.WantUnusedContentDeleted = machineToDeploy.DeleteUnusedContent;
            result.WakeUpPlayer = machineToDeploy.WakeUpPlayer;

            // Runs after UpdateReferences, so removed items still had their references updated; a
            // single problem entry covers all of them.
            HandleCorruptScheduledItems(result, new BasicContext(machine, _dataHelper), corruptScheduledItems, problemsList);

            // Calculate the correct content and template paths for all library items included in the deployment.
            new PathIteratorNoCache().IteratePathsDeploymentData(result, (DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel level, bool processDirectories) => ReplaceContentUrlWithResolvedUrl(location, context, result, _dataHelper));

            // Calculate the correct content and template paths for all library items included in the deployment's apps.
            var urlDialogParams = AppDeploymentUtils.CollectUrlDialogParameters(scheduledApps);
            // Per-machine configurations are keyed by scheduled app id and resolved separately
            // from the app's own parameters.
            foreach (var acc in machine.ScheduledAppConfigurations)
            {
                UrlDialogParameterInfo dialogParamInfo;
                if (urlDialogParams.TryGetValue(acc.Key, out dialogParamInfo))
                {
                    AppDeploymentUtils.ResolveContentUrlParameters(context, dialogParamInfo, acc.Value.Parameters);
                }
            }

            // Content feed items for apps are gathered again here because URL parameters are now
            // resolved; on the expansion path this repeats the earlier call, and duplicate
            // additions are ignored by the repository check.
            foreach (var schApp in scheduledApps)
            {
                UrlDialogParameterInfo dialogParamInfo;
                if (urlDialogParams.TryGetValue(schApp.UniqueId, out dialogParamInfo))
                {
                    AppDeploymentUtils.ResolveContentUrlParameters(context, dialogParamInfo, schApp.Configuration.Parameters);
                    AppDeploymentUtils.ResolveContentUrlParameters(context, dialogParamInfo, schApp.App.Configuration.Parameters);
                }

                var container = new LiveDataContainer(new ScheduledContentContext(context, schApp));
                EnsureAppContentFeedItemsAdded(machine, schApp, result, _dataHelper, container);
            }

            // Add Access permissions for the current machine, if applicable
            if (isPreviewing == false && machineToDeploy.DeploymentType.ToString() != "BroadSign" /*BroadSign Uses the same permissions from the database */ )
            {
                HandleSignAccessPermissions(machineToDeploy, machine, result);
            }

            problems = problemsList;
            return result;
        }

        private void HandleSignAccessPermissions(Machine machineToDeploy, Machine machine, DeploymentData result)
        {
            // A missing Settings counts as not a cloud database, with Guid.Empty as the company
            // id.
            var isCloudDb = _dataHelper.Settings?.IsZalvatroCloudDatabase ?? false;
            var cloudCompanyId = _dataHelper.Settings?.ZalvatroCloudCompanyId ?? Guid.Empty;

            if (PermissionsManager.HasSignAccessPermission(machineToDeploy, _dataHelper))
            {
                result.ZalvatroCloudCompanyId = cloudCompanyId;
                var acl = new AccessControlList(machine);
                var entries = new List<AccessControlEntry>();
                var hasExplicitPermissions = new List<Group>();
                foreach (var grp in _dataHelper.Groups)
                {
                    if (PermissionsManager.CanAccessSign(grp, machineToDeploy, _dataHelper))
                    {
                        // With a cloud database, groups and users are not shipped; only the ACL
                        // entries and the company id are, so permissions come from the cloud.
                        if (!isCloudDb)
                        {
                            hasExplicitPermissions.Add(grp);
                        }

                        entries.Add(new AccessControlEntry(grp, Operation.SignAccess, OperationAccess.Allow));
                    }
                }

                var cloudUsersToShip = new HashSet<User>();
                foreach (var grp in hasExplicitPermissions)
                {
                    var newGrp = (Group)grp.Clone();
                    result.AddGroup(newGrp);
                    foreach (var usr in grp.GetUsers(_dataHelper))
                    {
                        cloudUsersToShip.Add((User)usr.Clone());
                    }
                }

                foreach (var usr in _dataHelper.Users)
                {
                    var newUsr = (User)usr.Clone();
                    // Administrators are always allowed; a user neither allowed nor explicitly
                    // denied gets no entry.
                    if (usr.IsAdministrator || PermissionsManager.CanAccessSign(usr, machineToDeploy, _dataHelper))
                    {
                        entries.Add(new AccessControlEntry(newUsr, Operation.SignAccess, OperationAccess.Allow));
                    }
                    else if (PermissionsManager.SignAccessExplicitlyDenied(usr, machineToDeploy, _dataHelper))
                    {
                        entries.Add(new AccessControlEntry(newUsr, Operation.SignAccess, OperationAccess.Deny));
                    }

                    // Every user is shipped for a non-cloud database, even those with no ACL
                    // entry; the set may also hold a second clone of a group member, since clones
                    // are not deduplicated by identity here.
                    if (!isCloudDb)
                    {
                        cloudUsersToShip.Add(newUsr);
                    }
                }

                foreach (var cloudUser in cloudUsersToShip)
                {
                    result.AddUser(cloudUser);
                }

                acl.Entries = entries;
                result.SetAccessControlList(machine, acl);
            }

            // Even without sign access permission, a cloud database player with PlayerAccess is
            // told which company to read permissions from.
            if (isCloudDb)
            {
                // Let the sign know which company id it should read permissions from
                if (machineToDeploy.PlayerAccess)
                {
                    result.ZalvatroCloudCompanyId = cloudCompanyId;
                }
            }
        }

        private static void ReplaceContentUrlWithResolvedUrl(DynamicUrl location, IPlayerContext context, DeploymentData result, IDataLookupHelper dataHelper)
        {
            if (DynamicUrl.IsNullOrEmpty(location))
                return;

            var items = DynamicUrlUtil.ReplaceContentUrlWithResolvedUrl(location, context);

            foreach (var item in items)
            {
                // Resolved items are cloned so the library originals are not altered by variable
                // trimming.
                EnsureReferencedItemIncluded(result, (Content)item.Clone(), dataHelper);
            }
        }

        /// <summary>
        /// Returns false only when the library has no item for the id; that is the sole meaning of
        /// corrupt here.
        /// </summary>
        private static bool EnsureReferencedItemIncluded<T>(DeploymentData dd, ScheduledContent schedContent, IDataLookupHelper helper, Func<Guid, T> findFunction) where T : Content
        {
            var isNotCorrupt = true;

            var contentId = schedContent.ContentUniqueId;

            var item = findFunction(contentId);

            if (item != null)
            {
                EnsureReferencedItemIncluded(dd, (T)item.Clone(), helper);
            }
            else
            {
                isNotCorrupt = false;
            }

            return isNotCorrupt;
        }

        /// <summary>
        /// Only the direct parent template is checked against the expanded set.
        /// </summary>
        private static bool ScheduledContentPartofExpandedApp(ScheduledContent sc, ISet<ScheduledContent> templatesAddedByAppExpansion)
        {
            var parentTemplate = sc.FindParentTemplate();
            return parentTemplate != null && templatesAddedByAppExpansion.Contains(parentTemplate);
        }

        /// <summary>
        /// For scheduled items in the final playlist that were corrupt (i.e. referencing content not in the database),
        /// post a problem message for the deploy view and remove the item from the playlist.
        /// </summary>
        private static void HandleCorruptScheduledItems(DeploymentData dd, IPlayerContext context, IEnumerable<ScheduledContent> corruptItems, ICollection<DeploymentProblem> problemsList)
        {
            foreach (var unresolvedItem in corruptItems)
            {
                var itemId = unresolvedItem.ContentUniqueId;

                Logger.WarnFormat(
                    "ScheduledContent {0} references a non-existing library item {1}. This item will not be included in the deployment. Consider repairing the database.",
                    unresolvedItem, itemId);

                // remove it from the playlist, too
                unresolvedItem.Parent?.DeleteChildLevel(unresolvedItem);
            }

            // post a validation warning if any items were removed
            if (corruptItems.Any())
            {
                // One problem is added no matter how many items were removed, and only if at least
                // one was.
                var problem = new DeploymentProblemCorruptScheduledItems(dd, context.Channel, context);
                problemsList.Add(problem);
            }
        }

        private static void EnsureReferencedItemIncluded(DeploymentData dd, Content item, IDataLookupHelper helper)
        {
            switch (item)
            {
                case FormatTemplate template:
                    EnsureReferencedItemIncluded(dd, template, dd.AvailableTemplates, helper);
                    break;

                case SignApp signApp:
                    EnsureReferencedItemIncluded(dd, signApp, dd.AvailableApps, helper);
                    break;

                default:
                    EnsureReferencedItemIncluded(dd, item, dd.AvailableContent, helper);
                    break;
            }
        }

        /// <summary>
        /// Method to check if the item that is being added to DeploymentData is in there or not.
        /// if it already exists then don't add; otherwise add it and its kids, if any.
        /// </summary>
        private static void EnsureReferencedItemIncluded<T>(DeploymentData dd, T item, IEnumerable<T> items, IDataLookupHelper helper) where T : Content
        {
            // Pre: Something is terribly wrong if we don't get a good id.
            if (item == null) { throw new ArgumentNullException(nameof(item)); }

            // Already present items stop here, which also ends recursion through keyed contents
            // that refer back to each other.
            if (items.Contains(item) == false)
            {
                // Variables are trimmed only when the repository accepts the item, so an item
                // already held is left unchanged.
                if (dd.AddItemToRepository(item))
                {
                    // Needs to be collected after the text objects are assigned their unique GUIDs.
                    var vars = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);

                    item.CollectAllVariables(vars, helper.Settings);

                    // Though the templates are eventually cloned as part of the DeploymentData processing
                    //  calling this is necessary to remove the variables not required.
                    item.Variables.Clear();

                    foreach (var var in vars)
                        item.Variables[var.Key] = var.Value.Item2;
                }

                // If the content has any keyed contents, make sure those are included, too
                var keyedContents = item.Contents;
                // Keyed content ids missing from the library are skipped without a problem report.
                if (keyedContents != null)
                {
                    // NOTE: This loop will run at least once to add the Image or Overlay that is associated with the text object.

                    // Pre: "items" contains the templates that need to be deployed to the sign.
                    foreach (var uniqueId in keyedContents.Values)
                    {
                        var keyedItem = helper.FindContent(uniqueId);

                        if (keyedItem != null)
                        {
                            var clonedKeyedItem = (Content) keyedItem.Clone();
                            // Note: This call is recursive for TextObject with Image.
                            EnsureReferencedItemIncluded(dd, clonedKeyedItem, dd.AvailableContent, helper);
                        }
                    }
                }
            }
        }

        public static bool CanDeploy(Channel channel, bool includePlaylists)
        {
            return DeploymentData.CanDeploy(includePlaylists
                ? Playlist.Assemble(channel)
                : channel.Playlist);
        }

        private void CheckForMissingRequiredParameters(ScheduledSignApp schApp, Channel machine, DeploymentData deploymentData, ICollection<DeploymentProblem> problemsList)
        {
            // Methods below (UnconfiguredRequiredParams) expects a DeliverContext when given PlayerContext or a ScheduledContentContext.
            // Since this code is used in both scenarios (Deployment tool & Clicpax Server), then I had to change to ScheduledContentContext.
            var context = new ScheduledContentContext(new PlayerContext(machine, deploymentData), schApp);

            var missingParams = AppDeploymentUtils.UnconfiguredRequiredParams(schApp, machine, context);

            if (missingParams.Any())
            {
                problemsList.Add(new DeploymentProblemMissingRequiredParameters(deploymentData, machine, context));
            }
        }

        private void EnsureAppContentFeedItemsAdded(Channel channel, ScheduledSignApp scheduledApp, DeploymentData deploymentData, IDataLookupHelper dataHelper, LiveDataContainer container)
        {
            channel.ScheduledAppConfigurations.TryGetValue(scheduledApp.UniqueId, out var scheduledAppConfiguration);

            // Lookup order is machine configuration, then scheduled app configuration, then app
            // configuration; the value found is written into the app's own parameters, so the app
            // call below sees it.
            var params1 = scheduledAppConfiguration?.Parameters ?? new Dictionary<string, string>();
            var params2 = scheduledApp.Configuration.Parameters;
            var params3 = scheduledApp.App.Configuration.Parameters;

            if (scheduledApp.App.Manifest.MetaParameters != null)
            {
                var evaluator = new Evaluator();

                foreach (var metaParam in scheduledApp.App.Manifest.MetaParameters.Where(x => x.Control == SignAppMetaParameter.ControlType.ContentFeed))
                {
                    string value;

                    if (!params1.TryGetValue(metaParam.Name, out value) && !params2.TryGetValue(metaParam.Name, out value) && !params3.TryGetValue(metaParam.Name, out value))
                    {
                        // A null or empty default is kept as is; only non-empty defaults are
                        // evaluated against the live data container.
                        value = string.IsNullOrEmpty(metaParam.DefaultValue) ? metaParam.DefaultValue : evaluator.Value(metaParam.DefaultValue, container);
                    }

                    params3[metaParam.Name] = value;
                }

                EnsureAppContentFeedItemsAdded(channel, scheduledApp.App, deploymentData, dataHelper, container);
            }
        }

        public static void EnsureAppContentFeedItemsAdded(Channel channel, SignApp app, DeploymentData deploymentData, IDataLookupHelper dataHelper, LiveDataContainer container)
        {
            var params3 = app.Configuration.Parameters;

            if (app.Manifest.MetaParameters != null)
            {
                var evaluator = new Evaluator();

                foreach (var metaParam in app.Manifest.MetaParameters.Where(x => x.Control == SignAppMetaParameter.ControlType.ContentFeed))
                {
                    string value;

                    if (!params3.TryGetValue(metaParam.Name, out value))
                    {
                        value = string.IsNullOrEmpty(metaParam.DefaultValue) ? metaParam.DefaultValue : evaluator.Value(metaParam.DefaultValue, container);
                    }

                    var table = new List<IDictionary<string, string>>();

                    // A parameter that is not valid JSON only logs a warning and adds no items.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        try
                        {
                            table.AddRange(ParameterControlInfo.JsonAssociativeArraysToTable(value));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Error converting content feed string parameter to table.", ex);
                        }
                    }

                    var context = new PlayerContext(channel, dataHelper);

                    foreach (var dict in table)
                    {
                        // Rows without a parseable ContentId are ignored.
                        if (dict.TryGetValue("ContentId", out var stringContentId) && Guid.TryParse(stringContentId, out var contentId))
                        {
                            var content = dataHelper.FindContent(contentId);
                            if (content != null)
                            {
                                var clonedItem = (Content) content.Clone();
                                EnsureReferencedItemIncluded(deploymentData, clonedItem, dataHelper);
                                deploymentData.AddAppContentFeedId(content.UniqueId);
                                new PathIteratorNoCache().IteratePathsContent(context, clonedItem, (DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container1, ILevel level, bool processDirectories) => ReplaceContentUrlWithResolvedUrl(location, context, deploymentData, dataHelper));
                            }
                            else
                            {
                                Logger.InfoFormat("Content feed references content id '{0}' that is not in the database.", contentId);
                            }
                        }
                    }
                }
            }
        }

        #endregion Public members
    }
}
