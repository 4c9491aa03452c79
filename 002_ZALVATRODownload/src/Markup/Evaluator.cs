/*
 * Parses markup text into a syntax tree and evaluates it against a live-data container, and also
 * pulls variable names out of Var directives; the parser comes from Parsing.CreateParser unless
 * one is supplied.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZalvaTro.Download.Markup
{
	public class Evaluator
	{
		private readonly IMarkupParser _parser;

		public Evaluator()
			: this(null)
		{
		}

		private Evaluator(IMarkupParser parser)
		{
			_parser = parser ?? Parsing.CreateParser();
		}

		public string Value(string text, LiveDataContainer container)
		{
			int index = -1;
			return Value(text, container, ref index);
		}

		public string Value(string text, LiveDataContainer container, ref int index)
		{
         Syntax syntax = _parser.Syntax(text, out bool hasDirective);
         string value = syntax.Value(container, ref index);
         // Text counts as having a directive only if the parser reported one and some component is
         // not plain LiteralText; otherwise index is reset to 0 for the caller.
         hasDirective = hasDirective && !syntax.Components.All((component) => component is LiteralText);
			if (!hasDirective)
			{
				index = 0;
			}
			return value;
		}

		public bool TryGetVariable(string text, out string variableName)
		{
			// Only Var directives count; a Prop directive carries the same builtin type but yields
			// false here.
			if (_parser.TryGetVariable(text, out Directive d) && d.Type == DirectiveType.Var)
			{
				variableName = VariableNameFromDirective(d);
			}
			else
			{
				variableName = null;
			}
			return variableName != null;
		}

		private static string VariableNameFromDirective(Directive directive)
		{
			// The casts assume the FreeFormBuiltinData and MachineVariableBuiltin wrapping
			// Directive uses for Var and Prop; any other directive throws InvalidCastException.
			return ((MachineVariableBuiltin)((FreeFormBuiltinData)directive.Data).Builtin).VariableName;
		}

		public IEnumerable<string> MachineVariables(string text)
		{
			return _parser.MachineVariables(text).Select(VariableNameFromDirective).ToList();
		}
	}
}
