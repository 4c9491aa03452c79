using System.Windows.Documents;

namespace ZalvaTro.PlayerViewWpf
{
    /// <summary>
    /// The document source a paginator reports as its Source: it only hands back that paginator.
    /// </summary>
    internal class PaginatorSource : IDocumentPaginatorSource
    {
        public PaginatorSource(DocumentPaginator paginator)
        {
            DocumentPaginator = paginator;
        }

        public DocumentPaginator DocumentPaginator { get; }
    }
}
