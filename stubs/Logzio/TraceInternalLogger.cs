// Stand-in for the Logz.io shipper library (not served by any registry): default diagnostic log, written to Trace.
using System;
using System.Diagnostics;

namespace Logzio.DotNet.Core.InternalLogger
{
    public class TraceInternalLogger : IInternalLogger
    {
        public void Log(Exception ex, string message, params object[] args)
        {
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            Trace.WriteLine(ex == null ? "Logz.io: " + text : "Logz.io: " + text + Environment.NewLine + ex);
        }
    }
}
