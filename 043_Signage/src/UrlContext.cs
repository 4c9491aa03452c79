/*
 * Flags describing the circumstances of a URL request, each one a single bit so they can be
 * combined.
 */
using System;

namespace Signage {
	[Flags]
	public enum UrlContext {
		None = 0,
		Unloading = 1 << 0,
		UserInited = 1 << 1,
		UserFirstInited = 1 << 2,
		OverrideKey = 1 << 3,
		ShowHelp = 1 << 4,
		HtmlDialog = 1 << 5,
		FromProxy = 1 << 6
	}
}
