/*
 * Event data carrying a connection and a company to a handler, with a writable Success flag that
 * the handler can set for the raiser to read back.
 */
using System;
using ZALVATRO.CmCpWebShared;
using ContentManager.DataModel;

namespace ContentManager.UI.Opening
{
    public class ConnectionPickerEventArgs : EventArgs
    {
        public ConnectionInfo ConnectionInfo { get; }

        public CompanyInfo AvailableCompany { get; }

        public bool Success { get; set; }

        public ConnectionPickerEventArgs(ConnectionInfo ci, CompanyInfo ac)
        {
            ConnectionInfo = ci;
            AvailableCompany = ac;
        }
    }
}
