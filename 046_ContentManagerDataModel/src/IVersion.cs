/*
 * Read-only version string and last-modified time.
 */
using System;

namespace ContentManager.DataModel {
	public interface IVersion {
		string VersionString { get; }
		DateTime LastModifiedTime { get; }
	}
}
