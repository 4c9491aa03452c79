/*
 * Generic per-level callback for ILevel types, with a keepGoing out flag.
 */
namespace ContentManager.DataModel {
	public delegate void LevelIterator<T>(T level, out bool keepGoing) where T : ILevel;
}
