using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Signage;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ZalvaTro.Deploy;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Deploy.Apps;
using ZALVATRO.Import.Apps;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Preview
{
    /// <summary>
    /// Utility methods used when constructing the necessary data to display a preview.
    /// </summary>
    /// <remarks>
    /// Perform preview data preparation in a separate thread. In some cases it can be somewhat time-consuming.
    /// The methods in this class should not interact with the UI thread.
    /// </remarks>
    public static class PreviewUtil
    {

        /// <summary>
        /// Prepares the Playlist and Context required to preview the specified Level.
        /// </summary>
        /// <param name="level">The level to preview.</param>
        /// <param name="dataHelper">Data helper containing the referenced level. Not to be confused with dataHelper.Settings.</param>
        /// <param name="idForPersistentVariables">Variables will be persisted for this ID.</param>
        /// <returns>The playlist and context necessary to preview the given item.</returns>
        public static PreviewData PlaylistAndContextForPreview(ILevel level, IDataProviderHelper dataHelper, out Guid idForPersistentVariables)
        {
            // Only a channel preview is live, and only then does the builder include the deployed
            // playlists; playlists and single items are previewed through a mock playlist.
            var isLivePreview = true;

            Machine expectedMachine;
            var channel = level as Channel;
            if (channel != null)
            {
                // A Channel that is itself a Machine is previewed as is; any other Channel is
                // wrapped in a new Machine built from it.
                expectedMachine = level as Machine ?? new Machine(channel);
                idForPersistentVariables = level.UniqueId;
            }
            else if (level is Playlist)
            {
                isLivePreview = false;
                // The playlist is cloned so the preview can change it without touching the edited
                // data.
                expectedMachine = new Machine()
                {
                    Parent = level.Parent,
                    Playlist = (Playlist)level.Clone()
                };
                idForPersistentVariables = level.UniqueId;
            }
            else
            {
                isLivePreview = false;

                // Below must be the Channel. If not, the preview system will barf.
                var expectedChannel = level.FindFirstAncestor<Channel>();
                expectedMachine = expectedChannel == null ? new Machine() : new Machine(expectedChannel);

                var playlist = new Playlist();
                if (level is ScheduledSignApp)
                {
                    playlist.AddScheduledApp((ScheduledSignApp)level.Clone());
                }
                else
                {
                    // Any level that is neither a Channel, Playlist nor ScheduledSignApp is cast
                    // to ScheduledContent, and its whole parent template is previewed, so the item
                    // is shown in its layout.
                    var parentTemplate = (ScheduledFormatTemplate) ((ScheduledContent)level).FindParentTemplate();
                    var clonedScheduledTemplate = (ScheduledFormatTemplate)parentTemplate.Clone();

                    playlist.AddScheduledTemplate(clonedScheduledTemplate);
                }

                if (expectedChannel != null)
                {
                    idForPersistentVariables = expectedChannel.UniqueId;
                }
                else
                {
                    var playlistAncestor = level.FindFirstAncestor<Playlist>();
                    // With neither a Channel nor a Playlist ancestor, variables are persisted
                    // under Guid.Empty, so such previews share one set.
                    idForPersistentVariables = playlistAncestor != null ? playlistAncestor.UniqueId : Guid.Empty;
                }

                expectedMachine.Playlist = playlist;
                expectedMachine.Parent = level.FindFirstAncestor<Location>();
            }

            // Find the machine (from the subset created here) with uniqueId matching the given channel id
            // so the correct context is provided for preview.
            var builder = new DeploymentDataBuilder(dataHelper)
            {
                IncludePlaylists = isLivePreview,
                AppExpander = expectedMachine.IsAppAware(dataHelper) ? null : new DeploymentAppExpander(false, Signage.Settings.DownloadService)
            };

            var deploymentData = builder.Create(expectedMachine, true);
            // The builder produces its own machine instances, so the one built above is replaced
            // by the copy with the same UniqueId; its playlist and context are what the player
            // sees.
            expectedMachine = deploymentData.FindMachine(expectedMachine.UniqueId);

            return new PreviewData(expectedMachine.Playlist, new PlayerContext(expectedMachine, deploymentData));
        }


        /// <summary>
        /// Creates the Playlist and Context required to preview the specified ScheduledSignApp.
        /// </summary>
        /// <param name="scheduledApp">The app to preview.</param>
        /// <param name="machine">The Machine on which to preview the app (which must already reference a Channel.)</param>
        /// <param name="cmDataHelper">Data helper containing the referenced level. Not to be confused with dataHelper.Settings.</param>
        /// <returns>The playlist and context necessary to preview the given app.</returns>
        public static PreviewData CreatePlaylistAndContextForAppPreview(ScheduledSignApp scheduledApp, Machine machine, IDataLookupHelper cmDataHelper)
        {
            // A daily, all-day, never-ending recurrence keeps the app scheduled whenever the
            // preview runs.
            var recurrence = new Recurrence {IsAllDay = true, Pattern = new DailyRecurrencePattern(), Range = new EternalRange()};
            // This changes the caller's scheduledApp, which is used without a clone.
            scheduledApp.AddRecurrence(recurrence);

            var expectedPlaylist = new Playlist();
            expectedPlaylist.AddScheduledApp(scheduledApp);

            // The caller's machine is changed in place and must already reference a Channel.
            machine.Playlist = expectedPlaylist;
            machine.ContentScalingBehavior = ScalingBehavior.FitToScreen;

            // With no settings the machine gets an empty variable set instead of a null.
            var variables = cmDataHelper.Settings == null ? new Dictionary<string, string>() : cmDataHelper.Settings.Variables;
            machine.Variables.SetRange(variables);

            var data = new DeploymentData
            {
                Company = new Company(),
                AvailableApps = new SignApp[] { scheduledApp.App },
                AvailableContent = cmDataHelper.FindContentItems().ToArray(),
            };

            var builder = new DeploymentDataBuilder(data)
            {
                IncludePlaylists = false,
                AppExpander = new DeploymentAppExpander(true, Signage.Settings.DownloadService)
            };

            var appData = builder.Create(machine, true);
            machine = appData.FindMachine(machine.UniqueId);

            return new PreviewData(machine.Playlist, new PlayerContext(machine, appData));
        }


        /// <summary>
        /// Creates the Playlist and Context required to preview the <paramref name="content"/> item.
        /// </summary>
        /// <param name="content">The content item to preview.</param>
        /// <param name="templateSize">Preview window size.</param>
        /// <param name="cmDataHelper">Data helper containing the referenced level. Not to be confused with dataHelper.Settings.</param>
        /// <param name="cmScheduledContent">Optional scheduled content to merge into mock playlist.</param>
        /// <returns>The playlist and context necessary to preview the given content.</returns>
        public static PreviewData CreatePlaylistAndContextForContentPreview(Content content, Size templateSize, IDataLookupHelper cmDataHelper, ScheduledContent cmScheduledContent)
        {
            // One recurrence instance is shared by the template, the scheduled content and the
            // scheduled template.
            var recurrence = new Recurrence { IsAllDay = true, Pattern = new DailyRecurrencePattern(), Range = new EternalRange() };

            // Create a template of the specified size.
            var template = new FormatTemplate { Name = "Preview Template", Size = templateSize, BackColor = Color.FromKnownColor(KnownColor.AppWorkspace) };
            var region = new FormatTemplateRegion { Name = "Main", Size = templateSize };
            template.AddRegion(region);
            // The single region fills the whole template and is set as the sequence region.
            template.SequenceRegionId = region.UniqueId;
            template.SuggestedRecurrence = recurrence;

            // Create the Content to be displayed by the template region
            var scheduledContent = new ScheduledContent { Content = content };
            scheduledContent.AddRecurrence(recurrence);
            // Triggers are copied at each level, content, template and region, from the matching
            // level of the scheduled content in the real data, when one is given.
            CopyTriggers(scheduledContent, cmScheduledContent);

            // Create the Scheduled Template using the above Content
            var scheduledTemplate = new ScheduledFormatTemplate { Content = template };
            scheduledTemplate.AddRecurrence(recurrence);
            CopyTriggers(scheduledTemplate, cmScheduledContent != null ? cmScheduledContent.FindParentTemplate() : null);

            // Adding the template creates one scheduled region for its single region; the content
            // is placed in that.
            var scheduledRegion = (ScheduledFormatTemplateRegion) scheduledTemplate.ScheduledContents.First();
            scheduledRegion.AddContent(scheduledContent);
            CopyTriggers(scheduledRegion, cmScheduledContent != null ? cmScheduledContent.FindParentRegion() : null);

            // Create the single-template Playlist
            var expectedPlaylist = new Playlist();
            expectedPlaylist.AddScheduledTemplate(scheduledTemplate);

            // Create the Context using the above Playlist
            var expectedChannel = cmScheduledContent != null ? cmScheduledContent.FindParentChannel() : null;
            IList<CustomFont> fonts = new List<CustomFont>();
            if (expectedChannel != null) expectedChannel.CollectAllFonts(fonts);
            var expectedMachine = new Machine
            {
                Playlist = expectedPlaylist,
                ContentScalingBehavior = ScalingBehavior.FitToScreen,
                Fonts = fonts
            };

            // Add the Content to the Context's data lookup helper so relationships can be resolved.
            var contentItems = cmDataHelper.FindContentItems();
            // The lookup list must hold this exact content instance, so that changes not yet saved
            // are shown and relations resolve; a stale copy with the same id is replaced.
            var foundContent = contentItems.FirstOrDefault(c => c.UniqueId == content.UniqueId);
            if (foundContent != content)
            {
                if (foundContent != null)
                {
                    contentItems.Remove(foundContent);
                }

                contentItems.Add(content);
            }

            var deploymentData = new DeploymentData
            {
                Company = new Company(),
                AvailableTemplates = new FormatTemplate[] { template },
                AvailableContent = contentItems.ToArray()
            };

            var builder = new DeploymentDataBuilder(deploymentData)
            {
                IncludePlaylists = false,
            };

            var appData = builder.Create(expectedMachine, true);
            expectedMachine = appData.FindMachine(expectedMachine.UniqueId);
            // Triggers, resources and variables are set on the machine the builder returned, since
            // the machine built above is no longer used.
            CopyTriggers(expectedMachine, expectedChannel);
            expectedMachine.Resources = CollectResources(cmDataHelper, cmScheduledContent);
            expectedMachine.Variables = CollectVariables(cmDataHelper, cmScheduledContent);

            var playerContext = new PlayerContext(expectedMachine, appData);
            ResourceVariableRetriever resourceRetriever = null;
            // Resources are retrieved once per context; any later ResourcesNeeded request leaves
            // e.Resources unset.
            playerContext.ResourcesNeeded += (sender, e) =>
                                                 {
                                                     if (resourceRetriever != null)
                                                     {
                                                         return;
                                                     }

                                                     resourceRetriever = new ResourceVariableRetriever(e.Context, Signage.Settings.DownloadService);
                                                     e.Resources = resourceRetriever.Retrieve();
                                                 };

            return new PreviewData(expectedMachine.Playlist, playerContext);
        }

        /// <summary>
        /// Returns a size that is appropriate for previewing a content item.
        /// </summary>
        /// <param name="ownerSize">Size of dialog calling Preview.</param>
        public static System.Drawing.Size ContentPreviewSize(Size ownerSize)
        {
            // 60% of the owner in each direction, truncated; an 800x600 owner gives 480x360.
            return new Size((int)(ownerSize.Width * 0.6), (int)(ownerSize.Height * 0.6));
        }

        /// <summary>
        /// Returns a size that is appropriate for previewing a content item.
        /// </summary>
        /// <param name="ownerSize">Size of dialog calling Preview.</param>
        public static System.Windows.Size ContentPreviewSize(System.Windows.Size ownerSize)
        {
            return new System.Windows.Size(ownerSize.Width * 0.6, ownerSize.Height * 0.6);
        }

        private static void CopyTriggers(ITriggeredBehaviorProvider destination, ITriggeredBehaviorProvider source)
        {
            // Triggers are copied only when both sides exist and agree on legacy click support;
            // otherwise the destination keeps its own.
            if (destination != null && source != null && destination.SupportsLegacyClickBehaviors == source.SupportsLegacyClickBehaviors)
            {
                if (destination.SupportsLegacyClickBehaviors)
                {
                    // The behavior collections are assigned by reference, not copied.
                    destination.ClickBehaviors = source.ClickBehaviors;
                    destination.PlayBehaviors = source.PlayBehaviors;
                }

                destination.TriggeredBehaviors = source.TriggeredBehaviors;
            }
        }

        private static System.Collections.Generic.IEnumerable<ResourceDataSource> CollectResources(IDataLookupHelper dataHelper, ScheduledContent scheduledContent)
        {
            // With scheduled content only the parent channel's resources are used, and the list is
            // empty if there is no channel; without it the global settings apply.
            if (scheduledContent != null)
            {
                var expectedResources = new System.Collections.Generic.List<ResourceDataSource>();

                var channel = scheduledContent.FindParentChannel();
                if (channel != null)
                {
                    channel.CollectAllResourceDataSources(expectedResources, dataHelper.Settings);
                }

                return expectedResources;
            }

            return dataHelper.Settings == null ? new System.Collections.Generic.List<ResourceDataSource>() : dataHelper.Settings.Resources;
        }

        private static System.Collections.Generic.IDictionary<string, string> CollectVariables(IDataLookupHelper dataHelper, ScheduledContent scheduledContent)
        {
            if (scheduledContent != null)
            {
                // Both dictionaries use Event.Comparer so keys match the same way they are
                // collected; only the value of each entry is kept and its owning level dropped.
                var collected = new System.Collections.Generic.Dictionary<string, System.Tuple<ILevel, string>>(Event.Comparer);
                scheduledContent.CollectAllVariables(collected, dataHelper.Settings);

                var expected = new System.Collections.Generic.Dictionary<string, string>(Event.Comparer);
                foreach (var var in collected)
                {
                    expected[var.Key] = var.Value.Item2;
                }

                return expected;
            }

            return dataHelper.Settings == null ? new System.Collections.Generic.Dictionary<string, string>() : dataHelper.Settings.Variables;
        }
    }
}
