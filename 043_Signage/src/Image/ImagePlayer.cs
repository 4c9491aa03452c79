/*
 * Plays image content by fetching the image through its assets and starting only once the first
 * fetch reports back. HTML images start at once with just a URL. Other images begin an async
 * retrieval and wait. Asset change events are queued through BeginInvoke, then either follow a
 * ContentStrategy reference, start playback or raise a CachedImage property change.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.LiveData;
using static Logging;
using Signage.Assets;
using Signage.Contents;
using System;
namespace Signage.Image
{
    public class ImagePlayer : TypedContentPlayer<ImageContent>
    {
        public const string CachedImagePropertyName = "CachedImage";
        /// <summary>
        /// Set to false on the first handled change, which calls Start; later changes raise a
        /// property change instead.
        /// </summary>
        private bool _isFirstRetrieval = true;
        public ImagePlayer(ImageContent content, InitialState state) : base(content, state)
        {
            // Used until arguments, context or a cached document's URL supply an fps value;
            // LoopCount starts at the int default of zero.
            FrameRate = ImageSequenceFrameRate.Fps30;
        }
        private ImagePlayerAssets TypedAssets => (ImagePlayerAssets)Assets;
        protected override PlayRequestResult HandlePlayRequested()
        {
            SetAssets(new ImagePlayerAssets(TypedContent, Context));
            // HTML images skip retrieval: the URL comes from the arguments, falling back to the
            // content's own, and playback starts without waiting.
            if (IsImageUrlHtml)
            {
                var imageUrl = BaseAssets.GetLocationFromArguments(Arguments) ?? TypedContent.DynamicUrl;
                ImageUrl = imageUrl;
                return PlayRequestResult.Start;
            }
            else
            {
                RetrieveImage(Arguments);
                return PlayRequestResult.Wait;
            }
        }
        /// <summary>
        /// Detaches the handler from the outgoing assets so they stop driving this player;
        /// HandleAssetsChanged attaches it to the new ones.
        /// </summary>
        protected override void HandleAssetsChanging()
        {
            if (TypedAssets != null)
            {
                TypedAssets.CachedImageChanged -= TypedAssets_CachedImageChanged;
            }
            base.HandleAssetsChanging();
        }
        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.CachedImageChanged += TypedAssets_CachedImageChanged;
            }
            base.HandleAssetsChanged();
        }
        public CachedDocument CachedImage => TypedAssets?.CachedDocument;
        private void TypedAssets_CachedImageChanged(object sender, EventArgs e)
        {
            // Checked here and again in HandleCachedImageChanged, because the player may be
            // disposed before the queued call runs.
            if (IsDisposed)
            {
                return;
            }
            BeginInvoke(new Action(HandleCachedImageChanged));
        }
        private void HandleCachedImageChanged()
        {
            if (IsDisposed)
            {
                return;
            }
            var cachedDocument = CachedImage;
            // A ContentStrategy document points at other content: instead of starting, a new
            // retrieval is issued for that content's URL, with loop and fps taken from the cached
            // document's URL.
            if (cachedDocument != null && cachedDocument.HasContent && cachedDocument.Strategy is ContentStrategy contentStrategy)
            {
                var content = contentStrategy.RefedContent;
                var decoder = new ImageSequenceDecoder(Context);
                var loopCount = decoder.LoopCountFromUrl(cachedDocument.DynamicUrl);
                var frameRate = decoder.FrameRateFromUrl(cachedDocument.DynamicUrl);
                RetrieveImage(content.DynamicUrl, loopCount, frameRate);
            }
            else
            {
                // Also reached when there is no cached document or it has no content, so the first
                // change starts playback even then.
                StartOrRaiseCachedImageChanged();
            }
        }
        private void StartOrRaiseCachedImageChanged()
        {
            if (_isFirstRetrieval)
            {
                _isFirstRetrieval = false;
                Start();
            }
            else
            {
                InvokePropertyChanged(CachedImagePropertyName);
            }
        }
        public override void SendMessage(QueryContainer arguments)
        {
            base.SendMessage(arguments);
            if (arguments != null && arguments.Pairs.ContainsKey("Url"))
            {
                RetrieveImage(arguments);
            }
        }
        public DynamicUrl ImageUrl { get; private set; }
        public int LoopCount { get; private set; }
        public ImageSequenceFrameRate FrameRate { get; private set; }
        public bool IsImageUrlHtml => TypedContent.IsHtml;
        private void RetrieveImage(QueryContainer arguments)
        {
            var location = BaseAssets.GetLocationFromArguments(arguments) ?? TypedContent.DynamicUrl;
            var decoder = new ImageSequenceDecoder(Context);
            int? loopCount = null;
            ImageSequenceFrameRate? frameRate = null;
            if (arguments != null)
            {
                loopCount = decoder.LoopCountFromArguments(arguments);
                frameRate = decoder.FrameRateFromArguments(arguments);
            }
            // Arguments take priority; context variables fill only the values the arguments did
            // not give, and null arguments use context values alone.
            loopCount ??= decoder.LoopCountFromContext;
            frameRate ??= decoder.FrameRateFromContext;
            RetrieveImage(location, loopCount, frameRate);
        }
        private void RetrieveImage(DynamicUrl location, int? maybeLoopCount, ImageSequenceFrameRate? maybeFrameRate)
        {
            ImageUrl = location;
            // A null leaves the earlier value in place, so a retrieval without loop or fps keeps
            // what a previous one set.
            if (maybeLoopCount != null)
            {
                LoopCount = maybeLoopCount.Value;
            }
            if (maybeFrameRate != null)
            {
                FrameRate = maybeFrameRate.Value;
            }
            // Proportional scaling requests the content's own size; other modes use the host
            // region's runtime size, truncated, e.g. a width of 640.9 becomes 640.
            var proposedSize = TypedContent.ScaleMode == ImageScaleMode.TransformProportionally ? new SizeI(TypedContent.Width, TypedContent.Height) : new SizeI((int)HostRegionPlayer.RuntimeProperties.Width, (int)HostRegionPlayer.RuntimeProperties.Height);
            TypedAssets.RetrieveImageAsync(location, proposedSize);
        }
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
        }
    }
}
