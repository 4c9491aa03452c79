/*
 * Feeds frames from a list of image files into one WriteableBitmap, using a small ring of
 * ImageSequenceFrame buffers that a background ImageSequenceFrameLoader fills. The constructor
 * queues loads for up to five buffers. AdvanceFrame moves around the ring and gives the buffer
 * just left back to the loader with the next file in order, and TryGetCurrentFrame copies the
 * current buffer into the shared bitmap. Nothing is shown until every buffer has loaded once, and
 * a pass is counted each time the current buffer holds the last file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class ImageSequenceFrameHandler : IDisposable, IAnimatedFrameHandler
    {
        protected string[] _files;
        /// <summary>
        /// Index of the next file to give to a buffer; it wraps to 0 after the last file, so the
        /// sequence loops.
        /// </summary>
        protected int _fileIndex;

        protected readonly ImageSequenceFrame[] _frames;
        private int _frameIndex;
        protected readonly WriteableBitmap _bitmap;

        protected readonly ImageSequenceFrameLoader _loader;

        public int FrameWidth { get; protected set; }
        public int FrameHeight { get; protected set; }

        public int MaxPlayCount { get; set; }
        public int CurrPlayCount { get; private set; }
        
        public bool IsComplete { get; private set; }

        protected bool _isInitializing = true;

        public ImageSequenceFrameHandler(IEnumerable<string> files, int width, int height)
        {
            if (files == null)
                throw new ArgumentNullException(nameof(files));

            _files = files.ToArray();

            FrameWidth = width;
            FrameHeight = height;

            if (_files.Length == 0)
                throw new ArgumentException("ImageSequenceFrameHandler: files was empty.");

            // Bgra32 at 96 DPI, so pixel size equals device-independent size; the buffers use the
            // same width and height so their pixels can be copied straight into this back buffer.
            _bitmap = new WriteableBitmap(
                width, height, 96, 96,
                PixelFormats.Bgra32, null);

            // Example: with 12 files, five buffers start with files 0-4. With 3 files, only three
            // buffers exist, so each buffer is offered the same index it already holds and
            // BeginLoad skips the reload.
            _frames = new ImageSequenceFrame[Math.Min(_files.Length, 5)];
            for (int i = 0; i < _frames.Length; i++)
            {
                _frames[i] = new ImageSequenceFrame(width, height);
            }
            
            _loader = new ImageSequenceFrameLoader();

            foreach (var frame in _frames)
            {
                LoadFrameImage(frame);
            }
        }

        protected virtual void LoadFrameImage(ImageSequenceFrame frame)
        {
            var fileIndex = _fileIndex;
            var file = _files[_fileIndex];
            _fileIndex = (_fileIndex + 1) % _files.Length;

            // BeginLoad refuses a buffer that is still loading or already holds this index;
            // _fileIndex advances anyway, so a refused busy buffer skips that file.
            if (frame.BeginLoad(fileIndex, file))
                _loader.EnqueueTask(frame);
        }

        public bool TryGetCurrentFrame(out ImageSource image)
        {
            image = null;

            // Shows nothing until AdvanceFrame has seen every buffer load once.
            if (_isInitializing)
                return false;

            // CopyIfDirty also returns true when this buffer's image was already copied, in which
            // case the bitmap still holds that frame.
            var assigned = _frames[_frameIndex].CopyIfDirty(_bitmap);
            if (assigned)
            {
                image = _bitmap;
            }

            return assigned;
        }

        /// <summary>
        /// Example with 12 files: the first call only marks the ring ready and shows buffer 0 (file
        /// 0); the next call reloads buffer 0 with file 5 and shows buffer 1 (file 1). With a
        /// single buffer nothing is reloaded, because the condition below needs more than one.
        /// </summary>
        public bool AdvanceFrame()
        {
            if (IsComplete)
                return false;

            bool isFirstFrame = false;

            // wait for all frames to be ready once
            if (_isInitializing)
            {
                if (_frames.Any(f => !f.CanRender))
                {
                    return false;
                }
                _isInitializing = false;
                isFirstFrame = true;
                 _frameIndex = 0;
            }

            if (
                !isFirstFrame && // don't update next frame when we're initializing, since we're reloading all right now
                _frames.Length > 1)
            {
                var frame = _frames[_frameIndex];
                _frameIndex = (_frameIndex + 1) % _frames.Length;
                LoadFrameImage(frame);
            }

            var current = _frames[_frameIndex];

            // Index is set when BeginLoad starts, so a pass counts even if the last file has not
            // finished loading; with MaxPlayCount at zero or below, IsComplete never becomes true.
            if (current.Index >= _files.Length - 1)
            {
                CurrPlayCount++;

                if (MaxPlayCount > 0 && CurrPlayCount >= MaxPlayCount)
                {
                    IsComplete = true;
                }
            }

            return current.CanRender;
        }


        #region IDisposable

        public bool IsDisposed { get; private set; }

        ~ImageSequenceFrameHandler()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The loader is disposed before the buffers, so its worker is asked to stop first; a
        /// finalizer call skips both and only marks the handler disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            if (disposing)
            {
                _loader.Dispose();

                for (int i = 0; i < _frames.Length; i++)
                {
                    _frames[i].Dispose();
                }
            }

            IsDisposed = true;
        }

        #endregion IDisposable
    }
}
