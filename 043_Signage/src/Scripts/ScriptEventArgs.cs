using System;

namespace Signage.Scripts
{
    /// <summary>
    /// Event arguments when executing an object in a script.
    /// </summary>
    public class ScriptEventArgs : EventArgs
    {
        /// <summary>
        /// Create an ScriptEventArgs object wrapping the specified statement.
        /// </summary>
        /// <param name="statement">The statement to wrap.</param>
        public ScriptEventArgs(ScriptStatement statement)
        {
            // Not checked for null.
            Statement = statement;
        }

        /// <summary>
        /// Gets a flag indicating if the script invocation was handled in event handling.
        /// </summary>
        public bool DidInvoke { get; set; }

        /// <summary>
        /// Gets the statement.
        /// </summary>
        public ScriptStatement Statement { get; }
    }
}
