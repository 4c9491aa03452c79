/*
 * Carries the text, variable map and player context for a variables dialog. Variables and Result
 * are settable, so a handler can hand back an edited map and an outcome for the raiser to read.
 */
using ZalvaTro.Download.Context;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Variables
{
	public class ShowVariablesDialogEventArgs : System.EventArgs
	{
		public ShowVariablesDialogEventArgs(string text, IDictionary<string, string> variables, IPlayerContext context)
		{
			Text = text;
			Variables = variables;
			Context = context;
		}

		public string Text { get; }

		public IDictionary<string, string> Variables { get; set; }

		public IPlayerContext Context { get; }

		public bool Result { get; set; }
	}
}
