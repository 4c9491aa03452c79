/*
 * Turns each changed live data set into a standalone HTML chart page and hands it to the browser
 * as a file URI. OnDataUpdated builds the page with ChartGenerator, overwrites one temp file per
 * content ID, then raises DocumentInfoChanged before passing the data to the base DataUpdated
 * event, even if generation failed. Dispose removes that file, and the lock keeps a write and the
 * delete from overlapping.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.Browser;
using Signage.Charts;


namespace Signage.Assets;

public class ChartPlayerAssets : LiveDataAssets
{
	#region Fields

	/// <summary>
	/// Temp-folder file named from the content ID with an .html extension, so the same content
	/// always rewrites the same page.
	/// </summary>
	private readonly string _tempPath;

	private readonly object _lock = new();

	#endregion


	#region Constructors

	public ChartPlayerAssets(Content content, Guid contentId, IPlayerContext context)
		: base(content, context)
	{
		if (contentId == Guid.Empty)
		{
			throw new ArgumentException("Invalid content ID", nameof(contentId));
		}

		_tempPath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(contentId.ToString(), ".html"));
	}

	#endregion


	#region Event Handlers

	protected override void OnDataUpdated(LiveDataEventArgs e)
	{
		if (IsDisposed)
		{
			return;
		}

		// Unchanged data skips regeneration, so the browser keeps the page it already has.
		if (e.DidChange)
		{
			BrowserDocumentInfo? docInfo = null;
			try
			{
				var generator = new ChartGenerator(Content as ChartContent, e.Data);
				lock (_lock)
				{
					File.WriteAllText(_tempPath, generator.Generate());
					docInfo = new BrowserDocumentInfo(new Uri(_tempPath));
				}
			}
			catch (Exception error)
			{
				OnError(new AssetsErrorEventArgs(new RuntimeError("Chart data retrieval was successful, but there was an error generating the HTML.", error) { IsFatal = true }));
			}

			if (docInfo is not null)
			{
				OnDocumentInfoChanged(FieldEventArgs.Create(docInfo));
			}
		}

		base.OnDataUpdated(e);
	}

	#endregion


	#region Events

	public event EventHandler<FieldEventArgs<BrowserDocumentInfo>>? DocumentInfoChanged;

	protected virtual void OnDocumentInfoChanged(FieldEventArgs<BrowserDocumentInfo> e)
	{
		DocumentInfoChanged?.Invoke(this, e);
	}

	#endregion


	#region IDisposable

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				lock (_lock)
				{
					File.Delete(_tempPath);
				}
			}
			catch
			{
			}
		}
		base.Dispose(disposing);
	}

	#endregion
}
