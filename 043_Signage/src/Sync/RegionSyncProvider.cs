/*
 * Adapts a RegionPlayer to the ContentSyncProvider base used by content syncers. The constructor
 * subscribes to the region's content player events, and the handlers forward them only while the
 * provider counts as active. Playback, the description and BeginInvoke are passed on to the
 * region.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Regions;

namespace Signage.Sync
{
   /// <summary>
   /// Presents a content sync "adapter" with information from a region player.
   /// </summary>
   internal class RegionSyncProvider : ContentSyncProvider
   {
      private readonly RegionPlayer _regionPlayer;

      public RegionSyncProvider(RegionPlayer regionPlayer)
      {
         if(regionPlayer == null)
            throw new ArgumentNullException("regionPlayer");

         _regionPlayer = regionPlayer;

         _regionPlayer.ContentPlayerChanged += RegionPlayer_ContentPlayerChanged;
         _regionPlayer.ContentPlayerBeforeStart += RegionPlayer_ContentPlayerBeforeStart;
         _regionPlayer.ContentPlayerAfterStart += RegionPlayer_ContentPlayerAfterStart;
      }

      private void RegionPlayer_ContentPlayerChanged(object sender, FieldEventArgs<ContentPlayer> e)
      {
         // A change to a null content player is not forwarded.
         if(IsActive && e.Value != null)
            OnContentPlayerChanged(e);
      }

      private void RegionPlayer_ContentPlayerBeforeStart(object sender, RegionPlayerStartEventArgs e)
      {
         // The region's start args are unwrapped to the player-level args, which the cast requires
         // to be the before-start type.
         if(IsActive)
            OnContentPlayerBeforeStart((BeforeStartEventArgs)e.SetArgs.PlayerArgs);
      }

      private void RegionPlayer_ContentPlayerAfterStart(object sender, RegionPlayerStartEventArgs e)
      {
         if(IsActive)
            OnContentPlayerAfterStart((AfterStartEventArgs)e.SetArgs.PlayerArgs);
      }

      public override bool IsActive
      {
         // Active only while the root set plays or the active set is a content feed, the same sets
         // the multicast handler reads sync variables from.
         get { return _regionPlayer.IsRootSetActive || ContentSetPlayer is ContentFeedPlayer; }
      }

      public override ContentSetPlayer ContentSetPlayer
      {
         get { return _regionPlayer.ActiveSetPlayer; }
      }

      public override void PlayScheduledContent(ScheduledContent sc)
      {
         // Only the unique id is passed; the remaining arguments are null, false and null.
         _regionPlayer.PlayScheduledContent(sc.UniqueId, null, false, null);
      }

      public override string RegionDescription
      {
         get { return _regionPlayer.ScheduledRegion.Name; }
      }

      public override void BeginInvoke(Delegate method)
      {
         _regionPlayer.BeginInvoke(method);
      }
   }
}
