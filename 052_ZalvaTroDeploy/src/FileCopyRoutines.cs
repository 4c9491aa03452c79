using System;
using System.IO;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Copies a file a portion at a time, calling a <see cref="CopyFileCallback"/> after each
	/// portion the way CopyFileEx does. The destination gets the source's attributes and last
	/// write time.
	/// </summary>
	public static class FileCopyRoutines
	{
		private const int BufferSize = 64 * 1024;

		/// <summary>
		/// Cancel deletes the partial destination, Stop keeps it; both end in an
		/// <see cref="OperationCanceledException"/>. Quiet copies on without further calls.
		/// </summary>
		public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (destination == null) throw new ArgumentNullException(nameof(destination));

			var fileMode = (options & CopyFileOptions.FailIfDestinationExists) != 0 ? FileMode.CreateNew : FileMode.Create;
			long totalFileSize = source.Length;
			long transferred = 0;
			var action = CopyFileCallbackAction.Continue;

			using (var input = source.OpenRead())
			using (var output = new FileStream(destination.FullName, fileMode, FileAccess.Write, FileShare.None))
			{
				var buffer = new byte[BufferSize];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					transferred += read;
					if (callback != null && action != CopyFileCallbackAction.Quiet)
					{
						action = callback(source, destination, null, totalFileSize, transferred);
						if (action == CopyFileCallbackAction.Cancel || action == CopyFileCallbackAction.Stop)
							break;
					}
				}
			}

			if (action == CopyFileCallbackAction.Cancel || action == CopyFileCallbackAction.Stop)
			{
				if (action == CopyFileCallbackAction.Cancel)
					File.Delete(destination.FullName);
				throw new OperationCanceledException("The copy of \"" + source.FullName + "\" was " + (action == CopyFileCallbackAction.Cancel ? "cancelled." : "stopped."));
			}

			File.SetAttributes(destination.FullName, source.Attributes);
			File.SetLastWriteTimeUtc(destination.FullName, source.LastWriteTimeUtc);
			destination.Refresh();
		}
	}
}
