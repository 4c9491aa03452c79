/*
 * Declares variable lookup, machine variable listing and syntax parsing. Syntax reports through
 * didMatch whether the text matched.
 */
using System.Collections.Generic;

namespace ZalvaTro.Download.Markup
{
    public interface IMarkupParser
    {
        bool TryGetVariable(string text, out Directive directive);
        IEnumerable<Directive> MachineVariables(string text);

        Syntax Syntax(string text, out bool didMatch);
    }
}
