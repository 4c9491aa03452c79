/*
 * Level kinds as bit flags stored in a short; values combine with OR, so LevelRegion|LevelPlaylist
 * is 0x50.
 */
using System;

namespace ContentManager.DataModel {
	[Flags]
	[Serializable]
	public enum NodeType : short {
		None = 0x0,
		Level1 = 0x1,
		Level2 = 0x2,
		Level3 = 0x4,
		Level4 = 0x8,
		LevelRegion = 0x10,
		Level6 = 0x20,
		LevelPlaylist = 0x40,
		LevelChannel = 0x80,
		LevelSubscription = 0x100,
		LevelCategory = 0x200,
		LevelApp = 0x400,
	}
}
