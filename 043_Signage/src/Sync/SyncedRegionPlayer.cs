/*
 * Binds one region player to a sync role and group name and holds at most one content syncer. That
 * syncer is a leader or a follower, built from a RegionSyncProvider over the region and from the
 * multicast handler. Setting a role and group that differ from the current pair disposes the old
 * syncer before any new one is created. Clear returns to the empty state with no syncer.
 * SyncGroupState records the last index received for one group.
 */
using ZalvaTro.Download.Sync;
using Signage.Regions;

namespace Signage.Sync
{
    /// <summary>
    /// Binds a region player to a sync role.
    /// </summary>
    internal class SyncedRegionPlayer
    {
        private readonly RegionPlayer _regionPlayer;
        private readonly PlaylistPlayerMulticastHandler _multicastHandler;
        /// <summary>
        /// Null whenever the role is neither Leader nor Follower.
        /// </summary>
        private ContentSyncer _syncer;
        private State _state = State.Empty;

        public SyncedRegionPlayer(RegionPlayer regionPlayer, PlaylistPlayerMulticastHandler multicastHandler)
        {
            _regionPlayer = regionPlayer ?? throw new System.ArgumentNullException(nameof(regionPlayer));
            _multicastHandler = multicastHandler ?? throw new System.ArgumentNullException(nameof(multicastHandler));
        }

        /// <summary>
        /// Update state with the specified sync role and group name.
        /// </summary>
        public void Update(SyncType syncRole, string syncGroupName)
        {
            SetState(new State(syncRole, syncGroupName));
        }

        private void SetState(State newState)
        {
            // An equal role and group mean nothing changes, so repeated CheckRegion calls do not
            // rebuild the syncer.
            if(System.Object.Equals(_state, newState))
                return;

            DisposeSyncer();

            _state = newState;

            // Any role other than Leader or Follower, None included, leaves no syncer.
            switch(_state.Role)
            {
                case SyncType.Leader:
                    _syncer = new ContentSyncLeader(new RegionSyncProvider(_regionPlayer), _multicastHandler, _state.GroupName);
                    break;
                case SyncType.Follower:
                    _syncer = new ContentSyncFollower(new RegionSyncProvider(_regionPlayer), _multicastHandler, _state.GroupName);
                    break;
            }
        }

        /// <summary>
        /// Clear the contained state and other info.
        /// </summary>
        public void Clear()
        {
            SetState(State.Empty);
        }

        private void DisposeSyncer()
        {
            ContentSyncer temp = _syncer;
            _syncer = null;

            if(temp != null)
                temp.Dispose();
        }

        private struct State
        {
            public static readonly State Empty = new State(SyncType.None, string.Empty);

            public SyncType Role { get; }

            public string GroupName { get; }

            public State(SyncType role, string groupName)
            {
                Role = role;
                GroupName = groupName;
            }

            public override bool Equals(object obj)
            {
                if(obj is State)
                {
                    State otherState = (State) obj;

                    // Group names compare ordinally here, so "Lobby" and "lobby" count as
                    // different states and switching between them rebuilds the syncer.
                    return Role == otherState.Role &&
                           System.String.Equals(GroupName, otherState.GroupName);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return ZalvaTro.Base.HashHelper.GetHashCode(Role, GroupName);
            }
        }
    }

    /// <summary>
    /// Keeps track of the state of a sync group.
    /// </summary>
    public class SyncGroupState
    {
        public string GroupName { get; }

        public int LastIndexReceived { get; set; }

        public SyncGroupState(string groupName)
        {
            GroupName = groupName ?? string.Empty;
            // -1 means no index has been received for the group yet.
            LastIndexReceived = -1;
        }
    }
}
