/*
 * Opens a file stream with retries and returns either the stream or the last error. The caller
 * sets options through properties, then calls ExecuteAsync, which records the start time and
 * starts a loop that polls on a fixed interval until an open succeeds or the timeout passes. That
 * start time also marks the instance as running, and it is never cleared, so each instance runs
 * once and its setters throw after that.
 */
using System.Diagnostics.CodeAnalysis;
namespace ZALVATRO.ContentPlayerTasks;

internal class FileOpener
{
	private DateTime? _startTimeUtc;

	public string Path { get; private set; }

	private FileAccess _access = FileAccess.Read;
	private FileShare _share = FileShare.Read;
	private TimeSpan _retryInterval = TimeSpan.FromSeconds(1.0);
	private TimeSpan _timeout = TimeSpan.FromMinutes(1.0);
	private bool _requireNonZeroFileSize = true;

	public FileOpener(string path)
	{
		Path = path;
	}

	/// <summary>
	/// Every setter and ExecuteAsync call this, so the options cannot change once a start time
	/// exists.
	/// </summary>
	private void AssertIdle()
	{
		if (_startTimeUtc.HasValue)
		{
			throw new InvalidOperationException("FileOpener: Execution in progress.");
		}
	}

	public FileAccess Access
	{
		get { return _access; }
		set { AssertIdle(); _access = value; }
	}

	public FileShare Share
	{
		get { return _share; }
		set { AssertIdle(); _share = value; }
	}

	public TimeSpan RetryInterval
	{
		get { return _retryInterval; }
		set { AssertIdle(); _retryInterval = value; }
	}

	public TimeSpan Timeout
	{
		get { return _timeout; }
		set { AssertIdle(); _timeout = value; }
	}

	public bool RequireNonZeroFileSize
	{
		get { return _requireNonZeroFileSize; }
		set { AssertIdle(); _requireNonZeroFileSize = value; }
	}

	public Task<FileOpenerResult> ExecuteAsync()
	{
		AssertIdle();
		_startTimeUtc = DateTime.UtcNow;
		return OpenWithRetry();
	}

	private async Task<FileOpenerResult> OpenWithRetry()
	{
		Stream? stream = null;
		Exception? error = null;

		while (true)
		{
			// check whether retrying will exceed timeout
			TimeSpan? elapsedTime = DateTime.UtcNow - _startTimeUtc;
			// The check runs before each attempt. With the defaults (1 s interval, 1 min timeout),
			// attempts start at about 0, 1, 2 ... s for as long as elapsed time is at most 60 s.
			if (!(elapsedTime <= Timeout))
			{
				break;
			}

			if (TryOpenStreamOrGetError(out stream, out error)) break;

			await Task.Delay(RetryInterval);
		}

		return stream != null ? new FileOpenerResult(Path, stream) : new FileOpenerResult(Path, error!);
	}

	private bool TryOpenStreamOrGetError([MaybeNullWhen(false)] out Stream stream, [MaybeNullWhen(true)] out Exception error)
	{
		// Open a stream to a file, bailing out if the size is zero.
		try
		{
			stream = new FileStream(Path, FileMode.Open, Access, Share);

			// A zero-length file counts as a failed attempt, so the loop keeps retrying until the
			// file has content or time runs out.
			if (RequireNonZeroFileSize && stream.Length == 0)
			{
				stream.Dispose();
				stream = null;
				error = new Exception("File was empty and RequireNonZeroFileSize was true.");
			}
			else
			{
				error = null;
			}
		}
		catch (Exception ex)
		{
			stream = null;
			error = ex;
		}

		return stream != null;
	}

}
