namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Indicates whether the animation should dispatch in a fixed amount of time, even if the points are spaced further apart, or whether the dispatch should travel at a fixed amount of distance per second
    /// </summary>
    public enum RouteAnimationTimingBasis
    {
	    /// <summary>
	    /// FixedTime is zero, so it is the default when no basis is set.
	    /// </summary>
	    FixedTime,
        FixedSpeed
    }
}
