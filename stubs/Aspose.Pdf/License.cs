// Stand-in for the paid Aspose.Pdf library (not its code): License, as part 008 calls it.
using System;
using System.IO;

namespace Aspose.Pdf {
	/// <summary>
	/// The stand-in holds no way to verify a licence, so setting one always fails, as it does
	/// when no licence file is there.
	/// </summary>
	public class License {
		public void SetLicense(Stream stream) {
			if (stream == null)
				throw new ArgumentNullException("stream", "No licence file was found.");

			throw new InvalidOperationException("The licence could not be verified.");
		}
	}
}
