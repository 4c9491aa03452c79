/*
 * A content player that, when asked to play, either starts at once or, if the content has a
 * dynamic URL and it is hosted by a playlist player, first fetches the content's file and answers
 * Wait. The fetch goes through file-based assets, whose FileRetrieved event is wired up in the
 * asset-change hooks. The handler is unhooked from the old assets before the base change and
 * hooked to the new ones after it. When a file arrives, the handler switches to the UI thread if
 * needed, keeps the first path as DocumentPath and calls Start. Disposal is guarded by a lock so
 * the base dispose runs once.
 */
using System;

using ContentManager.DataModel;
using Signage.Assets;
using Signage.Contents;
using Signage.Playlists;

namespace Signage.ScreenFlush
{
    public class ScreenFlushPlayer : ContentPlayer
    {
        bool _isDisposed = false;
        readonly object _lock = new object();

        public ScreenFlushPlayer(
            Content content,
            InitialState state) : base(content, state)
        {
        }

        protected override PlayRequestResult HandlePlayRequested()
        {
            if (IsPreviewing)
            {
                // Previewing caps the content at five seconds, whichever path is taken below.
                OverrideContentDuration(TimeSpan.FromSeconds(5));
            }

            var r = PlayRequestResult.Start;

            var playlistPlayer = HostPlayer as PlaylistPlayer;
            if (!DynamicUrl.IsNullOrEmpty(Content.DynamicUrl) && playlistPlayer != null)
            {
                SetAssets(new FileBasedAssets(Content, Context));
                TypedAssets.RetrieveAsync(Arguments);
                // Wait defers playback; Start is called later from HandleFileRetrieved once the
                // file is on disk.
                r = PlayRequestResult.Wait;
            }

            return r;
        }

        FileBasedAssets TypedAssets => (FileBasedAssets)Assets;

        public string DocumentPath { get; private set; }

        protected override void HandleAssetsChanging()
        {
            if (TypedAssets != null)
            {
                TypedAssets.FileRetrieved -= TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                // Set before subscribing so the new assets are configured before any retrieval is
                // reported.
                TypedAssets.CanDirectlyAccessUri = false;
                TypedAssets.FileRetrieved += TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanged();
        }

        private void TypedAssets_FileRetrieved(
            object sender,
            ContentManager.Util.FieldEventArgs<FileBasedAssetsInfo> e)
        {
            if (IsDisposed) return;

            // The event may be raised off the UI thread; BeginInvoke queues the work on it and
            // returns immediately.
            if (InvokeRequired)
            {
                BeginInvoke(
                    (Action<FileBasedAssetsInfo>)HandleFileRetrieved,
                    new object[] { e.Value });
                return;
            }

            HandleFileRetrieved(e.Value);
        }

        void HandleFileRetrieved(FileBasedAssetsInfo fileInfo)
            // Executed within the context of main UI task (control).
        {
            if (IsDisposed) return;

            var path = fileInfo.Path;
            // Only the first retrieved file starts playback; later retrievals find DocumentPath
            // set and do nothing.
            if (string.IsNullOrEmpty(DocumentPath))
            {
                DocumentPath = path;
                Start();
                return;
            }
        }

        ~ScreenFlushPlayer()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // The lock makes the flag check-and-set atomic, so a finalizer and an explicit Dispose
            // can't both reach base.Dispose.
            lock (_lock)
            {
                if (_isDisposed) return;
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
