/*
 * Decodes an APNG or plain PNG file and composites its frames, one at a time, into a small ring of
 * canvas-sized bitmaps, so the caller can show the latest one as CurrentRenderedFrame. The
 * constructor loads the file, builds the frame list and decides a RAM caching flag for the frames.
 * Update is then called with the time since the previous call: it keeps the remainder of the
 * current frame's delay and calls RenderFrame when that delay has passed. RenderFrame applies the
 * last frame's dispose op to a copy of the last output, then draws the next frame onto it. The
 * first Update fills in Width and Height, which RenderFrame needs when it first allocates its
 * bitmaps.
 */
using LibAPNG;

using static Logging;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalvaTro.PlayerViewWpf.Controls;

public class APNGHelper : IDisposable
{
    #region Private fields

    /// <summary>
    /// Holds only frames with non-zero width and height; its count becomes TotalFrames and the
    /// modulus for the frame index.
    /// </summary>
    private List<APNGFrame> _FrameList = new List<APNGFrame>();
    /// <summary>
    /// The latest composited canvas; RenderFrame copies from it before drawing the next frame, then
    /// points it at the target just drawn.
    /// </summary>
    private WriteableBitmap _RenderedTexture;
    private const int TOTAL_RENDER_TARGETS = 4;
    /// <summary>
    /// Output buffers used in turn, so a new frame is drawn into a different bitmap from the one
    /// just handed out as CurrentRenderedFrame.
    /// </summary>
    private WriteableBitmap[] _RenderTargets;
    /// <summary>
    /// Slot the next render writes to, advanced modulo TOTAL_RENDER_TARGETS.
    /// </summary>
    private int _RenderTargetIndex;
    private WriteableBitmap _ErasingTexture;
    /// <summary>
    /// Time accumulated towards the current frame's delay; any excess carries into the next frame.
    /// </summary>
    private TimeSpan _alreadyWaitTime = TimeSpan.Zero;
    /// <summary>
    /// -1 until the first render, then the index of the frame last drawn.
    /// </summary>
    private int _ApngFrameIndex = -1;
    private APNGFrame _BaseFrame;
    private readonly bool _IsSimplePNG;
    private int _MaxCacheableImageSize;
    private bool _IsCachedInRam;
    private WriteableBitmap _CurrentRenderedFrame;
    private bool _Disposed;

    #endregion

    #region Ctor and Dtor

    public APNGHelper(string pngFile, int maxCacheableImageSize = 100000000)
    {
        var apngFile = new APNG(pngFile, true);
        IsDone = false;
        _MaxCacheableImageSize = maxCacheableImageSize;

        // The default image seeds the canvas: it is alpha-blitted onto a new Pbgra32 bitmap of its
        // own size, and that bitmap is what the first dispose step copies from.
        _BaseFrame = new APNGFrame(apngFile.DefaultImage, true);
        if (_BaseFrame != null && _BaseFrame.FrameTexture != null)
        {
            var rct = new Rect(0, 0, _BaseFrame.FrameTexture.Width,
                _BaseFrame.FrameTexture.Height);
            _RenderedTexture = new WriteableBitmap(
                (int)rct.Width, (int)rct.Height, 96, 96, PixelFormats.Pbgra32, null);

            using (_RenderedTexture.GetBitmapContext())
            {
                _RenderedTexture.Blit(rct, _BaseFrame.FrameTexture, rct,
                    WriteableBitmapExtensions.BlendMode.Alpha);
            }
        }

        // A default image without a texture leaves nothing to draw, so the helper is marked bad,
        // TotalFrames stays 0 and Update returns false from then on.
        if (_RenderedTexture == null)
        {
            _IsSimplePNG = true;
            BadImageFormat = true;
            return;
        }

        _IsSimplePNG = apngFile.IsSimplePNG;

        if (_IsSimplePNG)
        {
            _FrameList.Add(_BaseFrame);
            TotalFrames = 1;
            // A plain PNG is drawn once here, which also sets Width and Height.
            Update(new TimeSpan(0));
        }
        else
        {
            // A PlayTotal of zero makes the animation loop without end, because Update only stops
            // when PlayTotal is non-zero.
            PlayTotal = (int)apngFile.acTLChunk.NumPlays;

            // Estimates decoded size at 4 bytes per pixel over all frames, computed in long so
            // large files do not overflow int. For example, 500 x 500 x 4 x 100 frames is exactly
            // 100,000,000, which is not below the default limit, so that file is not flagged. The
            // flag is passed to each APNGFrame.
            if ((long)_BaseFrame.Width * _BaseFrame.Height * 4 * apngFile.Frames.Length <
                _MaxCacheableImageSize)
            {
                _IsCachedInRam = true;
            }

            foreach (var frame in apngFile.Frames)
            {
                var apngFrame = new APNGFrame(frame, _IsCachedInRam);
                // Empty frames are dropped, so TotalFrames can be smaller than the file's frame
                // count.
                if (apngFrame.Width > 0 && apngFrame.Height > 0)
                    _FrameList.Add(apngFrame);
            }
        }

        TotalFrames = _FrameList.Count;
        apngFile.Dispose();
    }

