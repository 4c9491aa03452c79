/*
 * Says which loading strategy a cached-document request needs and, for images, an optional target
 * size, and builds the matching BaseStrategy. Each fixed StrategyType maps to one strategy class.
 * Any defers the choice to the MIME type and extension in StrategyDetails and falls back to
 * FileStrategy. CreateStrategy picks the route, then InitializeStrategy passes the desired size to
 * an ImageStrategy. Matches compares two instances by type, where Any on the receiver accepts
 * every type, and then by desired size.
 */
namespace ZalvaTro.Download.Cache
{
    using System;
    using System.Linq;
    using ContentManager.DataModel;
    using ZalvaTro.Base;

    public class StrategyInfo
    {
        /// <summary>
        /// Each of these properties builds a new instance on every read, so callers never share or
        /// alter a common object.
        /// </summary>
        public static StrategyInfo Any => new(StrategyType.Any);
        public static StrategyInfo AnyWithSize(SizeI? desiredSize) => new StrategyInfo(StrategyType.Any, desiredSize);
        public static StrategyInfo App => new(StrategyType.App);
        public static StrategyInfo AppConfiguration => new(StrategyType.AppConfiguration);
        public static StrategyInfo Content => new(StrategyType.Content);
        public static StrategyInfo FileList => new(StrategyType.FileList);
        public static StrategyInfo File => new(StrategyType.File);
        public static StrategyInfo HtmlApp => new(StrategyType.HtmlApp);
        public static StrategyInfo Image => new(StrategyType.Image);
        public static StrategyInfo LiveData => new(StrategyType.LiveData);
        public static StrategyInfo Text => new(StrategyType.Text);
        public static StrategyInfo Xml => new(StrategyType.Xml);

        private readonly StrategyType _strategyType;

        private StrategyInfo(StrategyType strategyType, SizeI? desiredSize = null)
        {
            this._strategyType = strategyType;
            this.DesiredSize = desiredSize;
        }

        public bool AllowAny => this._strategyType == StrategyType.Any;
        public SizeI? DesiredSize { get; }

        /// <summary>
        /// details is read only when AllowAny is true; for a fixed type it is ignored and may be
        /// null.
        /// </summary>
        public BaseStrategy CreateStrategy(StrategyDetails details)
        {
            var strategy = this.AllowAny ? CreateStrategyFromDetails(details) : this.CreateStrategyFromStrategyType();
            this.InitializeStrategy(strategy);
            return strategy;
        }

        /// <summary>
        /// The checks run in order and the first hit wins, so an extension match beats the MIME
        /// type.
        /// </summary>
        private static BaseStrategy CreateStrategyFromDetails(StrategyDetails details)
        {
            if (ImageSequenceStrategy.IsFileExtensionImageSequence(details.Extension)) return new ImageSequenceStrategy();

            // APNG is caught here, ahead of the MIME lookup, so it gets FileStrategy and never
            // ImageStrategy.
            if (ImageSequenceStrategy.IsFileExtensionApng(details.Extension)) return new FileStrategy();

            var type = ContentDescriptor.TypeFromMimeType(details.MimeType);
            // The extension is consulted only when the MIME type maps to no type and the extension
            // is not empty.
            if (type == null && !string.IsNullOrEmpty(details.Extension)) type = ContentDescriptor.TypeFromFileExtension(details.Extension);

            if (type == typeof(EventListContent) || type == typeof(ChartContent)) return new LiveDataStrategy();

            if (type == typeof(ImageContent)) return new ImageStrategy();

            if (type == typeof(HtmlAppContent)) return new HtmlAppStrategy();

            if (type == typeof(TextContent)) return new TextStrategy();

            if (type == typeof(SyndicatedContent) || type == typeof(YahooWeatherContent)) return new XmlStrategy();

            if (new[] { typeof(VideoContent), typeof(FlashContent), typeof(DocumentContent), typeof(ExcelContent), typeof(ImageContent), typeof(PowerPointContent), typeof(PdfContent), typeof(HtmlContent), typeof(VirtualEarthContent) }.Contains(type))
                return new FileStrategy();

            // Any type that is not listed, including an unknown one, ends up here with a warning.
            Logging.Logger.WarnFormat("Strategy could not be determined from MIME type \"{0}\" or extension \"{1}\". Using file strategy as default.", details.MimeType, details.Extension);
            return new FileStrategy();
        }

        private BaseStrategy CreateStrategyFromStrategyType()
        {
            switch (this._strategyType)
            {
                // Not reached through CreateStrategy, because an Any instance takes the details
                // route instead.
                case StrategyType.Any:
                    throw new ArgumentException("Cannot create strategy from StrategyType.Any.");
                case StrategyType.App:
                    return new AppStrategy();
                case StrategyType.AppConfiguration:
                    return new AppConfigurationStrategy();
                case StrategyType.HtmlApp:
                    return new HtmlAppStrategy();
                case StrategyType.Content:
                    return new ContentStrategy();
                case StrategyType.FileList:
                    return new FileListStrategy();
                case StrategyType.File:
                    return new FileStrategy();
                case StrategyType.Image:
                    return new ImageStrategy();
                case StrategyType.LiveData:
                    return new LiveDataStrategy();
                case StrategyType.Text:
                    return new TextStrategy();
                case StrategyType.Xml:
                    return new XmlStrategy();
                default:
                    throw new ArgumentException($"Unknown {nameof(StrategyType)} value: \"{this._strategyType}\".");
            }
        }

        /// <summary>
        /// DesiredSize only affects an ImageStrategy, whether it came from the type Image or from
        /// Any resolving to an image; other strategies ignore the size.
        /// </summary>
        private void InitializeStrategy(BaseStrategy strategy)
        {
            if (strategy is ImageStrategy imageStrategy)
            {
                imageStrategy.DesiredSize = this.DesiredSize;
            }
        }

        /// <summary>
        /// Every Any instance hashes the same, and DesiredSize is left out of the hash, so
        /// instances that differ only in size share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return this.AllowAny
                ? this.AllowAny.GetHashCode()
                : this._strategyType.GetHashCode();
        }

        public override string ToString()
        {
            return $"Strategy type: {this._strategyType}. Allow any: {this.AllowAny}. Desired size: {this.DesiredSize?.ToString() ?? "<none>"}.";
        }

        /// <summary>
        /// Not symmetric. For example, Any.Matches(Image) is true, but Image.Matches(Any) is false
        /// because the types differ and the receiver is not Any.
        /// </summary>
        public bool Matches(StrategyInfo strategyInfo)
        {
            if (strategyInfo == null) throw new ArgumentNullException(nameof(strategyInfo));
            if (!this.AllowAny && this._strategyType != strategyInfo._strategyType) return false;
            var a = this.DesiredSize;
            var b = strategyInfo.DesiredSize;
            // Sizes must both be absent or both equal. AnyWithSize(100x50).Matches(Image) is false
            // because only one side has a size.
            return a.HasValue != b.HasValue ? false : !a.HasValue || a.Value == b.Value;
        }
    }
}
