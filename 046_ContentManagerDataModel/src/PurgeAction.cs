/*
 * Purge handling: recycle bin, permanent delete, or move to a folder.
 */
namespace ContentManager.DataModel
{
	public enum PurgeAction
	{
		MoveToRecycleBin,
		DeletePermanently,
		MoveToFolder,	
	}
}
