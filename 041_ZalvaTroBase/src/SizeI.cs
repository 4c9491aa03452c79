namespace ZalvaTro.Base;

public struct SizeI {
	public int Width { get; set; }
	public int Height { get; set; }

	public SizeI(int width, int height) {
		Width = width;
		Height = height;
	}
}
