/*
 * Turns an image stream into a frozen WPF ImageSource wrapped as a cached image, using an SVG
 * reader for SVG content and BitmapImage otherwise. Convert loops over decoding, retrying once
 * with color profiles ignored after an ArgumentException and once after asking the download
 * service to shed memory on an OutOfMemoryException, rewinding the stream before each retry.
 * Out-of-memory errors reported through the DecodeFailed event are stored in a field and rethrown
 * after EndInit so that the same handlers see them. Static helpers pull the ImageSource or an
 * ImageBrush back out of a cached document's image strategy, and build a decoder for animation.
 */
namespace ZalvaTro.PlayerViewWpf;

using Base;
using Contracts;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.UtilWpf;
using static Logging;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Path = System.IO.Path;

internal class WpfImageConverter :ICachedImageConverter {
    #region Fields:

    /// <summary>
    /// Set once the out-of-memory retry has been spent in the current Convert call, so a second
    /// out-of-memory ends the loop.
    /// </summary>
    private bool _didReduceMemoryPressure;
    /// <summary>
    /// Starts true for non-seekable streams and is also set after the first ArgumentException; once
    /// true, further ArgumentExceptions are not retried.
    /// </summary>
    private bool _ignoreColorProfile;
    /// <summary>
    /// Set by GetStreamSource during each bitmap decode and passed on to WpfCachedImage; the SVG
    /// path leaves it unchanged.
    /// </summary>
    private bool _maybeAnimatedGif;
    /// <summary>
    /// Holds an OutOfMemoryException seen by DecodeFailed until HandlePossibleOutOfMemoryException
    /// rethrows it.
    /// </summary>
    private OutOfMemoryException _outOfMemoryException;

    #endregion Fields:


    #region Constructors:

    public WpfImageConverter() {
    }

    #endregion Constructors:


    #region Methods - ICachedImageConverter Implementation:

    /// <inheritdoc/>
    public ICachedImage Convert(Stream stream, SizeI? desiredSize) {
        // Retry state lives in instance fields, so each Convert call resets it before the first
        // attempt.
        _didReduceMemoryPressure = false;
        _ignoreColorProfile = !stream.CanSeek;

        ImageSource source = null;
        bool retry;

        do {
            try {
                if (Paths.IsSvg(stream)) {
                    source = CreateSvgImage(stream);
                } else {
                    source = CreateBitmapImage(stream, desiredSize);
                }

                if (source.CanFreeze) {
                    source.Freeze();
                }

                retry = false;
            } catch (ArgumentException ex) {
                retry = HandleArgumentException(ex);
            } catch (OutOfMemoryException ex) {
                retry = HandleOutOfMemoryException(ex);
            } catch (Exception ex) {
                HandleGeneralException(ex);
                retry = false;
            }

            // The failed attempt has consumed the stream, so it is rewound; if seeking fails, the
            // loop ends and source keeps whatever the last attempt assigned, which is null if no
            // attempt succeeded.
            if (retry) {
                try {
                    stream.Seek(0, SeekOrigin.Begin);
                } catch (Exception ex){
                    HandleGeneralException(ex);
                    retry = false;
                }
            }
        } while (retry);

        return new WpfCachedImage(source, _maybeAnimatedGif);
    }

    #endregion Methods - ICachedImageConverter Implementation:


    #region Methods:

