using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZALVATRO.OpenIdConnectControls.WinForms
{
    /// <summary>
    /// A WebBrowser that also raises the hosted browser's BeforeNavigate2, DocumentComplete and
    /// NavigateError events (DWebBrowserEvents2), with post data, headers and HTTP status.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie _cookie;

        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        public event EventHandler<DocumentCompleteEventArgs> DocumentComplete;
        public event EventHandler<NavigateErrorEventArgs> NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            _cookie?.Disconnect();
            _cookie = null;
            base.DetachSink();
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        internal interface DWebBrowserEvents2
        {
            [DispId(250)]
            void BeforeNavigate2([MarshalAs(UnmanagedType.IDispatch)] object pDisp, ref object url, ref object flags,
                ref object targetFrameName, ref object postData, ref object headers, ref bool cancel);

            [DispId(259)]
            void DocumentComplete([MarshalAs(UnmanagedType.IDispatch)] object pDisp, ref object url);

            [DispId(271)]
            void NavigateError([MarshalAs(UnmanagedType.IDispatch)] object pDisp, ref object url, ref object frame,
                ref object statusCode, ref bool cancel);
        }

        [ClassInterface(ClassInterfaceType.None)]
        private class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly ExtendedWebBrowser _owner;

            public EventSink(ExtendedWebBrowser owner)
            {
                _owner = owner;
            }

            public void BeforeNavigate2(object pDisp, ref object url, ref object flags, ref object targetFrameName,
                ref object postData, ref object headers, ref bool cancel)
            {
                var e = new BeforeNavigateEventArgs(url as string, targetFrameName as string, postData as byte[], headers as string);
                _owner.BeforeNavigate?.Invoke(_owner, e);
                cancel = e.Cancel;
            }

            public void DocumentComplete(object pDisp, ref object url)
            {
                _owner.DocumentComplete?.Invoke(_owner, new DocumentCompleteEventArgs(url as string));
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                var e = new NavigateErrorEventArgs(url as string, frame as string, statusCode is int code ? code : 0);
                _owner.NavigateError?.Invoke(_owner, e);
                cancel = e.Cancel;
            }
        }
    }
}
