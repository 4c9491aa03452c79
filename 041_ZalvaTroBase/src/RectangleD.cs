using System;

namespace ZalvaTro.Base;

/// <summary>
/// A rectangle in double units: a top-left corner plus width and height (window bounds in user
/// settings, polygon bounding boxes). X, Y, Width and Height are the stored, XML-serialised
/// members; default(RectangleD) stands for "never saved".
/// </summary>
public struct RectangleD : IEquatable<RectangleD> {
	#region Constructors

	public RectangleD(double x, double y, double width, double height) {
		X = x;
		Y = y;
		Width = width;
		Height = height;
	}

	#endregion

	#region Public Properties

	public double X { get; set; }

	public double Y { get; set; }

	public double Width { get; set; }

	public double Height { get; set; }

	#endregion

	#region Public Methods

	public static RectangleD FromLTRB(double left, double top, double right, double bottom) {
		return new RectangleD(left, top, right - left, bottom - top);
	}

	/// <summary>
	/// Edges count as inside, so a bounding box contains the points on its own border.
	/// </summary>
	public bool Contains(PointD point) {
		return X <= point.X && point.X <= X + Width && Y <= point.Y && point.Y <= Y + Height;
	}

	public static bool operator ==(RectangleD left, RectangleD right) {
		return left.Equals(right);
	}

	public static bool operator !=(RectangleD left, RectangleD right) {
		return !left.Equals(right);
	}

	public bool Equals(RectangleD other) {
		return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
	}

	public override bool Equals(object? obj) {
		return obj is RectangleD other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(X, Y, Width, Height);
	}

	public override string ToString() {
		return $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
	}

	#endregion
}
