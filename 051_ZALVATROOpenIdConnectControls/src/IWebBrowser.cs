/*
 * Abstracts the embedded browser that operations drive: it raises navigation events, and takes
 * navigation and visibility commands plus a list of page elements to hide after loads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVATRO.OpenIdConnectControls
{
    public interface IWebBrowser : IDisposable
    {
        event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        event EventHandler<NavigateErrorEventArgs> NavigateError;        
        event EventHandler<DocumentCompleteEventArgs> DocumentComplete;

        void Show();
        void Hide();
        Task NavigateAsync(string uri);
        void Stop();

        /// <summary>
        /// Each tuple pairs a CSS selector with class names, which RemoveUnwantedItems uses to hide
        /// matching elements.
        /// </summary>
        void AddItemsToRemove(IEnumerable<Tuple<string, IEnumerable<string>>> itemsToRemove);
        void RemoveUnwantedItems();        
    }    
}
