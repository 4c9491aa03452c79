/*
 * Sync role: none, master or slave; NoSync is zero.
 */
namespace ContentManager.DataModel {
	public enum SyncType {
		NoSync,
		SyncMaster,
		SyncSlave,
	}
}
