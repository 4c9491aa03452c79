/*
 * Base for content fed by a LiveDataRetriever. The first RetrieveDataAsync creates the retriever,
 * subscribes to its FatalError, NoData and DataUpdated events and starts periodic filter
 * processing. Every call then applies the Filter, Sort and Distinct arguments and executes a
 * query. Data updates are forwarded through OnDataUpdated and errors through OnError, and Dispose
 * detaches and disposes the retriever.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;


namespace Signage.Assets;

public abstract class LiveDataAssets : BaseAssets
{
	#region Fields

	/// <summary>
	/// Hash of the last data received, seeded from the constructor and passed to the retriever when
	/// it is created.
	/// </summary>
	private int? _dataHashCode;
	private LiveDataRetriever? _retriever;

	private readonly object _lock = new();

	#endregion


	#region Constructors

	protected LiveDataAssets(Content content, IPlayerContext context, SizeI? desiredBackgroundSize = null, int? dataHashCode = null)
		: base(content, context, desiredBackgroundSize)
	{
		_dataHashCode = dataHashCode;
	}

	#endregion


	#region Properties

	private IDataRetrieverProperties TypedContent => (IDataRetrieverProperties)Content;

	#endregion


	/// <summary>
	/// Expects RetrieveDataAsync to have created _retriever. Variables in Content are resolved
	/// before FilterEnabled is read.
	/// </summary>
	public void HandleFilterEnablement()
	{
		if (Content is IDataRetrieverProperties dataRetrieverProperties)
		{
			new ResolveVariablesVisitor(Context).DynamicVisit(Content);
			
			_retriever!.IsFilteringEnabled = dataRetrieverProperties.FilterEnabled;
		}
	}

	public virtual void RetrieveDataAsync(Event? sourceEvent, QueryContainer? arguments)
	{
		// The lock makes concurrent calls create only one retriever and keeps argument updates
		// from interleaving with execution.
		lock (_lock)
		{
			if (_retriever is null)
			{
				_retriever = CreateLiveDataRetriever(TypedContent, sourceEvent, _dataHashCode);
				_retriever.FatalError += Retriever_FatalError;
				_retriever.NoData += Retriever_NoData;
				_retriever.DataUpdated += Retriever_DataUpdated;
				_retriever.ProcessFiltersPeriodically(TypedContent.UpdateInterval);
			}

			UpdateRetrieverFromArguments(_retriever, arguments);

			// A location in the arguments redirects this query; otherwise the retriever uses its
			// default source.
			var location = GetLocationFromArguments(arguments);
			if (location == null)
			{
				_retriever.ExecuteAsync();
			}
			else
			{
				_retriever.ExecuteAsync(location);
			}
		}
	}

	/// <summary>
	/// Keys that are absent leave the retriever's earlier Filter, SortRules or DistinctFields in
	/// place, so arguments from a previous call persist.
	/// </summary>
	public static void UpdateRetrieverFromArguments(LiveDataRetriever retriever, QueryContainer? arguments)
	{
		if (arguments != null && arguments.Pairs.TryGetValue("Filter", out var filterArgument))
		{
			retriever.Filter = LiveDataRetriever.FilterFromArgument(filterArgument);
		}

		if (arguments != null && arguments.Pairs.TryGetValue("Sort", out var sortArgument))
		{
			retriever.SortRules = LiveDataRetriever.SortRulesFromArgument(sortArgument);
		}

		if (arguments != null && arguments.Pairs.TryGetValue("Distinct", out var distinctArgument))
		{
			retriever.DistinctFields = LiveDataRetriever.DistinctFromArgument(distinctArgument);
		}
	}

	private void Retriever_FatalError(object? sender, RuntimeErrorEventArgs e)
	{
		if (IsDisposed)
		{
			return;
		}

		OnError(new AssetsErrorEventArgs(e.RuntimeError));
		if (e.RuntimeError != null)
		{
			e.RuntimeError.Message = "Unable to retrieve event data: " + e.RuntimeError.Message;
		}
	}

	private void Retriever_NoData(object? sender, EventArgs e)
	{
		if (IsDisposed)
		{
			return;
		}

		OnError(new AssetsErrorEventArgs(new RuntimeError("Live data retrieval was successful, but there was no data to show - possibly due to filters or joins.") { IsFatal = false }));
	}

	private void Retriever_DataUpdated(object? sender, LiveDataEventArgs e)
	{
		if (IsDisposed)
		{
			return;
		}

		// Remembered as the newest hash; it is used only when a retriever is created.
		_dataHashCode = e.DataHashCode;

		OnDataUpdated(e);
	}

	#region Generic LiveDataRetrieval

	public event EventHandler<LiveDataEventArgs>? DataUpdated;

	protected virtual void OnDataUpdated(LiveDataEventArgs e)
	{
		DataUpdated?.Invoke(this, e);
	}

	#endregion

	public virtual void RetrieveAsync(Event? sourceEvent, QueryContainer? arguments)
	{
		RetrieveDataAsync(sourceEvent, arguments);
	}

	#region IDisposable

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			LiveDataRetriever? retriever;
			// The field is swapped out under the lock so a concurrent RetrieveDataAsync cannot
			// reach the retriever being torn down; unsubscribing and disposal then happen outside
			// the lock.
			lock (_lock)
			{
				retriever = _retriever;
				_retriever = null;
			}
			if (retriever != null)
			{
				retriever.FatalError -= Retriever_FatalError;
				retriever.NoData -= Retriever_NoData;
				retriever.DataUpdated -= Retriever_DataUpdated;
				retriever.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	#endregion
}
