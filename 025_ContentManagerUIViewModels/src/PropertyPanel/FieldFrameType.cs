namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the specific frame type being drawn
    /// </summary>
    public enum FieldFrameType
    {
        /// <summary>
        /// Do not draw a frame
        /// </summary>
        None,

        /// <summary>
        /// Use standard rectangle
        /// </summary>
        Rectangle,

        /// <summary>
        /// Draw a circle
        /// </summary>
        Circle,

        /// <summary>
        /// Draw a square
        /// </summary>
        Square
    }
}
