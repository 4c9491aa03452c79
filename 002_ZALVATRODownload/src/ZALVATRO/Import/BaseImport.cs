using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Security;

namespace ZALVATRO.Import
{
    /// <summary>
    /// A base class for import that handles running the import asynchronously and
    /// applying a specific filter.
    /// </summary>
    /// <remarks>
    /// To support the unit test, reading a stream of data instead of a file can be preferable. The derivative class 
    /// should be additional implemented an easy readable function named 'public IEnumerable{TYPE} Read(Stream stream);'
    /// Additional a second Constructor with a Stream parameter is available to support a unit test.
    /// </remarks>
    public abstract class BaseImport : IDisposable
    {
        /// <summary>
        /// File name that provides the data to import.
        /// </summary>
        protected readonly string _filePath;

        /// <summary>
        /// Contains the progress state.
        /// </summary>
        private int _progress;

        /// <summary>
        /// Contains the state if <see cref="Cancel"/> can be performed.
        /// </summary>
        private bool _canCancel;

        /// <summary>
        /// The file that is used as the provider for the archive.
        /// </summary>
        private Stream? _sourceStream;

        /// <summary>
        /// Zip file to work with.
        /// </summary>
        private ZipArchive? _sourceZipFile;

        /// <summary>
        /// Provide the current state if a cancel request has been issued.
        /// </summary>
        private bool _isCanceled;

        /// <summary>
        /// Provide the current dispose state.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The locking object.
        /// </summary>
        protected readonly object _lock = new();

        /// <summary>
        /// Initialize a new instance of the <see cref="BaseImport"/> class.
        /// </summary>
        /// <param name="filePath">File that provides the data to import.</param>
        public BaseImport(string filePath)
        {
            // Only this constructor sets the path; the Stream constructor leaves it unset, so
            // SourceStream has no file to fall back to if that stream is null.
            _filePath = filePath;
        }

        public BaseImport(Stream stream)
        {
            // A stream given here is used as is, and SourceStream then never opens the file.
            _sourceStream = stream;
        }

        /// <summary>
        /// Occurs when <see cref="Progress"/> changed.
        /// </summary>
        public event EventHandler<FieldEventArgs<int>>? ProgressChanged;

