/*
 * Bundles the synchronizer, the interaction performer factory and the user activity state that
 * playlist players share. A null synchronizer or factory throws ArgumentNullException, but a null
 * UserActivityState is accepted. CreateCopy swaps in a new synchronizer and reuses the same
 * factory and activity state instances.
 */
using System;
using ZalvaTro.Contracts.PlayerViews;
using Signage.Performers;

namespace Signage.Playlists
{
    public class PlaylistPlayerService
    {
        public readonly IPlayerSynchronizer Synchronizer;
        public readonly InteractionPerformerFactory PerformerFactory;
        public readonly UserActivityState UserActivityState;

        /// <summary>
        /// Gives each service built this way its own new UserActivityState.
        /// </summary>
        public PlaylistPlayerService(IPlayerSynchronizer synchronizer, InteractionPerformerFactory performerFactory)
            : this(synchronizer, performerFactory, new UserActivityState())
        {
        }

        public PlaylistPlayerService(IPlayerSynchronizer synchronizer, InteractionPerformerFactory performerFactory, UserActivityState userActivityState)
        {
            if (synchronizer == null) throw new ArgumentNullException(nameof(synchronizer));
            if (performerFactory == null) throw new ArgumentNullException(nameof(performerFactory));

            Synchronizer = synchronizer;
            PerformerFactory = performerFactory;
            UserActivityState = userActivityState;
        }

        /// <summary>
        /// A null synchronizer throws here through the constructor check.
        /// </summary>
        public PlaylistPlayerService CreateCopy(IPlayerSynchronizer synchronizer)
        {
            return new PlaylistPlayerService(synchronizer, PerformerFactory, UserActivityState);
        }
    }
}