    public WriteableBitmap CurrentRenderedFrame
    {
        get => _CurrentRenderedFrame;
        private set => _CurrentRenderedFrame = value;
    }

    #endregion

    #region Properties

    public int Width { get; private set; }
    public int Height { get; private set; }
    public int TotalFrames { get; private set; }
    public int CurrentFrameIndex => _ApngFrameIndex;
    public int PlayTotal { get; private set; }
    public int PlayCount { get; private set; }
    public bool IsDone { get; private set; }

    public bool BadImageFormat { get; protected set; }

    #endregion

    #region Public methods

    public void ResetPlays()
    {
        PlayCount = 0;
    }

    /// <summary>
    /// Returns true when a new frame was rendered, so the caller knows to redraw; elapsed is the
    /// time since the previous call.
    /// </summary>
    public Boolean Update(TimeSpan elapsed)
    {
        if (BadImageFormat)
        {
            //Failure
            return false;
        }

        // The sizes come from the default image and must be known before RenderFrame allocates its
        // targets.
        if (Width == 0 || Height == 0)
        {
            Width = _BaseFrame.Width;
            Height = _BaseFrame.Height;
        }

        if (_IsSimplePNG)
        {
            if (CurrentRenderedFrame == null)
            {
                RenderFrame(); // render only once

                return true;
            }

            return false;
        }

        // The first call on an animation draws frame 0 at once, then goes on to count this call's
        // elapsed time against frame 0's delay.
        if (CurrentFrameIndex == -1)
        {
            RenderFrame();
            CurrentRenderedFrame = _RenderedTexture;
        }

        if (_IsSimplePNG)
        {
            return false;
        }

        // Once the play limit is reached, every call redraws the last frame. The index is set one
        // before it because RenderFrame increments before drawing. For example, with 5 frames it
        // is set to 3, frame 3's dispose op is applied, and frame 4 is drawn.
        if (PlayTotal != 0 && PlayCount >= PlayTotal)
        {
            //need to stop at last frame
            if (_FrameList.Count > 1)
            {
                _ApngFrameIndex = _FrameList.Count - 2;
            }
            else
            {
                _ApngFrameIndex = 0;
            }

            RenderFrame();
            _alreadyWaitTime = TimeSpan.Zero;

            return true;
        }

        var currentDelay = _FrameList[_ApngFrameIndex].DelayTime;
        // At most one frame advances per call. For example, with a 100 ms delay, 70 ms already
        // waited and 50 ms elapsed, the next frame is drawn and 20 ms carries over.
        if (_alreadyWaitTime + elapsed >= currentDelay)
        {
            RenderFrame();
            _alreadyWaitTime = _alreadyWaitTime + elapsed -
                               currentDelay;
            // A play is counted when the frame just drawn is the last one.
            if (_ApngFrameIndex == _FrameList.Count - 1)
            {
                PlayCount++;
            }

            return true;
        }

        _alreadyWaitTime += elapsed;

        return false;
    }