        /// <summary>
        /// Raises the <see cref="ProgressChanged"/> event.
        /// </summary>
        protected virtual void OnProgressChanged(FieldEventArgs<int> e)
        {
            // Raised outside the lock by the Progress setter, so handlers may read Progress or
            // other locked state without deadlocking.
            ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Gets a progress value of the import in percent.
        /// </summary>
        public int Progress
        {
            get
            {
                lock (_lock)
                {
                    return _progress;
                }
            }
            protected set
            {
                lock (_lock)
                {
                    // A repeated value raises no event, so reporting the same percentage on every
                    // step adds no traffic.
                    if (_progress == value)
                    {
                        return;
                    }

                    _progress = value;
                }

                // Raised after the lock is released, because handlers may call back into this
                // object on another thread.
                OnProgressChanged(new(value));
            }
        }

        /// <summary>
        /// Occurs when <see cref="CanCancel"/> changed.
        /// </summary>
        public event EventHandler<FieldEventArgs<bool>>? CanCancelChanged;

        /// <summary>
        /// Raises the <see cref="CanCancelChanged"/> event.
        /// </summary>
        protected virtual void OnCanCancelChanged(FieldEventArgs<bool> e)
        {
            CanCancelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="CheckCancel"/> event.
        /// </summary>
        protected virtual void OnCheckCancel(CancelEventArgs e)
        {
            CheckCancel?.Invoke(this, e);
        }

        /// <summary>
        /// Processes the <paramref name="e"/> <see cref="CancelEventArgs"/>.
        /// </summary>
        /// <param name="e"><see cref="CancelEventArgs"/> arguments.</param>
        /// <returns>The current canceling state.</returns>
        /// <remarks>
        /// This methods is intended for derived classes that use a predefined <see cref="CheckCancel"/> event model.
        /// </remarks>
        protected bool ProcessCancelEventArgs(CancelEventArgs e)
        {
            lock (_lock)
            {
                // Cancellation only latches: a handler leaving Cancel false never clears an
                // earlier cancel.
                if (e.Cancel)
                {
                    _isCanceled = true;
                }

                return _isCanceled;
            }
        }

        private Stream SourceStream
        {
            get 
            {
                lock (_lock)
                {
                    if (_sourceStream == null)
                    {
                        // Opened lazily on first use and kept open until disposal; a missing file
                        // only fails here, not in the constructor.
                        _sourceStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read);
                    }
                    return _sourceStream;
                }
            }
        }

        /// <summary>
        /// Gets a value of the <see cref="SourceZipFile"/> property.
        /// </summary>
        protected ZipArchive SourceZipFile
        {
            get 
            {
                // This check is not under the lock, so two threads reading at once could each
                // build an archive over the same stream.
                if (_sourceZipFile == null)
                {
                    ZipArchive sourceZipFile = new(SourceStream);
                    // Every archive is checked before it is ever handed out; a rejected one is
                    // disposed and never cached, so each later read checks again and throws again.
                    if (ZipUtil.IsZipArchiveValid(sourceZipFile))
                    {
                        _sourceZipFile = sourceZipFile;
                    }
                    else
                    {
                        sourceZipFile.Dispose();
                        throw new SecurityException("Zip archive for sign or app is determined to pose a security threat.");
                    }
                }
                // Never null here: the branch above either assigns the field or throws.
                return _sourceZipFile;
            }
        }

        /// <summary>
        /// Returns the current cancellation pending state.
        /// </summary>
        /// <returns><c>true</c> when the import has been canceled; otherwise <c>false</c>.</returns>
        protected bool IsCancellationPending()
        {
            lock (_lock)
            {
                // Once cancelled, the CheckCancel event is no longer raised, so a cancelled import
                // skips the handler round trip.
                if (_isCanceled)
                {
                    return true;
                }
            }

            // Raised outside the lock so a handler can take its own locks, such as the worker's
            // CancellationPending check, without nesting.
            CancelEventArgs e = new(false);
            OnCheckCancel(e);
            return ProcessCancelEventArgs(e);
        }

        /// <summary>
        /// Occurs when <see cref="IsCancellationPending"/> is called.
        /// </summary>
        /// <remarks>
        /// This event will always being raised when <see cref="IsCancellationPending"/> is called.
        /// </remarks>
        public event CancelEventHandler? CheckCancel;

        /// <summary>
        /// Gets a value indicating the state when cancellation has been requested via <see cref="Cancel"/>.
        /// </summary>
        public bool IsCanceled
        {
            get 
            {
                lock (_lock)
                {
                    return _isCanceled;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating when cancellation via <see cref="Cancel"/> is available.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                lock (_lock)
                {
                    return _canCancel;
                }
            }
            protected set
            {
                lock (_lock)
                {
                    if (_canCancel == value)
                    {
                        return;
                    }

                    _canCancel = value;
                }

                // As with Progress, the change event is raised only on a real change and outside
                // the lock.
                OnCanCancelChanged(new(value));
            }
        }

        /// <summary>
        /// Initializes the cancellation.
        /// </summary>
        /// <remark>
        /// The import should check on each step for a cancellation request and stop importing/exporting immediately.
        /// </remark>
        public void Cancel()
        {
            lock (_lock)
            {
                // Only sets the flag; the import stops when it next calls IsCancellationPending.
                _isCanceled = true;
            }
        }

        /// <summary>
        /// Gets the value that indicates whether this object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                lock (_lock)
                {
                    return _isDisposed;
                }
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="BaseImport"/> class.
        /// </summary>
		/// <remarks>
		/// Code analysis configuration does not know that we do not have any unmanaged resources.
		/// </remarks>
        ~BaseImport()
        {
            // Finalizer, calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer only calls Dispose(false), so suppressing it after a full dispose
            // avoids a second pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> for managed resource and unmanaged resources to dispose.
        /// <b>false</b> for unmanaged resource to dispose.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                // Guarded under the lock so a second Dispose, or the finalizer after Dispose,
                // releases nothing twice.
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }

            // Runs for both disposing values, so the finalizer path also touches the archive
            // object.
            DisposeSourceStream();
        }

        /// <summary>
        /// Releases the <see cref="Stream"/> that is opened via the <see cref="SourceStream"/> property.
        /// </summary>
        private void DisposeSourceStream()
        {
            // The field is swapped to null under the lock and disposed outside it, so a concurrent
            // caller cannot dispose the same archive twice.
            ZipArchive? sourceZipFile;
            lock (_lock)
            {
                sourceZipFile = _sourceZipFile;
                _sourceZipFile = null;
            }
            sourceZipFile?.Dispose();
        }
    }
}
