using System;

namespace ZalvaTro.Base;

/// <summary>
/// A width and height in double units (container and popup sizes in device-independent pixels).
/// </summary>
public struct SizeD : IEquatable<SizeD> {
	#region Constructors

	public SizeD(double width, double height) {
		Width = width;
		Height = height;
	}

	#endregion

	#region Public Properties

	public double Width { get; set; }

	public double Height { get; set; }

	#endregion

	#region Public Methods

	public static bool operator ==(SizeD left, SizeD right) {
		return left.Equals(right);
	}

	public static bool operator !=(SizeD left, SizeD right) {
		return !left.Equals(right);
	}

	public bool Equals(SizeD other) {
		return Width == other.Width && Height == other.Height;
	}

	public override bool Equals(object? obj) {
		return obj is SizeD other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(Width, Height);
	}

	public override string ToString() {
		return $"{{Width={Width}, Height={Height}}}";
	}

	#endregion
}
