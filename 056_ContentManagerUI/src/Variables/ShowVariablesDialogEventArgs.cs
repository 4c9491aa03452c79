/*
 * Event data that carries a text, an editable variable dictionary and a player context to whoever
 * shows the variables dialog. The handler writes Result, and may replace Variables, to report
 * back.
 */
using System;
using System.Collections.Generic;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Variables
{
    public class ShowVariablesDialogEventArgs : EventArgs
    {
        public ShowVariablesDialogEventArgs(string text, IDictionary<string, string> variables, IPlayerContext context)
        {
            Text = text;
            Variables = variables;
            Context = context;
        }

        public string Text { get; }

        /// <summary>
        /// Settable so the handler can return an edited dictionary in place of the one passed in.
        /// </summary>
        public IDictionary<string, string> Variables { get; set; }

        public IPlayerContext Context { get; }

        public bool Result { get; set; }
    }
}