    private ImageSource CreateBitmapImage(Stream stream, SizeI? desiredSize) {
        double stream_pixelWidth = 0;
        double stream_pixelHeight = 0;
        double stream_dpiX = 96;
        double stream_dpiY = 96;

        // A first pass reads only pixel size and DPI, with no caching. It needs a seekable stream
        // because it must rewind before the real decode.
        if (desiredSize != null && stream.CanSeek) {
            if (desiredSize.Value.Width > 0 && desiredSize.Value.Height > 0) {
                var infoBitmap = new BitmapImage();
                infoBitmap.BeginInit();

                if (_ignoreColorProfile) {
                    infoBitmap.CreateOptions |= BitmapCreateOptions.IgnoreColorProfile;
                }

                infoBitmap.CacheOption = BitmapCacheOption.None;
                infoBitmap.StreamSource = stream;
                infoBitmap.DecodeFailed += BitmapImage_DecodeFailed;

                infoBitmap.EndInit();

                HandlePossibleOutOfMemoryException();

                stream_pixelWidth = infoBitmap.PixelWidth;
                stream_pixelHeight = infoBitmap.PixelHeight;
                stream_dpiX = infoBitmap.DpiX;
                stream_dpiY = infoBitmap.DpiY;

                stream.Seek(0, SeekOrigin.Begin);
            } else {
                var desc = desiredSize != null ? desiredSize.ToString() : "<null>";

                Logger.ErrorFormat("WpfImageConversion: invalid DesiredSize value: {0}. Ignoring.", desc);
            }
        }

        var newBitmap = new BitmapImage();
        newBitmap.BeginInit();

        if (_ignoreColorProfile) {
            newBitmap.CreateOptions |= BitmapCreateOptions.IgnoreColorProfile;
        }

        // OnLoad caching loads the full image during EndInit, so decode errors surface there or
        // through DecodeFailed.
        newBitmap.CacheOption = BitmapCacheOption.OnLoad;
        newBitmap.StreamSource = GetStreamSource(stream);

        // Only downscales, because a ratio of 1 or more leaves the full size. Example: desired
        // 800x600 from a 1600x1200 stream at 96 dpi gives ratio 800/1600 = 0.5 and a decode size
        // of 800x600; at 192 dpi the DPI factor doubles this to 1600x1200.
        if (desiredSize != null && (stream_pixelWidth > 0 && stream_pixelHeight > 0)) {
            double ratio = 1;

            // The larger desired side decides the ratio, and both decode dimensions use that same
            // ratio.
            if (desiredSize.Value.Height > desiredSize.Value.Width) {
                ratio = desiredSize.Value.Height / stream_pixelHeight;
            } else {
                ratio = desiredSize.Value.Width / stream_pixelWidth;
            }

            if (ratio < 1) {
                newBitmap.DecodePixelWidth = (int)Math.Ceiling(ratio * stream_pixelWidth * stream_dpiX / 96);
                newBitmap.DecodePixelHeight = (int)Math.Ceiling(ratio * stream_pixelHeight * stream_dpiY / 96);
            }
        }

        newBitmap.DecodeFailed += BitmapImage_DecodeFailed;

        newBitmap.EndInit();

        // Rethrows an out-of-memory error recorded by the DecodeFailed handler, so that Convert's
        // catch handles it.
        HandlePossibleOutOfMemoryException();

        return newBitmap;
    }

    /// <summary>
    /// Unsubscribes itself and logs the file name when the source is a FileStream. It stores the
    /// error only if it is an OutOfMemoryException; any other error is logged and clears the field.
    /// </summary>
    private void BitmapImage_DecodeFailed(object sender, ExceptionEventArgs e) {
        var filename = string.Empty;

        if (sender is BitmapImage image) {
            image.DecodeFailed -= BitmapImage_DecodeFailed;

            if (image.StreamSource is FileStream fs) {
                filename = Path.GetFileName(fs.Name);
            }
        }

        Logger.Warn($"{nameof(WpfImageConverter)}: DecodeFailed (filename={filename}).", e.ErrorException);
        _outOfMemoryException = e.ErrorException as OutOfMemoryException;
    }

    private void HandlePossibleOutOfMemoryException() {
        if (_outOfMemoryException != null) {
            var ex = _outOfMemoryException;
            _outOfMemoryException = null;
            throw ex;
        }
    }

    /// <summary>
    /// Reads the SVG into a Drawing wrapped in a DrawingImage; the reader is disposed once Read
    /// returns.
    /// </summary>
    private static ImageSource CreateSvgImage(Stream stream) {
        WpfDrawingSettings xmlReaderSettings = new WpfDrawingSettings();
        xmlReaderSettings.EnsureViewboxSize = true;

        using (FileSvgReader converter = new FileSvgReader(xmlReaderSettings, useFileCulture: false)) {
            return new DrawingImage(converter.Read(stream));
        }
    }

    private Stream GetStreamSource(Stream stream) {
        _maybeAnimatedGif = IsMaybeAnimatedGif(stream);

        // Copy, to prevent WPF from holding a lock on gif files while they are being animated.
        if (_maybeAnimatedGif) {
            var newStream = new MemoryStream();
            stream.CopyTo(newStream);
            newStream.Seek(0, SeekOrigin.Begin);

            return newStream;
        }

        return stream;
    }

    /// <summary>
    /// Only a FileStream whose name ends in .gif counts; other streams, or an exception while
    /// reading the name, give false.
    /// </summary>
    private static bool IsMaybeAnimatedGif(Stream stream) {
        try {
            if (stream is FileStream fs) {
                return ".gif".Equals(Path.GetExtension(fs.Name), StringComparison.OrdinalIgnoreCase);
            }
        } catch { }

        return false;
    }

    /// <summary>
    /// Returns whether to retry. The first ArgumentException switches on IgnoreColorProfile and
    /// retries; a second one gives up.
    /// </summary>
    private bool HandleArgumentException(ArgumentException ex) {
        if (_ignoreColorProfile) {
            return false;
        }

        Logger.Debug("Error creating bitmap. Ignoring color profile.");
        _ignoreColorProfile = true;
        return true;
    }

