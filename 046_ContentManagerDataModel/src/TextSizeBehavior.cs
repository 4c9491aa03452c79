namespace ContentManager.DataModel {
	public enum TextSizeBehavior {
		Fixed,
		ShrinkFont,
		GrowContainer
	}
}
