/*
 * Fills a popup list from a directory instead of fixed addresses. The behavior's path is requested
 * as a cached file list, and each allowed file becomes a button captioned with its name without
 * extension. Clicking a button plays that file in a target region. Paths and captions are kept in
 * parallel lists, so a button index maps straight to a path, and the cached document is held until
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using Signage.Playlists;
using Signage.Regions;

namespace Signage.Performers
{
    class PopupDirectoryListPerformer : PopupListPerformer
    {
        private CachedDocument _cachedDoc;
        private List<string> _paths = new List<string>();

        public PopupDirectoryListPerformer(IPlayer hostPlayer, PopupDirectoryListClickBehavior behavior, PlayReason reason)
            : base(hostPlayer, behavior, reason)
        {
        }
        #region UI / logic separation
        /// <summary>
        /// Given the file path, should our kiosk make it available to the user?
        /// </summary>
        protected virtual bool IsFileAllowed(string path)
        {
            // Case-insensitive match on the file name, so "Thumbs.db" in any casing is hidden and
            // every other file is allowed; subclasses can override this to filter further.
            return string.Compare(Path.GetFileName(path), "thumbs.db", true) != 0;
        }
        #endregion

        #region PopupListPerformer implementation
        protected override void RetrieveButtonCaptionsAsync()
        {
            // Clearing the paths first makes clicks do nothing until the new list arrives.
            _paths = null;
            var beh = (PopupDirectoryListClickBehavior)Behavior;
            var url = new DynamicUrl(beh.Path);
            Settings.DownloadService
            .RequestCachedDocument(url, HostPlayer.Context, StrategyInfo.FileList, beh.UpdateInterval)
            .RetrieveOnceAsync(RetrievedFileList);
        }

        private void RetrievedFileList(CachedDocument doc, Exception error)
        {
            // Results that arrive after disposal are dropped without storing the document.
            if (IsDisposed)
                return;

            _cachedDoc = doc;

            var paths = ((FileListStrategy)doc.Strategy).Paths();
            // A missing list yields no captions; once the background is also handled, the base
            // class finishes and disposes the popup instead of showing it.
            if (paths == null)
                _buttonCaptions = new List<string>();
            else
            {
                var _paths = new List<string>();
                var captions = new List<string>();
                foreach (var path in paths)
                {
                    if (IsFileAllowed(path))
                    {
                        _paths.Add(path);
                        var caption = Path.GetFileNameWithoutExtension(path);
                        captions.Add(caption);
                    }
                }
                // Both lists are assigned only after filtering, so each caption keeps the same
                // index as its path.
                this._paths = _paths;
                this._buttonCaptions = captions;
            }

            OnButtonCaptionsRetrieved();
        }

        public override void HandleItemClick(int index)
        {
            // Clicks do nothing while the list is still loading or when the host is not a region
            // player.
            if (_paths != null && HostPlayer is RegionPlayer)
            {
                var path = _paths[index];
                var beh = (PopupDirectoryListClickBehavior)Behavior;
                // An empty region id becomes Guid.Empty; a non-empty id must be a valid GUID, or
                // the Guid constructor throws.
                var regionId = string.IsNullOrEmpty(beh.RegionId) ? Guid.Empty : new Guid(beh.RegionId);
                var regionPlayer = HostTemplatePlayer.RegionPlayerByRegionId(regionId);
                PlayFile(regionPlayer, path);
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Releases the cached file list, then lets the base class release the background image and
        /// the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CachedDocument cachedDoc = _cachedDoc;
            _cachedDoc = null;
            cachedDoc?.Release();

            base.Dispose(disposing);
        }
        #endregion
    }
}