    /// <summary>
    /// Allows one retry after freeing cache memory; a repeat within the same Convert call is logged
    /// as an error and not retried.
    /// </summary>
    private bool HandleOutOfMemoryException(OutOfMemoryException ex) {
        if (_didReduceMemoryPressure) {
            Logger.Error("Player is out of memory and it didn't help to remove items from cache. It could be due to an invalid image file.", ex);
            return false;
        }

        Logger.Warn("WpfImageConverter.Convert: Player appears to be out of memory. Removing items from cache in an attempt to lower memory usage.", ex);
        ReduceMemoryPressure();
        _didReduceMemoryPressure = true;
        return true;
    }

    private void HandleGeneralException(Exception ex) {
        Logger.Error("Error creating image from stream.", ex);
    }

    /// <summary>
    /// Returns null for a disposed document or a non-image strategy, so callers show no image.
    /// </summary>
    public static ImageSource SourceFrom(CachedDocument cachedImage) {
        if (cachedImage.IsDisposed) {
            return null; // Viser ikke billede når opretning af BitmapImage fejler.
        }

        var strategy = cachedImage.Strategy as ImageStrategy;

        if (strategy == null) {
            Logger.Warn($"{nameof(WpfImageConverter)}.{nameof(SourceFrom)}: cached document strategy is not an {nameof(ImageStrategy)}.");
            return null; // Viser ikke billede når opretning af BitmapImage fejler.
        }
        return SourceFrom(strategy);
    }

    public static ImageSource SourceFrom(ImageStrategy strategy) {
        return strategy?.NativeImage as ImageSource;
    }

    public static ImageBrush BrushFrom(CachedDocument cachedImage) {
        // Unlike SourceFrom, this does not check IsDisposed first.
        if (cachedImage.Strategy is not ImageStrategy strategy) {
            Logger.Warn($"{nameof(WpfImageConverter)}.{nameof(BrushFrom)}: cached document strategy is not an {nameof(ImageStrategy)}.");
            return null; // Viser ikke billede når opretning af BitmapImage fejler.
        }
        return BrushFrom(strategy);
    }

    public static ImageBrush BrushFrom(ImageStrategy strategy) {
        // Failures from building the brush are logged and turned into null.
        try {
            var source = SourceFrom(strategy);
            return source == null ? null : new ImageBrush(source);
        } catch (Exception ex) {
            Logger.Error("Failed to create ImageBrush from source.", ex);
            return null;
        }
    }

    /// <summary>
    /// Prefers the decoder a BitmapFrame already has. For a BitmapImage it builds a new decoder
    /// from its stream or URI with the same create and cache options. Out-of-memory is retried
    /// twice after reducing memory pressure (counter 0, then 1), and the third gives up. Returns
    /// null for other image types or on failure.
    /// </summary>
    internal static BitmapDecoder GetDecoder(BitmapSource image) {
        BitmapDecoder decoder = null;
        var outOfMemoryCounter = 0;
        bool retry = true;

        while (retry) {
            retry = false;

            try {
                decoder = (image as BitmapFrame)?.Decoder;

                if (decoder == null) {
                    if (image is BitmapImage bitmap) {
                        // The lock keeps the rewind and decoder creation on the shared stream
                        // together.
                        lock (bitmap) {
                            if (bitmap.StreamSource != null) {
                                bitmap.StreamSource.Seek(0, SeekOrigin.Begin);
                                decoder = BitmapDecoder.Create(bitmap.StreamSource, bitmap.CreateOptions, bitmap.CacheOption);
                            } else if (bitmap.UriSource != null) {
                                decoder = BitmapDecoder.Create(bitmap.UriSource, bitmap.CreateOptions, bitmap.CacheOption);
                            }
                        }
                    }
                }
            } catch (OutOfMemoryException ex) {
                if (outOfMemoryCounter > 1) {
                    Logger.Error("WpfImageConverter.GetDecoder: Player is out of memory and it didn't help to remove items from cache. It could be due to an invalid image file.", ex);
                    decoder = null; // Returnerer ikke dekoder når initialisering af denne fejler pga mangel på hukommelse.
                } else {
                    Logger.Warn("WpfImageConverter.GetDecoder: Player appears to be out of memory. Removing items from cache in an attempt to lower memory usage.", ex);
                    ReduceMemoryPressure();
                    retry = true;
                    outOfMemoryCounter++;
                }
            } catch (Exception ex) {
                Logger.Error("Unable to decode image. It could be due to an invalid image file.", ex);
                // Returnerer ikke dekoder når initialisering af denne fejler.
                // Viser ikke animation når initialisering af dekoder fail
            }
        }

        return decoder;
    }

    /// <summary>
    /// Does nothing when no download service is configured.
    /// </summary>
    private static void ReduceMemoryPressure() {
        Signage.Settings.DownloadService?.ReduceMemoryPressure();
    }

    #endregion Methods:
}
