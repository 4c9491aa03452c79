/*
 * Names the two orientations, horizontal and vertical, for callers to choose between.
 */
namespace ZalvaTro.Base;

public enum Orientation {
	Horizontal,
	Vertical
}
