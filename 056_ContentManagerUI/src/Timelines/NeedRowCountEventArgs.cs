using System;

namespace ContentManager.UI.Timelines
{
    /// <summary>
    /// provides event args to request an initial column count
    /// when a ScaleRow is created.
    /// </summary>
    public class NeedRowCountEventArgs : EventArgs
    {
        #region Properties (1)

        /// <summary>
        /// -1 means no handler has supplied a count.
        /// </summary>
        public int RowCount { get; set; } = -1;

	    #endregion Properties
    }
}
