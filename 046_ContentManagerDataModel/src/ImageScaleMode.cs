namespace ContentManager.DataModel {

	/// <summary>
	/// Fill variants with a side name align the image to that side.
	/// </summary>
	public enum ImageScaleMode {
		None,
		Center,
		FillProportionate,
		FillNonProportionate,
		ClipProportionate,
		FillProportionateLeft,
		FillProportionateRight,
		FillProportionateTop,
		FillProportionateBottom
	}
}
