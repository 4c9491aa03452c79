/*
 * Creates a new markup parser on every call.
 */
namespace ZalvaTro.Download.Markup
{
    public interface IMarkupParserFactory
    {
        IMarkupParser Create();
    }
}
