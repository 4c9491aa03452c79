namespace ZalvaTro.Base;

/// <summary>
/// A point with double coordinates. Only its name is referenced (an alias in the data model's
/// MapContent); no caller reads its members.
/// </summary>
public struct PointP {
	public PointP(double x, double y) {
		X = x;
		Y = y;
	}

	public double X { get; set; }

	public double Y { get; set; }
}
