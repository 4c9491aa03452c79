using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Cache;
using ZALVATRO.Import;
using System;

namespace ZALVATRO.ContentManagerShared.Export
{
    /// <summary>
    /// A worker class that can be used to import packaged signs in the background.
    /// </summary>
    public class SignImportWorker :
        BaseImportWorker
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SignImportWorker"/> class.
        /// </summary>
        /// <param name="cachedDocumentRequester"><see cref="ICachedDocumentRequester"/> to use.</param>
        public SignImportWorker(ICachedDocumentRequester cachedDocumentRequester)
        {
            _cachedDocumentRequester = cachedDocumentRequester ?? throw new ArgumentNullException(nameof(cachedDocumentRequester));
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Packs the import inputs into one opaque argument; the order dataHelper, location,
        /// filePath must match UnpackArgument exactly.
        /// </summary>
        public object CreateArgument(IDataProviderService dataHelper, Location location, string filePath)
        {
            return new object[] { dataHelper, location, filePath };
        }

        #endregion Public methods

        #region Protected methods

        protected override BaseImport CreateImport(object argument)
        {
            // The casts throw if the argument was not built by CreateArgument.
            UnpackArgument(argument, out IDataProviderService dataHelper, out Location location, out string filePath);
            SignImport import = new SignImport(filePath, dataHelper, location, _cachedDocumentRequester);
            import.ConflictsDetected += Import_ConflictsDetected;
            import.DirectoryNeeded += Import_DirectoryNeeded;
            return import;
        }

        /// <summary>
        /// Success means the import returned a result whose first item is set; a null result or a
        /// null first item both count as failure.
        /// </summary>
        protected override bool DoImport(BaseImport import, object argument)
        {
            SignImport signImport = (SignImport)import;
            var result = signImport.Import();
            return result?.Item1 != null;
        }

        #endregion Protected methods

        /// <summary>
        /// The <see cref="ICachedDocumentRequester"/> that will be used when creating <see cref="SignImport"/> instances.
        /// </summary>
        private readonly ICachedDocumentRequester _cachedDocumentRequester;

        /// <summary>
        /// Occurs when new directory is needed for importing a sign.
        /// </summary>
        public event EventHandler<DirectoryNeededEventArgs> DirectoryNeeded;

        /// <summary>
        /// Fires the <see cref="DirectoryNeeded"/> event.
        /// </summary>
        /// <param name="e"></param>
        private void OnDirectoryNeeded(DirectoryNeededEventArgs e)
        {
            DirectoryNeeded?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when conflicts are detected during import.
        /// </summary>
        public event EventHandler<ConflictsDetectedEventArgs> ConflictsDetected;

        /// <summary>
        /// Fires the ConflictsDetected event.
        /// </summary>
        /// <param name="e"></param>
        private void OnConflictsDetected(ConflictsDetectedEventArgs e)
        {
            ConflictsDetected?.Invoke(this, e);
        }

        #region Private methods

        /// <summary>
        /// Unpacks an argument, set in CreateArgument, into its base parts.
        /// </summary>
        /// <param name="argument">Argument to unpack.</param>
        private void UnpackArgument(object argument, out IDataProviderService dataHelper, out Location location, out string filePath)
        {
            // Positions 0 to 2 mirror the array built in CreateArgument; reordering either side
            // breaks the casts.
            object[] argumentArray = (object[])argument;
            dataHelper = (IDataProviderService)argumentArray[0];
            location = (Location)argumentArray[1];
            filePath = (string)argumentArray[2];
        }

        /// <summary>
        /// Called when <see cref="SignImport"/> detects conflicts.
        /// The event is promoted to any event has hooked to this class.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        private void Import_ConflictsDetected(object sender, ConflictsDetectedEventArgs e)
        {
            // Passes the same event arguments through, so changes a handler makes to them are seen
            // by the import.
            OnConflictsDetected(e);
        }

        /// <summary>
        /// Called when a new directory is needed.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        private void Import_DirectoryNeeded(object sender, DirectoryNeededEventArgs e)
        {
            // Forwarding the same arguments lets a subscriber's chosen Directory or Cancel flag
            // reach the import.
            OnDirectoryNeeded(e);
        }

        /// <summary>
        /// Detaches exactly the handlers attached in CreateImport; imports of other types are left
        /// alone.
        /// </summary>
        protected override void HandleDisposeImport(BaseImport import)
        {
            if (import is SignImport signImport)
            {
                signImport.ConflictsDetected -= Import_ConflictsDetected;
                signImport.DirectoryNeeded -= Import_DirectoryNeeded;
            }
        }

        #endregion Private methods
    }
}
