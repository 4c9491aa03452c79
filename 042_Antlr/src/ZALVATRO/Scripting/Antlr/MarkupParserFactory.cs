/*
 * Builds a new parser on each Create call with the current Recover setting, which defaults to
 * false.
 */
using ZalvaTro.Download.Markup;

namespace ZALVATRO.Scripting.Antlr
{
    public class MarkupParserFactory : IMarkupParserFactory
    {
        public bool Recover { get; set; } = false;
        public IMarkupParser Create() => new ZalvatroMarkupParser(Recover);
    }
}
