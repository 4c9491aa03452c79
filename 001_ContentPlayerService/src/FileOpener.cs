using System;
using System.IO;
using System.Threading.Tasks;

namespace ContentPlayerService
{
    /// <summary>
    /// Object that asynchronously attempts to open a file, up to a timeout.
    /// </summary>
    /// <remarks>
    /// Files being incrementally uploaded (transferred, downloaded, written, whatever - we call it uploading) a lot of the time can't be opened,
    /// for a variety of reasons (permissions, locked by the writing process, etc.) which can't be dealt with generically.
    /// This class models the idea that we just try to open it until we can or until a time has elapsed.
    /// The caller can customize the fopen() equivalent and retry behavior, among other things.
    /// </remarks>
    internal class FileOpener
    {
        /// <summary>
        /// Set once by ExecuteAsync and never cleared. From then on every property setter throws,
        /// and ExecuteAsync cannot run again on this object.
        /// </summary>
        private DateTime? _startTimeUtc;

        /// <summary>
        /// Path of file to be opened.
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Access permissions to request when opening the file.  See parameters to <see cref="FileStream(string, FileMode, FileAccess, FileShare)"/>; FileMode.Open is always used.
        /// </summary>
        public FileAccess Access
        {
            get { return _access; }
            set
            {
                AssertIdle();
                _access = value;
            }
        }
        /// <summary>
        /// Share permissions to request when opening the file.  See parameters to <see cref="FileStream(string, FileMode, FileAccess, FileShare)"/>.
        /// </summary>
        public FileShare Share
        {
            get { return _share; }
            set
            {
                AssertIdle();
                _share = value;
            }
        }
        private FileAccess _access = FileAccess.Read;
        private FileShare _share = FileShare.Read;

        /// <summary>
        /// Interval between retries.  Defaults to once per second.
        /// </summary>
        public TimeSpan RetryInterval
        {
            get { return _retryInterval; }
            set
            {
                AssertIdle();
                _retryInterval = value;
            }
        }
        /// <summary>
        /// Total amount of time to keep retrying.  Default is 1 minute.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return _timeout; }
            set
            {
                AssertIdle();
                _timeout = value;
            }
        }
        private TimeSpan _retryInterval = TimeSpan.FromSeconds(1);
        private TimeSpan _timeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// True (default) to treat zero-length file as an error.  False to treat it as success - when only the FileStream object is needed, length doesn't usually matter.
        /// </summary>
        public bool RequireNonZeroFileSize
        {
            get { return _requireNonZeroFileSize; }
            set
            {
                AssertIdle();
                _requireNonZeroFileSize = value;
            }
        }
        private bool _requireNonZeroFileSize = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">Path of file to open.</param>
        public FileOpener(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Guards configuration changes and re-execution once the start time has been recorded.
        /// </summary>
        private void AssertIdle()
        {
            if (_startTimeUtc.HasValue)
            {
                throw new InvalidOperationException("FileOpener: Execution in progress.");
            }
        }

        /// <summary>
        /// Launch file-opening as async process.  One can't call this more than once on the same object; create a new one each time you want to execute.
        /// </summary>
        /// <returns>Task for awaiting completion.  Upon completion you can get the results from the <see cref="FileOpenerResult"/>.  Value will never be null even if the file could not be opened.</returns>
        public Task<FileOpenerResult> ExecuteAsync()
        {
            AssertIdle();
            _startTimeUtc = DateTime.UtcNow;

            return OpenWithRetry();
        }

        /// <summary>
        /// Retries until a stream opens or Timeout passes since the start time. Because the check
        /// comes before each attempt, the last attempt can begin up to one RetryInterval after the
        /// deadline. With the defaults of 1 s and 1 min, that makes roughly 61 attempts.
        /// </summary>
        private async Task<FileOpenerResult> OpenWithRetry()
        {
            Stream stream = null;
            Exception error = null;
            while
            (
                null == stream &&
                DateTime.UtcNow - _startTimeUtc <= Timeout
            )
            {
                OpenStreamOrGetError(out stream, out error);
                if (null == stream)
                {
                    // The delay also runs after the final failed attempt, before the loop exits.
                    await Task.Delay(RetryInterval);
                }
            }

            // On timeout, the error returned is the one from the last attempt.
            return null != stream
                ? new FileOpenerResult(Path, stream)
                : new FileOpenerResult(Path, error);
        }

        private void OpenStreamOrGetError(out Stream stream, out Exception error)
        {
            try
            {
                stream = new FileStream(Path, FileMode.Open, Access, Share);
                // An empty file is treated as still being written, so it counts as a failure and
                // is retried.
                if (RequireNonZeroFileSize && 0 == stream.Length)
                {
                    // The stream is disposed here so the zero-length retry does not leak a handle.
                    stream.Dispose();
                    stream = null;
                    error = new Exception("File was empty and RequireNonZeroFileSize was true.");
                }
                else
                {
                    error = null;
                }
            }
            catch (Exception e)
            {
                // File can't be opened - different systems will depend more on one kind of error than another.
                stream = null;
                error = e;
            }
        }
    }

    /// <summary>
    /// Have to pass back two possible outputs so that the Task returned can have a different return type from the object.  If Stream == null, error happened; use that Exception.  Otherwise, the open succeeded.
    /// </summary>
    internal class FileOpenerResult
    {
        /// <summary>
        /// Path of file that was opened.
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Success only - stream will be null if Error != null.
        /// </summary>
        public Stream Stream { get; private set; }
        /// <summary>
        /// Failure only - error will be null if Stream != null.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Success ctor.
        /// </summary>
        /// <param name="path">Path of file that was opened.</param>
        /// <param name="stream">Stream that was opened.</param>
        public FileOpenerResult(string path, Stream stream)
            : this(path, stream, null)
        {
        }

        /// <summary>
        /// Error ctor.
        /// </summary>
        /// <param name="path">Path of file that failed to be opened.</param>
        /// <param name="error">Exception thrown during open attempt.</param>
        public FileOpenerResult(string path, Exception error)
            : this(path, null, error)
        {
        }

        private FileOpenerResult(string path, Stream stream, Exception error)
        {
            Path = path;
            Stream = stream;
            Error = error;
        }
    }
}
