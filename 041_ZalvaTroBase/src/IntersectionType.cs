/*
 * Classifies an intersection result: none, a single point, or an overlap.
 */
namespace ZalvaTro.Base;

public enum IntersectionType {
	Disjoint,
	Point,
	Overlap
}
