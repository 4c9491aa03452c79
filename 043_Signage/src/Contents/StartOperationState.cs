/*
 * The collecting and waiting stages of a start operation, and the states it can end in.
 */
namespace Signage.Contents {
	public enum StartOperationState {
		Collecting,
		WaitingForSync,
		WaitingForListeners,
		Ready,
		Expired,
		Canceled
	}
}
