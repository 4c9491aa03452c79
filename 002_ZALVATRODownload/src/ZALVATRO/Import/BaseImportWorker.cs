using ContentManager.Util;
using System.ComponentModel;

namespace ZALVATRO.Import
{
    /// <summary>
    /// Common base class for import asynchronously.
    /// </summary>
    public abstract class BaseImportWorker : BackgroundWorker
    {
        /// <summary>
        /// Exists only while OnDoWork runs; it is created there and cleared in DisposeImport.
        /// </summary>
        private BaseImport? _import;

        /// <summary>
        /// Work on import is done.
        /// </summary>
        /// <param name="import">The import object that should provides the filter and other properties if required.</param>
        /// <param name="argument">The argument passed from the work or from the constructor.</param>
        /// <returns>The result of the import.</returns>
        protected abstract bool DoImport(BaseImport import, object argument);

        /// <summary>
        /// Create the import to work with.
        /// </summary>
        /// <param name="argument">The argument passed from the work or from the constructor.</param>
        protected abstract BaseImport CreateImport(object argument);

        /// <summary>
        /// The locking object.
        /// </summary>
        private readonly object _lock = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseImportWorker"/> class.
        /// </summary>
        protected BaseImportWorker()
        {
            // Always on, because every import forwards its Progress through ReportProgress.
            WorkerReportsProgress = true;
        }

        private void Import_CanCancelChanged(object? sender, FieldEventArgs<bool> e)
        {
            // Cancellation support follows the import's CanCancel, so CancelAsync works only while
            // the import allows it.
            WorkerSupportsCancellation = e.Value;
        }

        private void Import_CheckCancel(object? sender, CancelEventArgs e)
        {
            // Bridges BackgroundWorker.CancelAsync into the import; the import latches the result
            // in ProcessCancelEventArgs.
            if (CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void Import_ProgressChanged(object? sender, FieldEventArgs<int> e)
        {
            // ReportProgress throws if WorkerReportsProgress were false; the constructor always
            // sets it.
            ReportProgress(e.Value);
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Base handlers run first, before the import exists.
            base.OnDoWork(e);

            lock (_lock)
            {
                // The argument is passed on unchecked, even when RunWorkerAsync was called without
                // one.
                _import = CreateImport(e.Argument!);
                _import.CanCancelChanged += Import_CanCancelChanged;
                _import.CheckCancel += Import_CheckCancel;
                _import.ProgressChanged += Import_ProgressChanged;
            }

            try
            {
                // The bool result reaches RunWorkerCompleted; an exception thrown here still
                // disposes the import in the finally block.
                e.Result = DoImport(_import, e.Argument!);
            }
            finally
            {
                DisposeImport();
            }
        }

        /// <summary>
        /// Destroy the <see cref="_import"/> object and handle the events.
        /// </summary>
        private void DisposeImport()
        {
            // The field is taken and cleared under the lock, so Dispose and the end of OnDoWork
            // cannot both dispose the same import.
            BaseImport? import;
            lock (_lock)
            {
                import = _import;
                _import = null;
            }

            // Handlers are removed before disposal, so a disposed import no longer keeps calls
            // going into this worker.
            if (import != null)
            {
                import.CanCancelChanged -= Import_CanCancelChanged;
                import.CheckCancel -= Import_CheckCancel;
                import.ProgressChanged -= Import_ProgressChanged;

                // Allow the derivative to destroy what is required
                HandleDisposeImport(import);
                import.Dispose();
            }
        }

        /// <summary>
        /// Gives the derivative the option to do some more stuff here before the <see cref="BaseImport"/> object will be disposed.
        /// </summary>
        /// <param name="import">The import object that will be disposed at this state.</param>
        protected virtual void HandleDisposeImport(BaseImport import)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the worker while work runs also disposes the import in use.
            if (disposing)
            {
                // Get rid of managed resources that may be holding references to the worker
                DisposeImport();
            }

            // Dispose the base last
            base.Dispose(disposing);
        }
    }
}
