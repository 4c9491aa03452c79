namespace ZalvaTro.Base;

public static class VersionInfo {
	#region Public Constants

	public const string Version = "6.5.0.15584";
	public const string ProductVersion = "ee2756666a0d84e745514f70f659480b0cda69a1";
	public const string Copyright = "Copyright © 2024";
	public const string Company = "Bluefield Displays, LLC";
	/// <summary>
	/// Empty when no internal tag is set.
	/// </summary>
	public const string InternalTag = "";

	#endregion
}
