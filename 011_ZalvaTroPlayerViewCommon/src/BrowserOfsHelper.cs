using Signage.Browser;
using System.Runtime.InteropServices;

namespace ZalvaTro.PlayerViewCommon
{
    /// <summary>
    /// Exposed to COM so page script can call back into the player through a hosted browser.
    /// </summary>
    [ComVisible(true)]
    public class BrowserOfsHelper
    {
        private readonly IBrowserOfs _view;

        /// <summary>
        /// Every call is forwarded to this view. No state is kept here.
        /// </summary>
        public BrowserOfsHelper(IBrowserOfs view)
        {
            _view = view;
        }

        /// <summary>
        /// May be called by a player view to get a url with dynamic parameters replaced with their actual values.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <returns>The resulting url.</returns>
        public virtual string? GetUrl(string url) => _view.GetUrl(url);

        /// <summary>
        /// Expands a string with markup into a rendereable value.
        /// </summary>
        /// <param name="markup">The markup string</param>
        /// <returns>The value to display.</returns>
        public virtual string? MarkupValue(string markup) => _view.MarkupValue(markup);

        /// <summary>
        /// Used to run script from browser back into the player. Useful for external .NET WinForms based components.
        /// </summary>
        /// <param name="script">The script.</param>
        public virtual void RunScript(string script) => _view.RunScript(script);

        /// <summary>
        /// Returns the contents of a cached local file.
        /// </summary>
        /// <remarks>This method returns the base-64 encoded binary data from a local file. The location parameter is JSON instance of <see cref="ContentManager.DataModel.DynamicUrl"/>.</remarks>
        public string GetData(string jsonLocation) => _view.GetData(jsonLocation);
    }
}
