using System;

namespace ContentManager.Services.SaveConflicts
{
    /// <summary>
    /// Exception raised when a save detects conflicts
    /// between user and database data.
    /// </summary>
    public class SaveConflictException : Exception
    {
        #region Fields

        /// <summary>
        /// Backing field for the Conflicts property.
        /// </summary>
        private SaveConflictData _conflicts;

        #endregion Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the SaveConflictException class.
        /// </summary>
        public SaveConflictException(SaveConflictData conflicts)
        {
            // The conflict data is kept by reference, so a handler that changes resolutions
            // changes the same instance.
            _conflicts = conflicts;
        }

        /// <summary>
        /// Initializes a new instance of the SaveConflictException class
        /// with the message of the given inner exception.
        /// </summary>
        public SaveConflictException(SaveConflictData conflicts, Exception innerException)
            : base(innerException.Message, innerException)
        {
            _conflicts = conflicts;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the collection of conflicts that cause the exception.
        /// </summary>
        public SaveConflictData Conflicts
        {
            get
            {
                return _conflicts;
            }
        }

        #endregion Public Properties
    }
}
