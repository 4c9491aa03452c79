/*
 * Collects variable directives from a markup parse tree while a tree walker visits it. A path pair
 * whose opening name is var (any case) yields a directive from its value. When
 * IncludeNCalcVariables is set, expression names written as [&var:...] yield one too. Results keep
 * walk order and may contain duplicates.
 */
using System;
using System.Collections.Generic;
using Antlr4.Runtime.Tree;
using ZalvaTro.Download.Markup;

namespace ZALVATRO.Scripting.Antlr
{
    internal class MachineVariableExtractor : MarkupParserBaseListener
    {
        private readonly List<Directive> _machineVariables = [];

        public bool IncludeNCalcVariables { get; set; }

        public IEnumerable<Directive> MachineVariables => _machineVariables.AsReadOnly();

        private void AddMachineVariable(string varName)
        {
            _machineVariables.Add(Directive.CreateVar(varName));
        }

        public override void EnterName_path(MarkupParser.Name_pathContext context)
        {
            string name = MarkupSyntaxer.NameFromOpenNode(context.OPEN_PATH_PAIR());

            if ("var".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                string varName = context.PATH_PAIR_VALUE().GetText();

                AddMachineVariable(varName);
            }
        }

        public override void EnterNcalc_exp(MarkupParser.Ncalc_expContext context)
        {
            // Read on every entry, so the flag must be set before the walk starts.
            if (IncludeNCalcVariables)
            {
                // Add a directive for each NCALC_NAME terminal node if it starts with "[&var:"
                foreach (ITerminalNode nameNode in context.NCALC_NAME())
                {
                    ProcessNCalcName(nameNode);
                }
            }
        }

        private void ProcessNCalcName(ITerminalNode nameNode)
        {
            const string collectionKey = "[&var:";
            string name = nameNode.GetText();

            // The prefix match ignores case, and the last character is dropped as the closing
            // bracket. For example, [&var: foo ] has length 12, so Substring(6, 12 - 6 - 1 = 5)
            // gives " foo ", which is trimmed to foo.
            if (name.StartsWith(collectionKey, StringComparison.InvariantCultureIgnoreCase))
            {
                // Strip prefix/suffix
                string varName = name.Substring(collectionKey.Length, name.Length - collectionKey.Length - "]".Length).Trim();

                AddMachineVariable(varName);
            }
        }
    }
}
