using System;

namespace ContentManager.UI.Timelines
{
    /// <summary>
    /// provides event args for an event resulting in
    /// an ScaleRow requiring either a full column list,
    /// or a simple column count.
    /// </summary>
    public class NeedItemsEventArgs : EventArgs
    {
        #region Properties (1)

        public int RowIndex { get; }

	    #endregion Properties

		#region Constructors (1)

		public NeedItemsEventArgs(int rowIndex)
        {
            RowIndex = rowIndex;
        }

        #endregion Constructors
    }
}
