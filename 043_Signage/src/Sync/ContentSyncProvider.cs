using System;
using ContentManager.Util;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Playlists;

namespace Signage.Sync
{
    // Provides context to a content syncer to abstract away content and set player management,
    // and manage operation of content start, thus preserving sync. Provides local resources
    // for the syncer to invoke methods and get notified of content player events, while decoupling
    // a syncer from what it is in sync *with*.
    internal abstract class ContentSyncProvider
    {
        /// <summary>
        /// Raised synchronously on the caller's thread. Syncers subscribe to these events rather
        /// than to the content players themselves.
        /// </summary>
        public event EventHandler<FieldEventArgs<ContentPlayer>> ContentPlayerChanged;

        protected virtual void OnContentPlayerChanged(FieldEventArgs<ContentPlayer> e)
        {
            ContentPlayerChanged?.Invoke(this, e);
        }

        public event EventHandler<BeforeStartEventArgs> ContentPlayerBeforeStart;

        protected virtual void OnContentPlayerBeforeStart(BeforeStartEventArgs e)
        {
            ContentPlayerBeforeStart?.Invoke(this, e);
        }

        public event EventHandler<AfterStartEventArgs> ContentPlayerAfterStart;

        protected virtual void OnContentPlayerAfterStart(AfterStartEventArgs e)
        {
            ContentPlayerAfterStart?.Invoke(this, e);
        }

        /// <summary>
        /// Defaults to active. When this returns false, the follower ignores group messages.
        /// </summary>
        public virtual bool IsActive => true;

        public abstract ContentSetPlayer ContentSetPlayer { get; }

        public abstract string RegionDescription { get; }

        public abstract void PlayScheduledContent(
            ContentManager.DataModel.ScheduledContent sc);

        /// <summary>
        /// Runs the delegate on the provider's thread. The leader uses it to get its timer
        /// callbacks off the thread pool.
        /// </summary>
        public abstract void BeginInvoke(System.Delegate method);
    }
}
