/*
 * Gives a sort direction, with None meaning no sorting is applied.
 */
namespace ZalvaTro.Base;

public enum SortOrder {
	None,
	Ascending,
	Descending
}