    /// <summary>
    /// Renders a frame to a texture.
    /// By default the frame index is incremented after the call of this method.
    /// </summary>
    private void RenderFrame()
    {
        try
        {
            // Targets are allocated lazily at Width x Height, so Update must have set the size
            // first.
            if (_RenderTargets == null)
            {
                _RenderTargets = new WriteableBitmap[TOTAL_RENDER_TARGETS];
                for (int i = 0; i < TOTAL_RENDER_TARGETS; ++i)
                {
                    _RenderTargets[i] = new WriteableBitmap(Width, Height, 96, 96,
                        PixelFormats.Pbgra32, null);
                }
            }

            if (_ErasingTexture == null)
            {
                _ErasingTexture = new WriteableBitmap(Width, Height, 96, 96,
                    PixelFormats.Pbgra32, null);
                // An all-zero canvas-sized texture is copied, unscaled, over a frame's area to clear
                // it for the background dispose op.
                byte[] clearColour = new byte[4];

                _ErasingTexture.Lock();
                _ErasingTexture.WritePixels(new Int32Rect(0, 0, 1, 1), clearColour, 4, 0);
                _ErasingTexture.Unlock();
            }

            // This is the target written by this call; the dispose step below fills it from the
            // last output, so earlier outputs in the ring keep their contents.
            var currentRenderTexture = _RenderTargets[_RenderTargetIndex];

            APNGFrame currentFrame;
            // The dispose op belongs to the frame drawn last time, applied before the next frame
            // is drawn. On the first call there is no such frame, so the newly allocated target is
            // drawn onto as it is.
            if (_ApngFrameIndex != -1)
            {
                currentFrame = _FrameList[_ApngFrameIndex];

                switch (currentFrame.DisposeOp)
                {
                    case DisposeOps.APNGDisposeOpNone:
                        //dont clear
                        using (currentRenderTexture.GetBitmapContext())
                        {
                            currentRenderTexture.Blit(
                                new Rect(0, 0, Width, Height), _RenderedTexture,
                                new Rect(0, 0, Width, Height),
                                WriteableBitmapExtensions.BlendMode.None);
                        }

                        break;
                    case DisposeOps.APNGDisposeOpBackground:
                        //clear with colour
                        using (currentRenderTexture.GetBitmapContext())
                        {
                            currentRenderTexture.Blit(
                                new Rect(0, 0, Width, Height), _RenderedTexture,
                                new Rect(0, 0, Width, Height),
                                WriteableBitmapExtensions.BlendMode.None);

                            // Clears only the disposed frame's own rectangle, copying from the
                            // blank texture without blending.
                            currentRenderTexture.Blit(
                                new Rect(currentFrame.X, currentFrame.Y,
                                    currentFrame.Width, currentFrame.Height),
                                _ErasingTexture, new Rect(0, 0, currentFrame.Width, currentFrame.Height),
                                WriteableBitmapExtensions.BlendMode.None);
                        }

                        break;
                    case DisposeOps.APNGDisposeOpPrevious:
                        //set back to its prev frame
                        var previousRenderTexture =
                            _RenderTargets[(_RenderTargetIndex + TOTAL_RENDER_TARGETS - 2) %
                                           TOTAL_RENDER_TARGETS];

                        using (currentRenderTexture.GetBitmapContext())
                        {
                            var tmpRect = new Rect(0, 0, currentRenderTexture.Width,
                                currentRenderTexture.Height);

                            currentRenderTexture.Blit(tmpRect, previousRenderTexture,
                                tmpRect, WriteableBitmapExtensions.BlendMode.None);
                        }

                        // Only switch between the buffer when disposing needed
                        _RenderTargetIndex++;
                        // The restored canvas is then copied into the next slot and drawing
                        // continues there, so this case uses up two ring slots in one call.
                        _RenderTargetIndex %= TOTAL_RENDER_TARGETS;
                        var tmpBuffer = currentRenderTexture;
                        currentRenderTexture = _RenderTargets[_RenderTargetIndex];
                        using (currentRenderTexture.GetBitmapContext())
                        {
                            currentRenderTexture.Blit(
                                new Rect(0, 0, Width, Height), tmpBuffer,
                                new Rect(0, 0, Width, Height),
                                WriteableBitmapExtensions.BlendMode.None);
                        }

                        break;
                }
            }

            // Wraps to 0 after the last frame, so the animation loops unless Update holds it on
            // the last frame.
            _ApngFrameIndex++;
            _ApngFrameIndex %= TotalFrames;

            currentFrame = _FrameList[_ApngFrameIndex];
            var frameTexture = currentFrame.FrameTexture;

            switch (currentFrame.BlendOp)
            {
                // Source replaces the frame's whole rectangle, transparent pixels included.
                case BlendOps.APNGBlendOpSource:
                    //clear the area first
                    using (currentRenderTexture.GetBitmapContext())
                    {
                        if (_RenderedTexture == null) _RenderedTexture = _BaseFrame.FrameTexture;

                        currentRenderTexture.Blit(
                            new Rect(currentFrame.X, currentFrame.Y,
                                currentFrame.Width, currentFrame.Height),
                            frameTexture, new Rect(0, 0, currentFrame.Width,
                                currentFrame.Height), WriteableBitmapExtensions.BlendMode.None);
                    }

                    break;
                // Over composites the frame onto whatever the dispose step left in the target.
                case BlendOps.APNGBlendOpOver:
                    //just blend with alpha
                    using (currentRenderTexture.GetBitmapContext())
                    {
                        currentRenderTexture.Blit(
                            new Rect(currentFrame.X, currentFrame.Y,
                                currentFrame.Width, currentFrame.Height), frameTexture,
                            new Rect(0, 0, currentFrame.Width, currentFrame.Height));
                    }

                    break;
            }

            // The drawn target becomes the new last output, and the write index moves on for the
            // next call.
            _RenderedTexture = currentRenderTexture;
            _RenderTargetIndex++;
            _RenderTargetIndex %= TOTAL_RENDER_TARGETS;
        }
        catch (Exception ex)
        {
            // A failed render is logged and not rethrown; CurrentRenderedFrame is still set to
            // whatever _RenderedTexture holds.
            Logger.Error("Exception thrown in ApngHelper Renderframe method", ex);
        }

        CurrentRenderedFrame = _RenderedTexture;
    }

    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeat calls return at once. The first call with disposing true disposes every listed frame
    /// and the base frame and drops the bitmap references.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_Disposed)
        {
            return;
        }

        if (disposing)
        {
            if (_FrameList != null)
            {
                foreach (var frame in _FrameList)
                {
                    frame.Dispose();
                }

                _FrameList?.Clear();
                _FrameList = null;
            }

            _RenderedTexture = null;
            CurrentRenderedFrame = null;
            _ErasingTexture = null;
            _BaseFrame?.Dispose();
            _BaseFrame = null;

            if (_RenderTargets != null)
            {
                for (var i = 0; i < TOTAL_RENDER_TARGETS; ++i)
                {
                    _RenderTargets[i] = null;
                }
            }

            _RenderTargets = null;
        }

        _Disposed = true;
    }

    #endregion
}
