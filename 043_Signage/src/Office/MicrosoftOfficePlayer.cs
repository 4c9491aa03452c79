/*
 * Plays an Office document by retrieving it as a file asset and starting playback once its local
 * path is known. HandlePlayRequested creates the assets and returns Wait. The FileRetrieved
 * handler is attached in HandleAssetsChanged and detached in HandleAssetsChanging. It passes the
 * path to StartPlayer on the control's own thread, which stores DocumentPath and then calls Start.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using Signage.Assets;
using Signage.Contents;

namespace Signage.Office
{
    public class MicrosoftOfficePlayer : ContentPlayer
    {
        public MicrosoftOfficePlayer(Content content, InitialState state) : base(content, state)
        {
        }

        private FileBasedAssets TypedAssets => (FileBasedAssets)Assets;

        protected override PlayRequestResult HandlePlayRequested()
        {
            // SetAssets must come first because TypedAssets reads Assets; otherwise RetrieveAsync
            // would run on the previous object.
            SetAssets(new FileBasedAssets(Content, Context));
            TypedAssets.RetrieveAsync(Arguments);
            return PlayRequestResult.Wait;
        }

        protected override void HandleAssetsChanging()
        {
            // Detaching from the outgoing assets keeps a late retrieval on the old object from
            // starting this player.
            if (TypedAssets != null)
                TypedAssets.FileRetrieved -= TypedAssets_FileRetrieved;
            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.CanDirectlyAccessUri = false;
                TypedAssets.FileRetrieved += TypedAssets_FileRetrieved;
            }
            base.HandleAssetsChanged();
        }

        private void TypedAssets_FileRetrieved(object sender, FieldEventArgs<FileBasedAssetsInfo> e)
        {
            if (IsDisposed)
                return;
            HandleDocumentRetrieved(e.Value);
        }

        protected virtual void HandleDocumentRetrieved(FileBasedAssetsInfo fileInfo)
        {
            string path = fileInfo.Path;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(StartPlayer), path);
                return;
            }

            StartPlayer(path);
        }

        protected void StartPlayer(string path)
        {
            // This is checked again because a BeginInvoke callback can run after the player was
            // disposed.
            if (IsDisposed)
                return;

            DocumentPath = path;
            Start();
        }

        public string DocumentPath { get; private set; }

        #region PowerPoint

        /// <summary>
        /// True only when the dynamic URL is a file whose extension is .xps in any letter case.
        /// </summary>
        public bool IsContentXps =>
            ZalvaTro.Download.DynamicUrlUtil.IsFile(Content.DynamicUrl, Context) &&
                ".xps".Equals(Path.GetExtension(Content.DynamicUrl.Path), StringComparison.OrdinalIgnoreCase);

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            base.Dispose(disposing);
        }
    }
}
