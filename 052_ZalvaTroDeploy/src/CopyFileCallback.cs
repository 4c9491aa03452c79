using System;
using System.IO;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Specifies the action that the <see cref="FilesCopier"/> should perform following the continuatio delegate execution.
	/// </summary>
	public enum CopyFileCallbackAction
	{
		/// <summary>
		/// Specifies that the copy operation should continue normally.
		/// </summary>
		Continue,

		/// <summary>
		/// Specifies that the copy operation should be cancelled and the partially copied destination file deleted.
		/// </summary>
		Cancel,

		/// <summary>
		/// Specifies that the copy operation should stop. The partially copied file is kept and the copy operation can be resumed later.
		/// </summary>
		Stop,

		/// <summary>
		/// Specifies that the copy operation should continue without any more calls to the progress delegate.
		/// </summary>
		Quiet,
	}

	/// <summary>
	/// A delegate that is called by the CopyFileEx function after each portion of a copy operation is completed.
	/// </summary>
	/// <param name="source">Specifies the source file.</param>
	/// <param name="destination">Specifies the destination file.</param>
	/// <param name="state">Specifies application-defined state available to the caller.</param>
	/// <param name="totalFileSize">Specifies the total file size in bytes.</param>
	/// <param name="totalBytesTransferred">Specifies the total number of bytes transferred from the source file to the destination file since the copy operation began.</param>
	/// <returns>Returns a <see cref="CopyFileCallbackAction"/>.</returns>
	public delegate CopyFileCallbackAction CopyFileCallback(
		FileInfo source,
		FileInfo destination,
		Object state,
		long totalFileSize,
		long totalBytesTransferred);
}
