/*
 * Identifies a cached document by three things: its URL, the channel of its player context and its
 * strategy. The cache compares keys with this rather than with object identity.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal class CachedDocumentKey
{
	private readonly DynamicUrl _url;

	private readonly IPlayerContext _context;

	private readonly StrategyInfo _strategyInfo;

	public CachedDocumentKey(CachedDocument doc)
		: this(doc.DynamicUrl, doc.Context, doc.StrategyInfo)
	{
	}

	public CachedDocumentKey(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo)
	{
		_url = url;
		_context = context;
		_strategyInfo = strategyInfo;
	}

	public bool Matches(CachedDocument doc)
	{
		return Matches(doc.DynamicUrl, doc.Context, doc.StrategyInfo);
	}

	public bool Matches(CachedDocumentKey key)
	{
		return Matches(key._url, key._context, key._strategyInfo);
	}

	public bool Matches(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo)
	{
		// Only the context's channel is compared, not the whole context. So two different contexts
		// on the same channel with the same URL and a matching strategy find the same document.
		return strategyInfo.Matches(_strategyInfo) && url.Equals(_url) && context.Channel.Equals(_context.Channel);
	}
}
