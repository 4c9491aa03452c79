using System;

namespace ZalvaTro.Base;

/// <summary>
/// A point with whole-number coordinates (device and pixel positions). A mutable value type;
/// default(PointI) is (0, 0).
/// </summary>
public struct PointI : IEquatable<PointI> {
	#region Constructors

	public PointI(int x, int y) {
		X = x;
		Y = y;
	}

	#endregion

	#region Public Properties

	public int X { get; set; }

	public int Y { get; set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Rounds each coordinate to the nearest whole number (Math.Round, so halves go to the even
	/// neighbour: 2.5 gives 2, 3.5 gives 4).
	/// </summary>
	public static PointI Round(PointD point) {
		return new PointI((int)Math.Round(point.X), (int)Math.Round(point.Y));
	}

	public static bool operator ==(PointI left, PointI right) {
		return left.Equals(right);
	}

	public static bool operator !=(PointI left, PointI right) {
		return !left.Equals(right);
	}

	public bool Equals(PointI other) {
		return X == other.X && Y == other.Y;
	}

	public override bool Equals(object? obj) {
		return obj is PointI other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(X, Y);
	}

	public override string ToString() {
		return $"{{X={X}, Y={Y}}}";
	}

	#endregion
}
