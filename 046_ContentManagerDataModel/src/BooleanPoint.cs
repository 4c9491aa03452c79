using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Used for defining the flip state of a signage element.
    /// </summary>
    [Serializable]
    public struct BooleanPoint
    {
        private bool _x;
        /// <summary>
        /// Gets or sets the value that determines if the content is to be flipped along the X axis.
        /// </summary>
        public bool X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        private bool _y;
        /// <summary>
        /// Gets or sets the value that determines if the content is to be flipped along the Y axis.
        /// </summary>
        public bool Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="x">Flip content along the X axis.</param>
        /// <param name="y">Flip content along the Y axis.</param>
        public BooleanPoint(bool x, bool y)
        {
            this._x = x;
            this._y = y;
        }
    }
}
