using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    // This class is used in conjunction with ImageSequenceFrameHandler and ImageSequenceFrameLoader to create a smooth animation.
    // It seems that updating the WriteableBitmap.BackBuffer from a background thread at a sufficiently fast frame rate is not allowed
    // and leads to flicker, so, we pass it off to the ImageSequenceFrameHandler which only updates the WriteableBitmap.BackBuffer
    // from the UI thread.
    internal class ImageSequenceFrame : IDisposable
    {
        private readonly int _width;
        private readonly int _height;

        private string _path;
        private ImageSequenceFrameState _state;

        private System.Drawing.Bitmap _gdiBitmap;

        private static readonly Duration _lockDuration = System.TimeSpan.FromMilliseconds(34);
        private bool _isDisposed;

        /// <summary>
        /// The size is fixed for the lifetime of the frame; every file decoded into it is loaded at
        /// this pixel size.
        /// </summary>
        public ImageSequenceFrame(int pixelWidth, int pixelHeight)
        {
            _width = pixelWidth;
            _height = pixelHeight;
        }

        public int Width => _width;
        public int Height => _height;
        #region Index

        /// <summary>
        /// -1 means no file has been assigned yet.
        /// </summary>
        private int _index = -1;

        public int Index => _index;

        #endregion Index

        #region CanRender

        public bool CanRender
        {
            get
            {
                lock (_lock)
                {
                    return _state == ImageSequenceFrameState.Loaded;
                }
            }
        }

        #endregion CanRender

        #region Load

        /// <summary>
        /// Runs on the UI thread. Returns true only when the caller should queue a decode; false
        /// means the frame is still decoding or already holds this index.
        /// </summary>
        public bool BeginLoad(int index, string path)
        {
            lock (_lock)
            {
                switch (_state)
                {
                    case ImageSequenceFrameState.Loading:
                        Logging.Logger.Warn(
                            "ImageSequencerFrame.BeginLoad: Already loading. This suggests a missed frame, probably due to a lack of processor power to maintain the requested fps.");
                        return false;
                    case ImageSequenceFrameState.Loaded:
                        if (index == _index)
                        {
                            if (Logging.IsDebugEnabled) Logging.Logger.Debug("ImageSequencerFrame.BeginLoad: Already have file.");
                            return false;
                        }
                        break;
                }

                _index = index;
                _path = path;
                _state = ImageSequenceFrameState.Loading;
                
                return true;
            }
        }

        /// <summary>
        /// Runs on the loader thread. Decoding happens outside the lock so CanRender and
        /// CopyIfDirty on the UI thread are not blocked during file I/O.
        /// </summary>
        public void Load()
        {
            System.Drawing.Bitmap oldGdiBitmap;
            lock (_lock)
            {
                if (IsDisposed) return;

                if (_state != ImageSequenceFrameState.Loading)
                    throw new InvalidOperationException("ImageSequenceFrame.Load: state == " + _state);

                oldGdiBitmap = _gdiBitmap;
                _gdiBitmap = null;
            }
            if (oldGdiBitmap != null)
            {
                oldGdiBitmap.Dispose();
            }

            System.Drawing.Bitmap newGdiBitmap;
            bool succeeded;
            try
            {
                newGdiBitmap = Presentation.LoadGdiBitmap(_path, Width, Height);
                succeeded = true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("ImageSequenceFrame.Load: Error loading from file.", ex);
                newGdiBitmap = null;
                succeeded = false;
            }
            

            lock (_lock)
            {
                // Dispose may have run during decoding; in that case the new bitmap is not stored
                // and is disposed below.
                if (!IsDisposed && _state == ImageSequenceFrameState.Loading)
                {
                    if (succeeded)
                    {
                        _gdiBitmap = newGdiBitmap;
                        newGdiBitmap = null;

                        _state = ImageSequenceFrameState.Loaded;
                    }
                    else
                    {
                        // On a failed decode the frame returns to Idle, so CanRender stays false
                        // and the next BeginLoad can retry.
                        _state = ImageSequenceFrameState.Idle;
                    }
                }
            }

            if (newGdiBitmap != null)
            {
                newGdiBitmap.Dispose();
            }
        }

        public bool CopyIfDirty(WriteableBitmap writeableBitmap)
        {
            System.Drawing.Bitmap gdiBitmap;
            lock (_lock)
            {
                if (_state != ImageSequenceFrameState.Loaded)
                {
                    Logging.Logger.Error("ImageSequenceFrame.CopyIfDirty: state == " + _state);
                    return false;
                }

                gdiBitmap = _gdiBitmap;
                // Ownership of the decoded bitmap moves to this call, so the same pixels are
                // copied only once.
                _gdiBitmap = null;
            }

            // A null bitmap in the Loaded state means this frame was already copied, and the back
            // buffer still shows it.
            if (gdiBitmap == null)
            {
                // nothing to copy: no-op
                return true;
            }

            // The timeout of about one 30 fps frame period keeps the UI thread from stalling. If
            // the lock fails, the bitmap taken above is put back for a later copy, or disposed.
            if (writeableBitmap.TryLock(_lockDuration))
            {
                Presentation.WriteGdiBitmapToWpfBackBuffer(gdiBitmap, 
                    writeableBitmap.BackBuffer);
                writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, _width, _height));
                writeableBitmap.Unlock();

                gdiBitmap.Dispose();
                
                return true;
            }

            Logging.Logger.Warn(
                "ImageSequencerFrame.Write: TryLock failed. This is probably because there is not enough processor power to maintain the requested fps.");
            lock (_lock)
            {
                if (!_isDisposed && _state == ImageSequenceFrameState.Loaded && _gdiBitmap == null)
                {
                    _gdiBitmap = gdiBitmap;
                    gdiBitmap = null;
                }
            }
            if (gdiBitmap != null)
            {
                gdiBitmap.Dispose();
            }
            return false;
        }

        #endregion Load

        #region IDisposable

        private readonly object _lock = new object();

        public bool IsDisposed
        {
            get { lock (_lock) return _isDisposed; }
        }

        ~ImageSequenceFrame()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            System.Drawing.Bitmap oldGdiBitmap = null;
            lock (_lock)
            {
                if (_isDisposed) return;
                // The finalizer path leaves the GDI bitmap alone, since it may already have been
                // finalized.
                if (disposing)
                {
                    // It's ok if the other thread is still using this memory since it will end up being cleaned up next
                    // Next time Dispose is called.
                    oldGdiBitmap = _gdiBitmap;
                    _gdiBitmap = null;
                }
                _isDisposed = true;
            }

            // Do outside the lock so as not to block  use of this object
            // (which now knows it has been disposed, so should not use these members).
            if (oldGdiBitmap != null)
            {
                oldGdiBitmap.Dispose();
            }
        }

        #endregion IDisposable
    }
}
