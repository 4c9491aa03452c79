/*
 * Conflict kinds for an item that exists or is unavailable.
 */
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel {

	public enum ConflictType {
		ItemExists, // default
		ItemExistsSourceRefTargetNoRef,
		ItemExistsSourceNoRefTargetRef,
		ItemUnavailable,
	}
}
