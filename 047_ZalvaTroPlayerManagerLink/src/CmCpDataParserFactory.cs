using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Selects a <see cref="DataParser"/> instance appropriate for a <see cref="DataFormat"/>
    /// instance.
    /// </summary>
    public class CmCpDataParserFactory : IDataParserFactory
    {
        /// <inheritdoc />
        public DataParser Create(DataFormat format, IPlayerContext context, IFileRetriever? fileRetriever)
        {
            // Excel formats are handled locally; every other format goes to a new default
            // DataParserFactory.
            return format switch
            {
                ExcelDataFormat excel => new ExcelDataParser(context, excel),
                _ => new DataParserFactory().Create(format, context, fileRetriever),
            };
        }
    }
}
