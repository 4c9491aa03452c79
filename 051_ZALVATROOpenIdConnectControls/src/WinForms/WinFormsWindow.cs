/*
 * Wraps an ExtendedForm as an IWindow, forwarding the form's FormClosed and Disposed events as
 * Closed and Disposed. A form shown non-modally with Show is disposed when closed. So a user
 * closing the window reaches the operation as a Disposed event, which it treats as cancellation.
 */
using System;
using System.Windows.Forms;

namespace ZALVATRO.OpenIdConnectControls.WinForms
{
    public class WinFormsWindow : IWindow
    {
        private readonly ExtendedForm _form;

        public ExtendedForm Form => _form;

        public WinFormsWindow()
        {
            _form = new ExtendedForm();
            _form.FormClosed += (o, e) =>
            {
                OnClosed(e);
            };

            _form.Disposed += (o, e) =>
            {
                OnDisposed(e);
            };            
        }

        public event EventHandler Closed;

        protected virtual void OnClosed(EventArgs e)
        {
            Closed?.Invoke(this, e);
        }

        public event EventHandler Disposed;

        private void OnDisposed(EventArgs e)
        {
            Disposed?.Invoke(this, e);
        }

        /// <summary>
        /// Only WinFormsEdgeWebBrowser is accepted; any other IWebBrowser makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void AddBrowser(IWebBrowser browser)
        {
            AddBrowser((WinFormsEdgeWebBrowser)browser);
        }

        private void AddBrowser(WinFormsEdgeWebBrowser browserControl)
        {
            // The control is added without setting Dock; callers can use SetDockStyle on the
            // browser to size it.
            _form.Controls.Add(browserControl.Browser);
        }

        public void Close()
        {
            _form.Close();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        public void Hide()
        {
            _form.Hide();
        }

        public void Show()
        {
            _form.Show();
        }
    }
}
