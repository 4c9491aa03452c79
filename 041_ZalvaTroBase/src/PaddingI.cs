using System;

namespace ZalvaTro.Base;

/// <summary>
/// Whole-number space on each side of an element (margins, floor plan padding). A mutable value
/// type with settable sides so it serialises; Empty is all zero.
/// </summary>
public struct PaddingI : IEquatable<PaddingI> {
	public static readonly PaddingI Empty = new PaddingI(0, 0, 0, 0);

	#region Constructors

	public PaddingI(int left, int top, int right, int bottom) {
		Left = left;
		Top = top;
		Right = right;
		Bottom = bottom;
	}

	#endregion

	#region Public Properties

	public int Left { get; set; }

	public int Top { get; set; }

	public int Right { get; set; }

	public int Bottom { get; set; }

	#endregion

	#region Public Methods

	public static bool operator ==(PaddingI left, PaddingI right) {
		return left.Equals(right);
	}

	public static bool operator !=(PaddingI left, PaddingI right) {
		return !left.Equals(right);
	}

	public bool Equals(PaddingI other) {
		return Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
	}

	public override bool Equals(object? obj) {
		return obj is PaddingI other && Equals(other);
	}

	public override int GetHashCode() {
		return HashHelper.GetHashCode(Left, Top, Right, Bottom);
	}

	public override string ToString() {
		return $"{{Left={Left}, Top={Top}, Right={Right}, Bottom={Bottom}}}";
	}

	#endregion
}
