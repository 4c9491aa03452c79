/*
 * Turns raw script text into a Script of statements, one candidate per line, parsing lazily on
 * first access and caching the result. A null script is treated as empty text.
 */
using System;
using System.Linq;

namespace Signage.Scripts
{
    class ScriptParser
    {
        private readonly string _scriptText;
        private readonly ZalvaTro.Download.LiveData.LiveDataContainer _container;

        private Script _script;

        public ScriptParser(string script, ZalvaTro.Download.LiveData.LiveDataContainer container)
        {
            _scriptText = script ?? string.Empty;
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public Script Script => _script ?? (_script = CreateScript());

        private Script CreateScript()
        {
            // Splitting on '\r' and '\n' separately turns a CRLF pair into an extra empty piece;
            // pieces that parse to an empty statement are dropped here.
            return new Script(
                _scriptText
                .Split('\r', '\n')
                .Select(line => StatementFromLine(line))
                .Where(statement => !statement.IsEmpty));
        }

        private ScriptStatement StatementFromLine(string line)
            => new LineParser(line, _container).Statement;
    }
}
