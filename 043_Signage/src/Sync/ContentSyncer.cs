/*
 * Base for content synchronizers. The constructor validates the provider and the multicast
 * handler, then subscribes three private handlers to the provider's player-changed, before-start
 * and after-start events. Each handler forwards only the event payload to a protected virtual hook
 * whose default body is empty, so a derived class overrides just the hooks it needs. Explicit
 * disposal detaches the three subscriptions once, while the finalizer path only marks the instance
 * as disposed.
 */
using ContentManager.Util;
using Signage.Contents;
using System;

namespace Signage.Sync
{
    abstract class ContentSyncer : IDisposable
    {
        protected ContentSyncProvider Provider { get; }
        protected PlaylistPlayerMulticastHandler MulticastHandler { get; }
        protected string RootSyncGroupName { get; }

        /// <summary>
        /// A null provider or multicast handler throws before any subscription is made; the group
        /// name is stored as given.
        /// </summary>
        public ContentSyncer(ContentSyncProvider provider, PlaylistPlayerMulticastHandler multicastHandler, string syncGroupName)
        {
            Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            MulticastHandler = multicastHandler ?? throw new ArgumentNullException(nameof(multicastHandler));

            // From here on the provider holds a reference to this instance until Dispose() removes
            // these handlers.
            Provider.ContentPlayerChanged += Provider_ContentPlayerChanged;
            Provider.ContentPlayerBeforeStart += Provider_ContentPlayerBeforeStart;
            Provider.ContentPlayerAfterStart += Provider_ContentPlayerAfterStart;

            RootSyncGroupName = syncGroupName;
        }

        private void Provider_ContentPlayerChanged(object sender, FieldEventArgs<ContentPlayer> e)
        {
            HandleContentPlayerChanged(e.Value);
        }

        /// <summary>
        /// Receives the new player taken from the event's Value; the sender is dropped.
        /// </summary>
        protected virtual void HandleContentPlayerChanged(ContentPlayer contentPlayer)
        {
        }

        private void Provider_ContentPlayerBeforeStart(object sender, BeforeStartEventArgs e)
        {
            HandleContentPlayerBeforeStart(e);
        }

        protected virtual void HandleContentPlayerBeforeStart(BeforeStartEventArgs beforeStartArgs)
        {
        }

        private void Provider_ContentPlayerAfterStart(object sender, AfterStartEventArgs e)
        {
            HandleContentPlayerAfterStart(e);
        }

        protected virtual void HandleContentPlayerAfterStart(AfterStartEventArgs startArgs)
        {
        }

        #region | IDisposable |

        /// <summary>
        /// True, once <see cref="Dispose(bool)"/> has run.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~ContentSyncer()
        {
            // Passes false so that no other managed object is touched during finalization.
            Dispose(false);
        }


        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization after cleanup, so the finalizer never runs for an explicitly
            // disposed object.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Implementation of dispose logic.
        /// </summary>
        /// <param name="disposing">True, if called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes a repeated Dispose call, or a later finalizer run, a no-op.
            if (IsDisposed) { return; } // Disposed already.

            if (disposing)
            {
                // Unsubscribes only on the explicit path, because a finalizer must not touch other
                // managed objects that may already be finalized.
                Provider.ContentPlayerChanged -= Provider_ContentPlayerChanged;
                Provider.ContentPlayerBeforeStart -= Provider_ContentPlayerBeforeStart;
                Provider.ContentPlayerAfterStart -= Provider_ContentPlayerAfterStart;
            }

            IsDisposed = true;
        }

        #endregion // IDisposable
    }
}
