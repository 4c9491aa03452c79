using System;

namespace ZalvaTro.Base;

/// <summary>
/// A whole-number width and height (image and screen sizes). A mutable value type; callers use
/// 0 or a negative value to mean "no size".
/// </summary>
public struct SizeI : IEquatable<SizeI> {
	#region Constructors

	public SizeI(int width, int height) {
		Width = width;
		Height = height;
	}

	#endregion

	#region Public Properties

	public int Width { get; set; }

	public int Height { get; set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Short form such as "640x480", safe to put in a file name.
	/// </summary>
	public string ToSimpleString() {
		return $"{Width}x{Height}";
	}

	public static bool operator ==(SizeI left, SizeI right) {
		return left.Equals(right);
	}

	public static bool operator !=(SizeI left, SizeI right) {
		return !left.Equals(right);
	}

	public bool Equals(SizeI other) {
		return Width == other.Width && Height == other.Height;
	}

	public override bool Equals(object? obj) {
		return obj is SizeI other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(Width, Height);
	}

	public override string ToString() {
		return $"{{Width={Width}, Height={Height}}}";
	}

	#endregion
}
