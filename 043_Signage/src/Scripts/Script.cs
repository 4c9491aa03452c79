using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Signage.Scripts
{
    /// <summary>
    /// This class contains multiple <see cref="ScriptStatement">script statements</see>.
    /// </summary>
    internal class Script : IEnumerable<ScriptStatement>
    {
        /// <summary>
        /// One shared empty instance.
        /// </summary>
        public readonly static Script Empty = new Script(Enumerable.Empty<ScriptStatement>());

        /// <summary>
        /// Create a script using the specified set of statements.
        /// </summary>
        /// <param name="statements">The set of statements to include in this script.</param>
        public Script(IEnumerable<ScriptStatement> statements)
        {
            // Null becomes an empty sequence. The sequence is stored as given, so a lazy query is
            // re-run on every enumeration.
            Statements = statements ?? Enumerable.Empty<ScriptStatement>();
        }

        /// <summary>
        /// Gets the set of statements that comprise this script.
        /// </summary>
        public IEnumerable<ScriptStatement> Statements { get; private set; }

        public IEnumerator<ScriptStatement> GetEnumerator()
        {
            return Statements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            // One statement per line, each formatted by its own ToString.
            return string.Join(Environment.NewLine, Statements);
        }
    }
}
