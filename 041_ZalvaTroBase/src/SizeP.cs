namespace ZalvaTro.Base;

/// <summary>
/// A width and height in double units. Only its name is referenced (an alias in the data model's
/// MapContent); no caller reads its members.
/// </summary>
public struct SizeP {
	public SizeP(double width, double height) {
		Width = width;
		Height = height;
	}

	public double Width { get; set; }

	public double Height { get; set; }
}
