using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;

namespace Signage.Scripts
{
    /// <summary>
    /// This class parses one line within a script such as Intangible.LoadImage("Assets/Image View 1/default/1.jpg").
    /// </summary>
    internal class LineParser
    {
        private readonly string _line;
        private readonly LiveDataContainer _container;
        private ScriptStatement _statement;

        /// <summary>
        /// Create a line parser using the specified line text.
        /// </summary>
        /// <param name="line">The line to parse.</param>
        /// <param name="container">Optional variable container for evaluating templated code found in the statement.</param>
        public LineParser(string line, LiveDataContainer container)
        {
            _line = (line ?? string.Empty).Trim();
            _container = container;
        }

        /// <summary>
        /// Gets a script statement that was parsed from this line object's original input.
        /// </summary>
        public ScriptStatement Statement
        {
            get
            {
                // Built once and never null; an unparsable line becomes ScriptStatement.Empty.
                if(_statement == null)
                    _statement = CreateStatement() ?? ScriptStatement.Empty;

                return _statement;
            }
        }

        private ScriptStatement CreateStatement()
        {
            // Blank lines and whole-line // comments produce no statement.
            if(String.IsNullOrEmpty(_line) || _line.StartsWith("//"))
                return null;

            Match lineMatch = LineMatcher.Match(_line);

            if(!lineMatch.Success)
            {
                Logging.Logger.Warn("ScriptParser: Failed to parse script line: " + _line + ".");
                return null;
            }

            string invokeText = lineMatch.Groups["invoke"].Value;
            // The invocation text is evaluated against the container before being split, so
            // templated targets and methods are resolved first.
            invokeText = new Evaluator().Value(invokeText, _container);

            InvocationParser invocation = new InvocationParser(invokeText);

            if(!invocation.Success)
                return null;

            string[] args = ArgsFromLineMatch(lineMatch).ToArray();

            return new ScriptStatement(invocation.Target, invocation.Index, invocation.Method, args);
        }

        /// <summary>
        /// The arguments group is greedy: it ends at the last ')' that can be followed only by
        /// semicolons, an optional // comment and the end of the line. For example, Foo(a, (b));
        /// gives "a, (b)".
        /// </summary>
        private readonly static Regex LineMatcher = new Regex(
            @"((?<invoke>[^(\(]+)\((?<arguments>.*)\))?(\s*;)*(\s*//.*)?$",
            RegexOptions.Compiled);

        private IEnumerable<string> ArgsFromLineMatch(Match lineMatch)
        {
            string argsText = lineMatch.Groups["arguments"].Value;

            Evaluator eval = new Evaluator();

            // Each argument is evaluated after splitting, so commas produced by evaluation never
            // create extra arguments.
            return new ArgumentCollector(argsText).Arguments.Select(arg => eval.Value(arg, _container));
        }
    }
}
