namespace Signage.Wayfinding
{
    /// <summary>
    /// The Best placement: the popup goes on the side of the point where it fits inside the
    /// container, using the location given to Value.
    /// </summary>
    public partial class PopupAlignmentDelta
    {
        // Right of the point when the popup fits there, else left of it, else centred on it.
        private double XBest
        {
            get
            {
                if (_location.X + XRight + PopupSize.Width <= _containerSize.Width)
                    return XRight;
                if (_location.X + XLeft >= 0)
                    return XLeft;
                return XCenter;
            }
        }

        // Above the point when the popup fits there, else below it, else centred on it.
        private double YBest
        {
            get
            {
                if (_location.Y + YTop >= 0)
                    return YTop;
                if (_location.Y + YBottom + PopupSize.Height <= _containerSize.Height)
                    return YBottom;
                return YCenter;
            }
        }
    }
}
