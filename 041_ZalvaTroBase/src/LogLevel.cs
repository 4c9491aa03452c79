namespace ZalvaTro.Base;

/// <summary>
/// Admin is pinned at 5 so its value stays fixed if levels are added before it.
/// </summary>
public enum LogLevel {
	Debug,
	Info,
	Warn,
	Error,
	Fatal,

	/// <summary>
	/// Podium doesn't use "Off"; we have Admin instead.
	/// </summary>
	Admin = 5
}
