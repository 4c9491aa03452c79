/*
 * Abstracts the host window for the browser; operations treat its Disposed event as cancellation.
 */
using System;

namespace ZALVATRO.OpenIdConnectControls
{
    public interface IWindow : IDisposable
    {
        event EventHandler Closed;
        event EventHandler Disposed;

        void Show();

        void Hide();

        void Close();

        void AddBrowser(IWebBrowser browser);        
    }
}
