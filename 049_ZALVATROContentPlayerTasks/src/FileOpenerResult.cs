/*
 * Holds the outcome of a FileOpener run: each public constructor sets exactly one of Stream or
 * Error and leaves the other null.
 */
namespace ZALVATRO.ContentPlayerTasks;

internal class FileOpenerResult
{
	public string Path { get; }
	public Stream? Stream { get; }
	public Exception? Error { get; }

	public FileOpenerResult(string path, Stream stream) : this(path, stream, null) { }
	public FileOpenerResult(string path, Exception error) : this(path, null, error) { }

	private FileOpenerResult(string path, Stream? stream, Exception? error)
	{
		Path = path;
		Stream = stream;
		Error = error;
	}
}
