using System;

namespace ZalvaTro.Base;

/// <summary>
/// A point with double coordinates (map "actual" coordinates, rotated pixel positions). A mutable
/// value type: it is copied on assignment, and default(PointD) is (0, 0).
/// </summary>
public struct PointD : IEquatable<PointD> {
	#region Constructors

	public PointD(double x, double y) {
		X = x;
		Y = y;
	}

	#endregion

	#region Public Properties

	public double X { get; set; }

	public double Y { get; set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Returns the point moved by the size's width and height.
	/// </summary>
	public static PointD Add(PointD point, SizeD size) {
		return new PointD(point.X + size.Width, point.Y + size.Height);
	}

	/// <summary>
	/// Whole-number pixel points widen to double points without loss.
	/// </summary>
	public static implicit operator PointD(PointI point) {
		return new PointD(point.X, point.Y);
	}

	public static bool operator ==(PointD left, PointD right) {
		return left.Equals(right);
	}

	public static bool operator !=(PointD left, PointD right) {
		return !left.Equals(right);
	}

	public bool Equals(PointD other) {
		return X == other.X && Y == other.Y;
	}

	public override bool Equals(object? obj) {
		return obj is PointD other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(X, Y);
	}

	public override string ToString() {
		return $"{{X={X}, Y={Y}}}";
	}

	#endregion
}
