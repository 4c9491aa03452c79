/*
 * Creates a DataParser for a given DataFormat, handed a player context and a file retriever.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Parsers;

public interface IDataParserFactory
{
    DataParser Create( DataFormat format, IPlayerContext context, IFileRetriever fileRetriever );
}
