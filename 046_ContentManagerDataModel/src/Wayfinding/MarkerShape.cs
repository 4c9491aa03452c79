namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Indicates the marker shape to draw for each route point
    /// </summary>
    public enum MarkerShape
    {
	    /// <summary>
	    /// None is zero and therefore the default, so no marker is drawn unless set.
	    /// </summary>
	    None,
        Circle,
        Square
    }
}
