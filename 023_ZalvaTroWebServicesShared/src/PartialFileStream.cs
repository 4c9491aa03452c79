/*
 * Provides a read-only file stream that ends at byte EndPosition. Length reports the smaller of
 * the file size and EndPosition, and Read never crosses that byte. A negative EndPosition leaves
 * the file uncapped.
 */
using System;
using System.IO;

namespace ZalvaTro.WebServicesShared
{
    public class PartialFileStream : FileStream
	{
		public readonly long EndPosition;

		public PartialFileStream(string path, FileShare share, long endPosition) : base(path, FileMode.Open, FileAccess.Read, share)
		{
			EndPosition = endPosition;
		}

		public override long Length
		{
			get
			{
				long length = base.Length;

				if (EndPosition >= 0)
				{
					return Math.Min(length, EndPosition);
				}

				return length;
			}
		}

		public override int Read(byte[] array, int offset, int count)
		{
			if (EndPosition >= 0)
			{
				// With EndPosition 100 and Position 90, a 64-byte Read is trimmed to 10 bytes. At
				// Position 100 or later, Read returns 0 as end of stream.
				int sizeRemaining = (int)(EndPosition - this.Position);

				if (sizeRemaining <= 0)
				{
					return 0;
				}

				if (count > sizeRemaining)
				{
					count = sizeRemaining;
				}
			}

			return base.Read(array, offset, count);
		}
	}
}
