using System;

namespace ContentManager.Services
{
    /// <summary>
    /// Properties are virtual, as NHibernate requires for proxies. CurrentPhase is meant to be read
    /// against TotalPhases; no range is enforced.
    /// </summary>
    public class OperationStatusInfo
    {
        #region Properties

        /// <summary>
        /// Gets or sets the id of the operation.
        /// </summary>
        public virtual Guid OperationId { get; set; }

        /// <summary>
        /// Gets or sets the text description of the current phase of the operation.
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// Gets or sets the current phase of the operation.
        /// </summary>
        public virtual int CurrentPhase { get; set; }

        /// <summary>
        /// Gets or sets the total number of phases for this operation.
        /// </summary>
        public virtual int TotalPhases { get; set; }

        #endregion
    }
}
