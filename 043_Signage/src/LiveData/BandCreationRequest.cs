namespace Signage.LiveData
{
    /// <summary>
    /// Represents a request for creation of a band to be appended to the active band sequence.
    /// </summary>
    public class BandCreationRequest : BandRequest
    {
        #region Fields
        private readonly int _dataIndex;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BandCreationRequest"/> class.
        /// </summary>
        /// <param name="bandViewModel">The band viewmodel.</param>
        /// <param name="prevBounds">The previous band bounds.</param>
        /// <param name="direction">
        /// The direction.</param>
        /// <param name="dataIndex">The index of the first data item within the layout.</param>
        public BandCreationRequest(
            BandViewModel bandViewModel, LiveDataRect prevBounds, BandLayoutDirection direction, int dataIndex)
            : base(bandViewModel, prevBounds, direction)  
        {
            // Fixed at construction. It marks the first data item for the band being created.
            _dataIndex = dataIndex;
        }

        /// <summary>
        /// Gets the index of the first data item within the layout.
        /// </summary>
        public int DataIndex
        {
            get { return _dataIndex; }
        }
    }
}
