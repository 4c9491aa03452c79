/*
 * Storage locations for apps; values follow declaration order from zero.
 */
namespace ContentManager.DataModel {
	public enum AppStorageLocation {
		ZALVATRODrive,
		UploadLocation,
		Other,
		ZALVATROCloud,
		Unknown
	}
}
