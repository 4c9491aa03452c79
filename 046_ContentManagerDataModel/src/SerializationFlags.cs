/*
 * Bit flags for serialization options, combined with bitwise OR; None is zero.
 */
using System;

namespace ContentManager.DataModel {
	[Flags]
	public enum SerializationFlags {
		LiteDeployment = 0x1,
		LoadWithApps = 0x2,
		SaveWithApps = 0x4,
		NoScheduledFormats = 0x8,
		FilterScheduledFormats = 0x10,
		FilterScheduledApps = 0x20,
		/// <summary>
		/// Composites: FullDeployment is 0x1|0x4 = 0x5 and FullController is 0x2|0x4 = 0x6, so both
		/// include SaveWithApps.
		/// </summary>
		FullDeployment = LiteDeployment | SaveWithApps,
		FullController = LoadWithApps | SaveWithApps,
		None = 0,
		GetHash = 0x40,
		SkipTemplates = 0x80,
		CompanySlim = 0x100,
		Html5 = 0x200,
		Flash = 0x400,
		BaseLevels = 0x800,
		DontSaveUniqueLicenseNumbers = 0x1000,
		ExcludeConnectionProperties = 0x2000,
		ContentManifestAsCopies = 0x4000,
		SerializeElementApplications = 0x8000,
		SerializeSettings = 0x10000
	}
}
