using System;

namespace ContentManager.DataModel {
	/// <summary>
	/// Flags combine; none is zero so no flags set means a plain load or save.
	/// </summary>
	[Flags]
	public enum SerializationFlags {
		LiteDeployment = 0x1,
		LoadWithApps = 0x2,
		SaveWithApps = 0x4,
	}
}
