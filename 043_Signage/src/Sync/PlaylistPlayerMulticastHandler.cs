/*
 * Connects a playlist player to a multicast channel used to keep displays in step. It owns a
 * MulticastConfiguration built from the player's channel and container. It creates a
 * MulticastMessageTransceiver only when UpdateSettings sees an address, port or TTL change and the
 * address is not IPAddress.None; until then every Send method throws. Incoming content sync and
 * interactive behavior messages are posted through a SynchronizationHelper, and then either update
 * per-group state or run scripts and player commands. It also maps region players to
 * SyncedRegionPlayer objects, taking each region's group and role from the "SyncGroup" and
 * "SyncRole" variables of its active content set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Contents;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Sync;
using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.UtilWebApiClient;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Performers;
using Signage.Playlists;
using Signage.Regions;
using Signage.Scripts;
using SyncType = ZalvaTro.Download.Sync.SyncType;

namespace Signage.Sync
{
   internal class PlaylistPlayerMulticastHandler : IDisposable
   {
      private readonly PlaylistPlayer _playlistPlayer;
      private readonly MulticastConfiguration _configuration;
      /// <summary>
      /// Group names compare case-insensitively, so "Lobby" and "lobby" share one state. Entries
      /// are created on demand and never removed.
      /// </summary>
      private readonly Dictionary<string, SyncGroupState> _groupStates = new Dictionary<string, SyncGroupState>(StringComparer.InvariantCultureIgnoreCase);
      /// <summary>
      /// A region is added once CheckRegion finds a sync group for it. If the group goes away the
      /// entry stays, cleared, and is removed only by UnregisterRegionPlayer.
      /// </summary>
      private readonly Dictionary<RegionPlayer, SyncedRegionPlayer> _syncedRegions = new Dictionary<RegionPlayer, SyncedRegionPlayer>();
      private readonly SynchronizationHelper _contextSyncer;
      /// <summary>
      /// Null until UpdateSettings creates it, and null again after disposal or while the address,
      /// port or TTL is being changed.
      /// </summary>
      private MulticastMessageTransceiver _messageTransceiver;

      public PlaylistPlayerMulticastHandler(PlaylistPlayer playlistPlayer)
      {
         if(playlistPlayer == null)
            throw new ArgumentNullException("playlistPlayer");

         _playlistPlayer = playlistPlayer;
         _configuration = new MulticastConfiguration(playlistPlayer.Context.Channel, playlistPlayer.Container);
         _contextSyncer = new SynchronizationHelper();
      }

      public IPAddress IPAddress
      {
         get { return _configuration.IPAddress; }
      }

      public int Ttl
      {
         get { return _configuration.Ttl; }
      }

      public ushort Port
      {
         get { return _configuration.Port; }
      }

      private MulticastMessageTransceiver DemandTransceiver()
      {
         // Throws instead of returning null, so the Send methods fail with
         // InvalidOperationException while no transceiver exists.
         return _messageTransceiver ?? throw new InvalidOperationException("PlaylistPlayerMulticastHandler: message transceiver not created.");
      }

      public Task<int> SendContentSyncMessage(string groupName, int index)
      {
         return DemandTransceiver().SendSyncPacket(new SyncPacket(new ContentSyncMessage() { GroupName = groupName, Index = index }));
      }

      private void ContentSyncMessageCallback(ContentSyncMessage message)
      {
         // Transceiver callbacks do not handle the message themselves; they post it through the
         // helper, which runs the handler.
         _contextSyncer.Post<ContentSyncMessage>(HandleContentSyncMessageReceived, message);
      }

      private void HandleContentSyncMessageReceived(ContentSyncMessage message)
      {
         // Messages that arrive after the playlist player is disposed are dropped.
         if(_playlistPlayer.IsDisposed)
            return;

         SyncGroupState group = GetOrCreateGroupState(message.GroupName);

         // The index is stored and the event raised on every message, even when the index repeats
         // the last one.
         group.LastIndexReceived = message.Index;

         OnGroupIndexChanged(new FieldEventArgs<SyncGroupState>(group));
      }

      public SyncGroupState GetOrCreateGroupState(string groupName)
      {
         // Null names map to the empty string, so messages without a name share a single group.
         if(groupName == null)
            groupName = string.Empty;

         SyncGroupState result;

         if(!TryGetGroupState(groupName, out result))
            result = _groupStates[groupName] = new SyncGroupState(groupName);

         return result;
      }

      /// <summary>
      /// Try to return the group state for the given group name.
      /// </summary>
      /// <param name="groupName"> The group name.</param>
      /// <param name="value">The group state for the given group name.</param>
      /// <returns>True if the group state was found for the given group name, false otherwise.</returns>
      public bool TryGetGroupState(string groupName, out SyncGroupState value)
      {
         return _groupStates.TryGetValue(groupName ?? string.Empty, out value);
      }

      /// <summary>
      /// Raised when a received content sync message updates the last index of a sync group.
      /// </summary>
      public event EventHandler<FieldEventArgs<SyncGroupState>> GroupIndexChanged;

      protected virtual void OnGroupIndexChanged(FieldEventArgs<SyncGroupState> e)
      {
         if(GroupIndexChanged != null)
            GroupIndexChanged(this, e);
      }

      public Task<int> SendPlayerCommandMessage(PlayerCommandMessage message)
      {
         return DemandTransceiver().SendSyncPacket(new SyncPacket(message));
      }

      public Task<int> SendExecuteScriptMessage(ExecuteScriptMessage message)
      {
         return DemandTransceiver().SendSyncPacket(new SyncPacket(message));
      }

      private void InteractiveBehaviorMessageCallback(InteractiveClickBehavior behavior)
      {
         _contextSyncer.Post<InteractiveClickBehavior>(HandleInteractiveBehaviorMessageReceived, behavior);
      }

      private void HandleInteractiveBehaviorMessageReceived(InteractiveClickBehavior behavior)
      {
         if(_playlistPlayer.IsDisposed)
            return;

         // Only two behavior kinds are acted on; any other kind is logged as an error and ignored.
         if(behavior is ExecuteScriptBehavior)
         {
            ExecuteScriptBehavior executeScriptBehavior = (ExecuteScriptBehavior) behavior;

            InteractiveBehaviorRemoteProperties remoteProps = executeScriptBehavior.RemoteProperties;

            // Without remote properties the behavior runs on every receiver with no condition.
            if(remoteProps == null || RemoteConditionPasses(remoteProps))
            {
               // The script runs against this player and its container, tagged with a play reason
               // created for multicast messages.
               ScriptExecutor scriptExecutor = new ScriptExecutor(executeScriptBehavior.Script,
                  _playlistPlayer, _playlistPlayer.Container, PlayReason.FromMulticastMessage());

               scriptExecutor.Execute();
            }
         }
         else if(behavior is PlayerCommandBehavior)
         {
            PlayerCommandBehavior playerCommandBehavior = (PlayerCommandBehavior) behavior;

            InteractiveBehaviorRemoteProperties remoteProps = playerCommandBehavior.RemoteProperties;

            if(remoteProps == null || RemoteConditionPasses(remoteProps))
               InteractionPerformer.RaiseCommandPerformed(playerCommandBehavior);
         }
         else
            Logging.Logger.Error(string.Format(@"{0}: cannot handle behavior {1}.", "HandleInteractiveBehaviorMessageReceived", behavior));
      }

      private bool RemoteConditionPasses(InteractiveBehaviorRemoteProperties remoteProps)
      {
         if(remoteProps == null)
            return true;

         if(string.IsNullOrEmpty(remoteProps.ConditionExpr))
            return true;

         bool value;

         // The condition is evaluated as markup against the player's container. The result must be
         // text that bool.TryParse reads as true, such as "True" or "true"; any other or
         // unparsable result blocks the behavior.
         return bool.TryParse(MarkupValue(remoteProps.ConditionExpr), out value) && value;
      }

      private string MarkupValue(string markup)
      {
         return new Evaluator().Value(markup, _playlistPlayer.Container);
      }

      public void UpdateSettings(string deviceSettingsSyncTypeExpr, string deviceSettingsIPAddressExpr, string deviceSettingsPortExpr,
                                 int ttlFromVarOrDeviceOrDefault, bool isTtlSetFromNetSync_TTLVar)
      {
         // Update reports which settings changed. The transceiver and region roles are touched
         // only for the matching changes.
         var cfgResult = _configuration.Update(deviceSettingsSyncTypeExpr, deviceSettingsIPAddressExpr, deviceSettingsPortExpr,
                                                      ttlFromVarOrDeviceOrDefault, isTtlSetFromNetSync_TTLVar);
         
         if(cfgResult.DidIPAddressChange ||
            cfgResult.DidPortChange ||
            cfgResult.DidTtlChange)
         {
            // Address, port and TTL are given to the transceiver when it is built, so any change
            // disposes it and builds a new one. With IPAddress.None no new one is created, and
            // sends then throw.
            DisposeMessageTransceiver();

            if(!_configuration.IPAddress.Equals(IPAddress.None))
               CreateMessageTransceiver();
         }

         // The loop below walks a copy of the keys because CheckRegion can write into
         // _syncedRegions while it runs.
         if(cfgResult.DidSyncRoleChange)
         {
            // Sync role change affects the sync role of all child regions. Recheck all regions.
            foreach(RegionPlayer regionPlayer in _syncedRegions.Keys.ToList())
               CheckRegion(regionPlayer);
         }
      }

      private void CreateMessageTransceiver()
      {
         // Errors from construction or Initialize are logged and not rethrown, so UpdateSettings
         // does not fail because of them.
         try
         {
            _messageTransceiver = new MulticastMessageTransceiver(_configuration.IPAddress, _configuration.Port, _configuration.Ttl)
                                     {
                                        InteractiveBehaviorMessageCallback = InteractiveBehaviorMessageCallback,
                                        ContentSyncMessageCallback = ContentSyncMessageCallback
                                     };

            _messageTransceiver.Initialize();
         }
         catch(Exception ex)
         {
            Logging.Logger.Error(string.Format("PlaylistPlayerMulticastHandler: Error initializing message transceiver."), ex);
         }
      }

      private bool TryGetSyncedRegion(RegionPlayer regionPlayer, out SyncedRegionPlayer result)
      {
         return _syncedRegions.TryGetValue(regionPlayer, out result);
      }

      /// <summary>
      /// Try to find the sync role object associated with the specified region player.
      /// </summary>
      /// <param name="regionPlayer">The region player.</param>
      /// <returns>The sync role object associated with the specified region player; null if there is no associated sync role object.</returns>
      private SyncedRegionPlayer FindSyncedRegion(RegionPlayer regionPlayer)
      {
         SyncedRegionPlayer result;

         // Turns the try pattern into a null result for callers that only need the object.
         if(!TryGetSyncedRegion(regionPlayer, out result))
            result = null;

         return result;
      }

      internal void CheckRegion(RegionPlayer regionPlayer)
      {
         SyncedRegionPlayer syncedRegionPlayer = FindSyncedRegion(regionPlayer);

         string syncGroup;

         // With a group, the region is registered if new and given its current role and group;
         // Update ignores an unchanged pair. Without a group, an existing entry is cleared, which
         // disposes its syncer, but it stays registered.
         if(TryGetSyncGroup(regionPlayer, out syncGroup))
         {
            if(syncedRegionPlayer == null)
            {
               syncedRegionPlayer = new SyncedRegionPlayer(regionPlayer, this);
               _syncedRegions[regionPlayer] = syncedRegionPlayer;
            }

            syncedRegionPlayer.Update(syncRole: CurrentSyncRole(regionPlayer), syncGroupName: syncGroup);
         }
         else if(syncedRegionPlayer != null)
            syncedRegionPlayer.Clear();
      }

      private bool TryGetSyncGroup(RegionPlayer regionPlayer, out string result)
      {
         // When the root set is active, the group comes from the root region; otherwise it comes
         // from a ContentFeedPlayer's scheduled content. Any other active set yields no group.
         IScheduledAny container = VariableContainerFromActiveContentSet(regionPlayer);

         if(container == null)
         {
            result = null;
            return false; // no sync group on AssetCollectionSets
         }

         // The SyncGroup value is used as read, while SyncRole is evaluated as markup first.
         if(!container.TryGetVariableValue("SyncGroup", includeContext: false, value: out result))
            return false;

         // A value that is present but blank is logged and treated as no group.
         if(string.IsNullOrWhiteSpace(result))
         {
            Logging.Logger.Warn("Container " + container + " specified a sync group variable, but its value was blank. Ignoring.");
            return false;
         }

         return true;
      }

      private IScheduledAny VariableContainerFromActiveContentSet(RegionPlayer regionPlayer)
      {
         if(regionPlayer.IsRootSetActive)
            return VariableContainerFromRootContentSet(regionPlayer);

         ContentFeedPlayer contentFeedPlayer = regionPlayer.ActiveSetPlayer as ContentFeedPlayer;

         if(contentFeedPlayer != null)
            return contentFeedPlayer.ScheduledContent;

         return null;
      }

      private IScheduledAny VariableContainerFromRootContentSet(RegionPlayer regionPlayer)
      {
         return regionPlayer.ScheduledRegion;
      }

      private SyncType CurrentSyncRole(RegionPlayer regionPlayer)
      {
         SyncType result = SyncRoleFromActiveContentSet(regionPlayer);

         // None from the content set falls back to the player-wide default role. That covers no
         // container, no variable and an unparsable value.
         if(result == SyncType.None)
            result = _configuration.DefaultSyncRole;

         return result;
      }

      private SyncType SyncRoleFromActiveContentSet(RegionPlayer regionPlayer)
      {
         IScheduledAny container = VariableContainerFromActiveContentSet(regionPlayer);

         if(container != null)
            return SyncRoleFromVariableContainer(container, regionPlayer);

         return SyncType.None;
      }

      /// <summary>
      /// Unlike CurrentSyncRole, this always reads the root region's variables, even when another
      /// content set is active.
      /// </summary>
      public SyncType SyncRoleFromRootSet(RegionPlayer regionPlayer)
      {
         IScheduledAny container = VariableContainerFromRootContentSet(regionPlayer);

         SyncType result = SyncRoleFromVariableContainer(container, regionPlayer);

         if(result == SyncType.None)
            result = _configuration.DefaultSyncRole;

         return result;
      }

      private SyncType SyncRoleFromVariableContainer(IScheduledAny variableContainer, RegionPlayer regionPlayer)
      {
         SyncType result = SyncType.None;

         string syncRoleExpr;

         if(variableContainer.TryGetVariableValue("SyncRole", includeContext: false, value: out syncRoleExpr))
         {
            Evaluator eval = new Evaluator();

            // The SyncRole variable holds markup, which is evaluated against the region's
            // container before parsing. For example, "Leader" parses to SyncType.Leader, while
            // "leader" fails because this Enum.TryParse overload is case-sensitive, and that gives
            // None.
            string syncRoleText = eval.Value(syncRoleExpr, regionPlayer.Container);

            if(!Enum.TryParse(syncRoleText, out result))
            {
               Logging.Logger.Warn("Sync role expression \"" + syncRoleExpr + "\" yielded unparsable value \"" + syncRoleText + "\" for region " + regionPlayer + ". Using default player sync.");
               result = SyncType.None;
            }
         }

         return result;
      }

      /// <summary>
      /// Forget about the specified region player.
      /// </summary>
      /// <param name="regionPlayer">The region player to forget.</param>
      public void UnregisterRegionPlayer(RegionPlayer regionPlayer)
      {
         SyncedRegionPlayer syncedRegionPlayer;

         // Removes the entry and clears it so its syncer is disposed; unknown players are ignored.
         if(TryGetSyncedRegion(regionPlayer, out syncedRegionPlayer))
         {
            _syncedRegions.Remove(regionPlayer);
            syncedRegionPlayer.Clear();
         }
      }

      public bool IsDisposed { get; private set; }

      /// <summary>
      /// Finalization passes false, which only marks the handler disposed; the transceiver is
      /// disposed only through Dispose().
      /// </summary>
      ~PlaylistPlayerMulticastHandler()
      {
         Dispose(false);
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         // After the first call, later Dispose calls do nothing.
         if(IsDisposed)
            return;

         if(disposing)
            DisposeMessageTransceiver();

         IsDisposed = true;
      }

      private void DisposeMessageTransceiver()
      {
         // The field is cleared before disposing, so no member reaches a disposed transceiver
         // through it, and a second call finds null and does nothing.
         MulticastMessageTransceiver temp = _messageTransceiver;
         _messageTransceiver = null;

         if(temp != null)
            temp.Dispose();
      }
   }
}
