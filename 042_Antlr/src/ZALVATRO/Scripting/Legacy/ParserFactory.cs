using ZalvaTro.Download.Markup;
using ZALVATRO.Scripting.Antlr;

namespace ZALVATRO.Scripting.Legacy
{
    /// <summary>
    /// The markup parser factory a player picks with its UseLegacyMarkupParser setting. The tree
    /// holds no separate legacy parser, so this hands out the markup parser with error recovery
    /// on: a malformed tag is reported and skipped, and the rest of the text is still parsed.
    /// </summary>
    public class ParserFactory : IMarkupParserFactory
    {
        public IMarkupParser Create() => new MarkupParserFactory { Recover = true }.Create();
    }
}
