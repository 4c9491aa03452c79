/*
 * Downloads one image from a dynamic URL described by a DownloadImageMessage and hands it back on
 * the UI dispatcher. Execute posts a status message and starts the asynchronous download. On
 * completion the stream is converted to a cached image at the requested size. A fatal error or a
 * failed conversion goes through HandleError, which clears the status, passes null to the Setter,
 * queues an error notification and disposes the downloader. All messages go through the default
 * strong-reference messenger under the given token.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using Signage;
using System.Windows.Threading;
using ZalvaTro.Base;

namespace ContentManager.UI.Wpf
{
    public class DynamicUrlImageDownloader
    {
        private readonly DynamicUrlDownloader _downloader;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Pairs the start status with the clearing status for this single download.
        /// </summary>
        private readonly Guid _uniqueId = Guid.NewGuid();
        private readonly Guid _messageToken;
        private readonly DownloadImageMessage _message;

        public DynamicUrlImageDownloader(DownloadImageMessage message, Dispatcher dispatcher, Guid messageToken)
        {
            _message = message ?? throw new ArgumentNullException(nameof(message));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _messageToken = messageToken;
            _downloader = new DynamicUrlDownloader(DynamicUrlUtil.GetResolved(_message.Url, _message.Context),
                _message.Context, Signage.Settings.DownloadService);
            // Handlers are attached in the constructor, before Execute can start the download.
            _downloader.Completed += Downloader_Completed;
            _downloader.FatalError += Downloader_FatalError;
        }

        public void Execute()
        {
            Messenger.Send(new StatusMessage(_uniqueId, _message.StatusMessage), _messageToken);
            _downloader.PerformAsyncExecution();
        }

        private void Downloader_Completed(object sender, ContentManager.Util.FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            try
            {
                // A conversion exception skips the Dispose below; HandleError disposes instead.
                var image = ImageStrategy.CreateConverter().Convert(e.Value.Stream, _message.DesiredSize);
                Set(image);
                _downloader.Dispose();
            }
            catch (Exception ex)
            {
                Logging.Logger.Info($"Error converting {_message.ImageName} image: {_downloader.DynamicUrl}", ex);
                HandleError();
            }
        }

        private void Downloader_FatalError(object sender, ContentManager.Util.FieldEventArgs<DynamicUrlDownloadException> e)
        {
            var ex = e.Value;
            Logging.Logger.Info($"Error downloading {_message.ImageName} image: {ex.Message}");
            HandleError();
        }

        private void Set(ICachedImage image)
        {
            Messenger.Send(new StatusMessage(_uniqueId), _messageToken);
            // Invoke blocks the download callback until the setter has run on the dispatcher
            // thread. The error notification in HandleError uses BeginInvoke and is only queued.
            _dispatcher.Invoke(() => { _message.Setter(image); });
        }

        private void HandleError()
        {
            Set(null);
            _dispatcher.BeginInvoke(() =>
            {
                Messenger.Send(new NotificationMessage<bool>(true, "An error occurred downloading the " + _message.ImageName + " image."), _messageToken);
            });
            _downloader.Dispose();
        }

        private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;
    }
}
