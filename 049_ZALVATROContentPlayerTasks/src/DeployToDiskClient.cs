/*
 * Copies a deployment staged on a drive under iDSDeployment\NewDeployment to a destination the
 * caller chooses. The outcome is reported both as a return value and as a Completed or Canceled
 * event. Execute reads the staged deployment and the optional attributes file, asks the callback
 * for the destination, and copies the folder. It then publishes the data it read through the
 * properties and the result. Only one Execute may run at a time on an instance. Disposing only
 * raises a flag that Execute checks between steps and during the copy.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The deployment and attributes a deploy-to-disk copy brought; both null when it was
    /// canceled.
    /// </summary>
    public class DeployToDiskClientResult
    {
        public DeploymentData DeploymentData { get; set; }
        public DeploymentAttributes DeploymentAttributes { get; set; }
    }

    public class DeployToDiskClient : IDisposable
    {
        public readonly string Drive;

        /// <summary>
        /// Set for the duration of Execute, so a second overlapping call throws.
        /// </summary>
        private bool _isBusy;

        // these are only safe to access while locked
        private readonly object _lock = new object();
        private DeploymentAttributes _deploymentAttributes;
        /// <summary>
        /// Stored just before the copy, so readers during the copy and Completed handlers see this
        /// run's data.
        /// </summary>
        private DeploymentData _deploymentData;
        private bool _isDisposed;

        public DeployToDiskClient(string drive)
        {
            Drive = drive;
        }

        public DeploymentAttributes DeploymentAttributes
        {
            get { lock (_lock) return _deploymentAttributes; }
        }

        public DeploymentData DeploymentData
        {
            get { lock (_lock) return _deploymentData; }
        }

        public DeployToDiskClientResult Execute(Func<DeploymentData, DeploymentAttributes, string> destDirectoryCallback)
        {
            if (destDirectoryCallback == null) throw new ArgumentNullException("destDirectoryCallback");

            // make sure we are not busy
            lock (_lock)
            {
                // The disposed and busy checks and the claim of the busy flag all happen under one
                // lock, so two callers cannot both pass.
                if (_isDisposed) throw new ObjectDisposedException("DeployToDiskClient");
                if (_isBusy) throw new InvalidOperationException("DeployToDiskClient cannot Execute: already busy.");
                _isBusy = true;
            }

            // determine source dir
            try
            {
                // source
                var srcDirectory = NewDeploymentDirectory(Drive);
                var srcDeploymentAttributesFilePath = Path.Combine(srcDirectory, "DeploymentAttributes.xml");
                // A missing attributes file yields null. NewDeployment.xml is read
                // unconditionally, so any failure reading it ends up in the catch below.
                var srcDeploymentAttributes = File.Exists(srcDeploymentAttributesFilePath)
                    ? new XmlSerializer<DeploymentAttributes>().FromFile(srcDeploymentAttributesFilePath)
                    : null;
                var srcDeploymentData =
                    new XmlSerializer<DeploymentData>().FromFile(Path.Combine(srcDirectory, "NewDeployment.xml"));

                // just make sure we are not disposed
                if (IsDisposed)
                {
                    OnCanceled(new FatalErrorEventArgs("Object was disposed during execution."));
                    return new DeployToDiskClientResult();
                }

                // let caller choose dest dir
                var dstDirectory = destDirectoryCallback(
                    srcDeploymentData, srcDeploymentAttributes);
                // A null or empty destination means the caller declined, and the result then
                // carries no data.
                if (String.IsNullOrEmpty(dstDirectory))
                {
                    lock (_lock) _isBusy = false;
                    OnCanceled(new FatalErrorEventArgs("Operation was canceled."));
                    return new DeployToDiskClientResult();
                }

                // save details for callbacks to inspect
                lock (_lock)
                {
                    _deploymentAttributes = srcDeploymentAttributes;
                    _deploymentData = srcDeploymentData;
                }

                // copy
                var copyCompleted = IO.CopyDirectoryContents(
                    srcDirectory, dstDirectory, true,
                    (sourceFileInfo, destPath) => !IsDisposed);
                // The copy's per-file check fails once the client is disposed, and a false return
                // is treated as a cancellation.
                if (!copyCompleted)
                {
                    lock (_lock) _isBusy = false;
                    OnCanceled(new FatalErrorEventArgs("CopyDirectory operation was canceled."));
                    return new DeployToDiskClientResult();
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading, the callback or the copy is reported through
                // Canceled with the exception attached rather than rethrown.
                lock (_lock) _isBusy = false;
                OnCanceled(new FatalErrorEventArgs("Error reading new deployment.", ex));
                return new DeployToDiskClientResult();
            }

            // just make sure we are not disposed
            if (IsDisposed)
            {
                OnCanceled(new FatalErrorEventArgs("Object was disposed during execution."));
                return new DeployToDiskClientResult();
            }

            // complete
            lock (_lock) _isBusy = false;
            OnCompleted(EventArgs.Empty);
            return new DeployToDiskClientResult { DeploymentData = DeploymentData, DeploymentAttributes = DeploymentAttributes };
        }

        private static string NewDeploymentDirectory(string drive)
        {
            return Path.Combine(drive, "iDSDeployment", "NewDeployment");
        }

        /// <summary>
        /// Only checks that the staging folder exists; the XML files are not examined until
        /// Execute.
        /// </summary>
        public static bool IsDeployToDisk(string drive)
        {
            return Directory.Exists(NewDeploymentDirectory(drive));
        }

        //
        // EVENTS
        //

        public event EventHandler Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            if (Completed != null)
                Completed(this, e);
        }

        public event EventHandler<FatalErrorEventArgs> Canceled;

        protected virtual void OnCanceled(FatalErrorEventArgs e)
        {
            if (Canceled != null)
                Canceled(this, e);
        }

        public bool IsDisposed
        {
            get { lock (_lock) return _isDisposed; }
        }

        ~DeployToDiskClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the instance as disposed and releases nothing, so the finalizer and Dispose
        /// have the same effect; a running Execute notices the flag at its next check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock) _isDisposed = true;
        }
    }
}
