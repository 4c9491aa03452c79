/*
 * Contract for a browser-hosting player: it invokes script functions, runs or clears queued script
 * calls, prints from script, and raises events for script, print and navigation requests.
 */
using System;
using ContentManager.DataModel;

namespace Signage.Browser {
	public interface IBrowserPlayer {
		BrowserKind PreferredBrowser { get; }

		void InvokeScript(string functionName, params object[] parameters);
		void InvokeQueuedScriptCalls();

		void ClearQueuedScriptCalls();

		bool PrintFromScript(string[] args);

		event EventHandler<ScriptEventArgs> ScriptInvocationRequested;
		event EventHandler<PrintBrowserFromScriptEventArgs> PrintFromScriptRequested;

		event EventHandler GoBackRequested;
		event EventHandler GoForwardRequested;
	}
}
