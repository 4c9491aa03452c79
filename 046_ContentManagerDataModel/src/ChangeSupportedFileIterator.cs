/*
 * Callback mapping an old supporting file path to a new one via out.
 */
namespace ContentManager.DataModel {
	public delegate void ChangeSupportedFileIterator(string oldPath, out string newPath);
}
