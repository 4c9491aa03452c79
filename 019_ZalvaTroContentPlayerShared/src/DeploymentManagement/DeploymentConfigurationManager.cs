using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    /// <summary>
    /// The manager of deployment configurations.
    /// </summary>
    public class DeploymentConfigurationManager
    {
        private readonly object _lock = new object();
        private readonly List<DeploymentConfiguration> _allConfigurations = new List<DeploymentConfiguration>();
        /// <summary>
        /// A subset of _allConfigurations: the main channel plus the channels it subscribes to,
        /// kept sorted by Prioritize.
        /// </summary>
        private readonly List<DeploymentConfiguration> _currentConfigurations = new List<DeploymentConfiguration>();

        /// <summary>
        /// Gets all configurations in priority order.
        /// </summary>
        public IEnumerable<DeploymentConfiguration> AllConfigurations
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy, so callers can enumerate without holding the lock.
                    return _allConfigurations.ToList();
                }
            }
        }

        /// <summary>
        /// Gets the configuration of the main channel of this machine. This will definitely be current if it exists.
        /// </summary>
        public DeploymentConfiguration MainDeploymentConfiguration
        {
            get
            {
                lock (_lock)
                {
                    return _currentConfigurations.FirstOrDefault(dc => Paths.IsDefaultChannel(dc.ChannelId));
                }
            }
        }

        /// <summary>
        /// Returns true if the new configuration will change the active configuration.
        /// </summary>
        public bool CausesActiveChange(DeploymentConfiguration newConfig)
        {
            if (newConfig == null)
            {
                throw new ArgumentNullException(nameof(newConfig));
            }

            // A change to the main channel is always treated as an active change, because it also
            // redefines the subscriptions and their order.
            if (Paths.IsDefaultChannel(newConfig.ChannelId))
            {
                return true;
            }

            DeploymentConfiguration currActive;
            List<DeploymentConfiguration> newConfs;

            lock (_lock)
            {
                currActive = ActiveConfiguration(_currentConfigurations);
                // Simulates the change on a copy and leaves the real lists untouched.
                newConfs = _currentConfigurations.ToList();
            }

            IList<string> depIds = null;
            // Subscription order comes from the stored main channel. Each subscription's
            // DeploymentId is treated as a channel id when ordering.
            DeploymentConfiguration mainDep = FindConfiguration("(default)");
            if (mainDep != null)
            {
                IEnumerable<Subscription> subs = Subscriptions(mainDep.Data);
                if (subs != null)
                {
                    depIds = subs.Select(s => s.DeploymentId).ToList();
                }
            }

            DeploymentConfiguration oldConf = FindConfiguration(newConfig.ChannelId, newConfs);
            if (oldConf != null)
            {
                // Replaces any existing entry for the same channel, so the simulated list never
                // holds two entries for one id.
                newConfs.Remove(oldConf);
            }
            newConfs.Add(newConfig);

            Prioritize(newConfs, depIds);

            // Compared by reference. Replacing the active channel with a new object for the same
            // id therefore counts as a change.
            return currActive != ActiveConfiguration(newConfs);
        }

        /// <summary>
        /// Sort order, highest first: playing non-default channels, then the default channel, then
        /// non-playing channels. Within a group, high priority goes first, then server subscription
        /// order, then ordinal id.
        /// </summary>
        private static void Prioritize(List<DeploymentConfiguration> configurations, IList<string> orderedDeploymentIds)
        {
            configurations.Sort((dc1, dc2) =>
            {
                int result;

                bool dc1IsPlaying = IsPlaying(dc1);
                bool dc2IsPlaying = IsPlaying(dc2);

                // The default channel always counts as playing, so it loses only to a playing
                // channel and beats every non-playing one.
                if (!Paths.IsDefaultChannel(dc1.ChannelId) && Paths.IsDefaultChannel(dc2.ChannelId))
                {
                    // dc1 is not the default channel and dc2 is the default channel.
                    result = dc1IsPlaying ? -1 : 1;
                }
                else if (Paths.IsDefaultChannel(dc1.ChannelId) && !Paths.IsDefaultChannel(dc2.ChannelId))
                {
                    // dc1 is the default channel and dc2 is not the default channel.
                    result = dc2IsPlaying ? 1 : -1;
                }
                else if (!Paths.IsDefaultChannel(dc1.ChannelId) && !Paths.IsDefaultChannel(dc2.ChannelId))
                {
                    //none is the default channel
                    if (dc1IsPlaying && !dc2IsPlaying)
                    {
                        result = -1;
                    }
                    else if (!dc1IsPlaying && dc2IsPlaying)
                    {
                        result = 1;
                    }
                    else
                    {
                        // Maps high priority to 0 and normal to 1. For example, high against
                        // normal gives 0 - 1 = -1, so the high-priority channel sorts first.
                        result = (dc1.Settings.IsHighPriority ? 0 : 1) - (dc2.Settings.IsHighPriority ? 0 : 1);
                        if (result == 0)
                        {
                            // Neither are high priority, so fall back to ordering from server
                            if (orderedDeploymentIds != null)
                            {
                                // Ids are matched by normalized id. An id missing from the list maps
                                // to the list's count, so unsubscribed ids sort after every subscribed one.
                                result = SubscriptionIndex(orderedDeploymentIds, dc1.ChannelId) - SubscriptionIndex(orderedDeploymentIds, dc2.ChannelId);
                            }
                            else
                            {
                                result = String.Compare(dc1.ChannelId, dc2.ChannelId);
                            }
                        }
                    }
                }
                else
                {
                    // both are the default channel.
                    result = 0;
                }

                return result;
            });
        }

        /// <summary>
        /// Position of the channel in the ordered ids by normalized id, or the count if missing.
        /// </summary>
        private static int SubscriptionIndex(IList<string> orderedDeploymentIds, string channelId)
        {
            for (int i = 0; i < orderedDeploymentIds.Count; i++)
            {
                if (Paths.AreChannelIdsEqual(orderedDeploymentIds[i], channelId))
                {
                    return i;
                }
            }
            return orderedDeploymentIds.Count;
        }

        /// <summary>
        /// A channel plays if it is the default channel, if its attributes say so, or if it is
        /// dynamically activated and its activation data evaluates to active.
        /// </summary>
        private static bool IsPlaying(DeploymentConfiguration dc)
        {
            if (Paths.IsDefaultChannel(dc.ChannelId))
            {
                return true;
            }

            if (dc.Attributes != null && dc.Attributes.IsPlaying)
            {
                return true;
            }

            if (dc.Data != null)
            {
                ContentManager.DataModel.Machine machine = dc.Data.FindMachine();
                if (machine != null && machine.IsDynamicallyActivated)
                {
                    // Without activation data, a dynamically activated channel counts as not
                    // playing.
                    if (dc.ActivationData != null)
                    {
                        return dc.ActivationData.IsActive();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the DeploymentConfiguration for the channel with the provided id.
        /// </summary>
        public DeploymentConfiguration FindConfiguration(string channelId)
        {
            lock (_lock)
            {
                return FindConfiguration(channelId, _allConfigurations);
            }
        }

        /// <summary>
        /// Finds the DeploymentConfiguration for the current channel with the provided id.
        /// </summary>
        public DeploymentConfiguration FindCurrentConfiguration(string channelId)
        {
            lock (_lock)
            {
                return FindConfiguration(channelId, _currentConfigurations);
            }
        }

        /// <summary>
        /// Returns the first match by normalized id, or null if none match.
        /// </summary>
        private static DeploymentConfiguration FindConfiguration(string channelId, IEnumerable<DeploymentConfiguration> configs)
        {
            return configs.FirstOrDefault(config => Paths.AreChannelIdsEqual(config.ChannelId, channelId));
        }

        /// <summary>
        /// The new configuration is added only to the full list. It joins the current list on the
        /// next SetConfigurations call.
        /// </summary>
        public DeploymentConfiguration FindOrCreateConfiguration(string channelId)
        {
            lock (_lock)
            {
                DeploymentConfiguration config = FindConfiguration(channelId);
                if (config == null)
                {
                    config = new DeploymentConfiguration(channelId, null, null, null);
                    _allConfigurations.Add(config);
                }
                return config;
            }
        }

        /// <summary>
        /// Finds the currently active DeploymentConfiguration.
        /// </summary>
        /// <param name="channelOverride">
        /// If non-null, returns the DeploymentConfiguration associated with what the provided ChannelOverride indicates.
        /// </param>
        public DeploymentConfiguration ActiveDeploymentConfiguration(ChannelOverride channelOverride)
        {
            // An override bypasses the current list and may return a channel that is not
            // subscribed, or null.
            if (channelOverride != null)
            {
                return FindConfiguration(channelOverride.ChannelId);
            }

            lock (_lock)
            {
                return ActiveConfiguration(_currentConfigurations);
            }
        }

        /// <summary>
        /// The list is kept sorted by Prioritize, so the first entry is the active one. This is
        /// null when the list is empty.
        /// </summary>
        private static DeploymentConfiguration ActiveConfiguration(IEnumerable<DeploymentConfiguration> configurations)
        {
            return configurations.FirstOrDefault();
        }

        /// <summary>
        /// Finds the Subscription with the given ChannelId or returns null.
        /// </summary>
        public static Subscription FindSubscription(IEnumerable<Subscription> subscriptions, string channelId)
        {
            return subscriptions.FirstOrDefault(sub => Paths.AreChannelIdsEqual(sub.DeploymentId, channelId));
        }

        /// <summary>
        /// References inside the deployment data are rebuilt before the configuration is used. Null
        /// data is skipped.
        /// </summary>
        private void PrepareConfig(DeploymentConfiguration dc)
        {
            DeploymentData data = dc.Data;
            if (data != null)
            {
                data.UpdateReferences();
            }
        }

        /// <summary>
        /// Adds the given DeploymentConfiguration to this manager.
        /// 
        /// This does not add it to the current list of configurations, just the deployment list.
        /// The current list is defined by the content of the main DeploymentConfiguration and is recalculated using SetConfigurations.
        /// </summary>
        public void AddConfiguration(DeploymentConfiguration conf)
        {
            PrepareConfig(conf);
            lock (_lock)
            {
                _allConfigurations.Add(conf);
            }
        }

        /// <summary>
        /// Perform first-time setup of DeploymentConfigurations, given all of them.
        /// This creates and establishes all reference-references between all DeploymentConfigurations.
        /// </summary>
        public void SetConfigurations(IEnumerable<DeploymentConfiguration> allConfigs)
        {
            // Rebuilds the current list from scratch: the main channel plus every channel its
            // subscriptions name. Without a main channel or subscriptions, the current list ends
            // up holding at most the main channel.
            if (allConfigs == null)
            {
                throw new ArgumentNullException(nameof(allConfigs));
            }

            List<DeploymentConfiguration> newConfs = new List<DeploymentConfiguration>();

            // allConfigs is enumerated several times here, so a lazy sequence would be evaluated
            // again each time.
            foreach (DeploymentConfiguration config in allConfigs)
            {
                PrepareConfig(config);
            }

            DeploymentConfiguration dc = allConfigs.FirstOrDefault(x => Paths.IsDefaultChannel(x.ChannelId));

            IEnumerable<Subscription> subs = null;
            if (dc != null)
            {
                newConfs.Add(dc);

                subs = Subscriptions(dc.Data);
                if (subs != null)
                {
                    foreach (DeploymentConfiguration channel in allConfigs)
                    {
                        // The main channel was already added, so skipping it prevents a duplicate
                        // entry.
                        if (channel != dc)
                        {
                            if (FindSubscription(subs, channel.ChannelId) != null)
                            {
                                newConfs.Add(channel);
                            }
                        }
                    }
                }
            }

            // Both lists are replaced inside one lock, so readers never see the current list from
            // one call next to the full list from another.
            lock (_lock)
            {
                _currentConfigurations.Clear();
                // Populate list with current deployments.
                _currentConfigurations.AddRange(newConfs);

                // Reorder current configs based on subscription order
                List<string> subOrder = null;
                if (subs != null)
                {
                    subOrder = subs.Select(s => s.DeploymentId).ToList();
                }

                Prioritize(_currentConfigurations, subOrder);

                // Populate list with the rest of the deployments.
                _allConfigurations.Clear();
                _allConfigurations.AddRange(allConfigs);
            }
        }

        /// <summary>
        /// Retrieves the <see cref="DeploymentSettings"/> for the channel with the provided channel id.
        /// </summary>
        public DeploymentSettings SettingsFor(string channelId)
        {
            // Returns the live settings object, so changes made through it affect the stored
            // configuration.
            DeploymentConfiguration config = FindConfiguration(channelId);
            return config?.Settings;
        }

        /// <summary>
        /// Retrieves the <see cref="DeploymentStatus"/> for the channel with the provided channel id.
        /// </summary>
        public DeploymentStatus StatusFor(string channelId)
        {
            DeploymentConfiguration config = FindConfiguration(channelId);
            return config?.Status;
        }

        /// <summary>
        /// Gets subscriptions of the main channel (for ordering).
        /// </summary>
        public IEnumerable<Subscription> MainSubscriptions
        {
            get
            {
                // Takes _lock again through MainDeploymentConfiguration. This works because C#
                // monitors are reentrant.
                lock (_lock)
                {
                    DeploymentConfiguration mainDep = MainDeploymentConfiguration;
                    return mainDep?.Data != null ? Subscriptions(mainDep.Data) : null;
                }
            }
        }

        /// <summary>
        /// Gets subscriptions of a given <see cref="DeploymentData"/> (for ordering).
        /// </summary>
        public static IEnumerable<Subscription> Subscriptions(DeploymentData dd)
        {
            if (dd != null)
            {
                ContentManager.DataModel.Machine machine = dd.FindMachine();
                if (machine != null)
                {
                    if (machine.Playlist != null)
                    {
                        if (machine.Playlist.Subscriptions != null)
                        {
                            return machine.Playlist.Subscriptions;
                        }
                    }
                }
            }
            return null;
        }
    }
}
