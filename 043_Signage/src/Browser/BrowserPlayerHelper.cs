/*
 * Implements script calls, printing and seek commands for browser players by raising events that a
 * browser host handles. A script call is first offered to ScriptInvocationRequested. If no handler
 * reports it as done through DidInvoke, the call is queued under a lock. InvokeQueuedScriptCalls
 * later replays the queue in order and stops at the first call that still fails. Print and seek
 * commands translate script arguments into PrintFromScriptRequested, GoBackRequested and
 * GoForwardRequested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Base;
using static Logging;

namespace Signage.Browser
{
    internal class BrowserPlayerHelper : IBrowserPlayer
    {
        #region Public Fields

        /// <summary>
        /// Query keys that SendMessage and InvokeScript(QueryContainer) look for.
        /// </summary>
        public static readonly string
            ArgumentKeyHtml = "Html",
            ArgumentKeyRemove = "Remove",
            ArgumentKeyScript = "Script",
            ArgumentKeyScriptArg = "ScriptArg";

        #endregion  // Public Fields

        #region Private/Internal Properties

        /// <summary>
        /// A queue of script calls that should be made once the content is fully loaded.
        /// </summary>
        private readonly Queue<Tuple<string, object[]>> _queuedScriptCalls = new Queue<Tuple<string, object[]>>();

        /// <summary>
        /// Always reports Trident.
        /// </summary>
        public BrowserKind PreferredBrowser => BrowserKind.Trident;

        #endregion  // Private/Internal Properties

        #region Script Invocation

        /// <summary>
        /// Invokes the script function with the given name and arguments.
        /// <para>Any calls made to this method before the content is fully loaded are queued and called once the content is ready.</para>
        /// </summary>
        public void InvokeScript(string functionName, params object[] parameters)
        {
            // A handler sets DidInvoke when the browser actually ran the function; otherwise the
            // call is kept for later.
            var invokeArgs = new ScriptEventArgs(functionName, parameters);
            OnScriptInvocationRequested(invokeArgs);

            if (invokeArgs.DidInvoke)
                return;

            // Every read or write of the queue takes this same lock.
            lock (_queuedScriptCalls)
            {
                _queuedScriptCalls.Enqueue(new Tuple<string, object[]>(functionName, parameters));
            }
        }

        /// <summary>
        /// Invokes the script function named by the "Script" argument, passing the "ScriptArg"
        /// argument when there is one.
        /// </summary>
        public void InvokeScript(QueryContainer arguments)
        {
            // Does nothing without a "Script" entry.
            if (arguments == null || !arguments.Pairs.TryGetValue(ArgumentKeyScript, out var functionName))
                return;

            // Passes at most one argument, the string value of "ScriptArg". For example,
            // Script=setSlide and ScriptArg=3 calls setSlide with the single argument "3", and
            // without ScriptArg it is called with no arguments.
            var parameters = arguments.Pairs.TryGetValue(ArgumentKeyScriptArg, out var scriptArg)
                ? new object[] { scriptArg }
                : new object[0];
            InvokeScript(functionName, parameters);
        }

        /// <summary>
        /// Invokes any previously queued calls to scripts. To be invoked once the content is ready (e.g. once the DOM is complete).
        /// </summary>
        public void InvokeQueuedScriptCalls()
        {
            lock (_queuedScriptCalls)
            {
                while (_queuedScriptCalls.Count > 0)
                {
                    // Peeks instead of dequeuing, so a call that fails stays at the head and order
                    // is preserved for the next replay.
                    var peeked = _queuedScriptCalls.Peek();
                    var e = new ScriptEventArgs(peeked.Item1, peeked.Item2);
                    // The event is raised while the lock is held, so handlers run inside it.
                    OnScriptInvocationRequested(e);
                    if (!e.DidInvoke)
                        return;

                    // The lock is re-entrant, so a handler on the same thread can clear the queue
                    // during the call; this check avoids a Dequeue on an empty queue, which would
                    // throw.
                    if (_queuedScriptCalls.Any())
                        _queuedScriptCalls.Dequeue();
                }
            }
        }

        public void ClearQueuedScriptCalls()
        {
            lock (_queuedScriptCalls)
            {
                _queuedScriptCalls.Clear();
            }
        }

        public event EventHandler<ScriptEventArgs> ScriptInvocationRequested;

        protected virtual void OnScriptInvocationRequested(ScriptEventArgs e)
        {
            ScriptInvocationRequested?.Invoke(this, e);
        }

        public event EventHandler<PrintBrowserFromScriptEventArgs> PrintFromScriptRequested;

        protected virtual void OnPrintFromScriptRequested(PrintBrowserFromScriptEventArgs e)
        {
            PrintFromScriptRequested?.Invoke(this, e);
        }

        public bool PrintFromScript(string[] args)
        {
            // Shows the print dialog only when the first argument, with its quotes removed, equals
            // "ShowDialog" ignoring case, such as "\"showdialog\"".
            var showDialog = args.Length > 0 && String.Equals(ZalvaTro.Base.Text.RemoveQuotes(args[0]), "ShowDialog", StringComparison.CurrentCultureIgnoreCase);
            var e = new PrintBrowserFromScriptEventArgs(showDialog, args);
            OnPrintFromScriptRequested(e);
            return e.Result;
        }

        public bool SeekFromScript(string[] args)
        {
            // Returns false only for missing arguments. Any first word, even an unrecognized one,
            // returns true; unrecognized words raise no event.
            if (args == null || args.Length < 1)
                return false;

            // Lower-cased first, so "FF" and "ff" both go forward.
            switch (args[0].ToLowerInvariant())
            {
                case "prev":
                case "back":
                case "rew":
                    OnGoBackRequested(EventArgs.Empty);
                    break;
                case "next":
                case "forth":
                case "ff":
                    OnGoForwardRequested(EventArgs.Empty);
                    break;
            }

            return true;
        }

        public event EventHandler GoBackRequested;

        protected virtual void OnGoBackRequested(EventArgs e)
        {
            GoBackRequested?.Invoke(this, e);
        }

        public event EventHandler GoForwardRequested;

        protected virtual void OnGoForwardRequested(EventArgs e)
        {
            GoForwardRequested?.Invoke(this, e);
        }
        #endregion  // Script Invocation
    }
}
