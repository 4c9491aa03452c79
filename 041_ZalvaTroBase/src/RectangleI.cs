using System;

namespace ZalvaTro.Base;

/// <summary>
/// A whole-number rectangle: a top-left corner plus width and height. Right and Bottom lie just
/// outside it (X + Width, Y + Height). A mutable value type; default(RectangleI) is all zero.
/// </summary>
public struct RectangleI : IEquatable<RectangleI> {
	#region Constructors

	public RectangleI(int x, int y, int width, int height) {
		X = x;
		Y = y;
		Width = width;
		Height = height;
	}

	#endregion

	#region Public Properties

	public int X { get; set; }

	public int Y { get; set; }

	public int Width { get; set; }

	public int Height { get; set; }

	public int Left => X;

	public int Top => Y;

	public int Right => X + Width;

	public int Bottom => Y + Height;

	public PointI Location => new PointI(X, Y);

	#endregion

	#region Public Methods

	public static RectangleI FromLTRB(int left, int top, int right, int bottom) {
		return new RectangleI(left, top, right - left, bottom - top);
	}

	/// <summary>
	/// Grows the rectangle by the amounts on every side, keeping its centre: Inflate(10, 5) moves
	/// the corner by (-10, -5) and adds 20 to the width and 10 to the height. Negative amounts
	/// shrink it.
	/// </summary>
	public void Inflate(int width, int height) {
		X -= width;
		Y -= height;
		Width += 2 * width;
		Height += 2 * height;
	}

	/// <summary>
	/// Moves the rectangle without changing its size.
	/// </summary>
	public void Offset(int x, int y) {
		X += x;
		Y += y;
	}

	public static bool operator ==(RectangleI left, RectangleI right) {
		return left.Equals(right);
	}

	public static bool operator !=(RectangleI left, RectangleI right) {
		return !left.Equals(right);
	}

	public bool Equals(RectangleI other) {
		return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
	}

	public override bool Equals(object? obj) {
		return obj is RectangleI other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(X, Y, Width, Height);
	}

	public override string ToString() {
		return $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
	}

	#endregion
}
