// Stand-in for Microsoft's ReportViewer (Microsoft.Reporting.WinForms): the events, event data and the Reset /
// RefreshReport calls the WPF report dialog (013) uses. Nothing is rendered: RefreshReport raises RenderingBegin and,
// unless it is cancelled, RenderingComplete; Reset drops the loaded definition, parameter values and data sources.
using System;
using System.ComponentModel;

namespace Microsoft.Reporting.WinForms
{
    public class DrillthroughEventArgs : CancelEventArgs
    {
    }

    public class HyperlinkEventArgs : CancelEventArgs
    {
    }

    public class ReportParametersEventArgs : CancelEventArgs
    {
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
    }

    public class ReportErrorEventArgs : EventArgs
    {
        public ReportErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public class RenderingCompleteEventArgs : EventArgs
    {
        public RenderingCompleteEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public partial class LocalReport
    {
        public event EventHandler<SubreportProcessingEventArgs> SubreportProcessing;

        internal void Reset()
        {
            _definition = null;
            _values.Clear();
            DataSources.Clear();
        }
    }

    public partial class ReportViewer
    {
        public event EventHandler<DrillthroughEventArgs> Drillthrough;

        public event CancelEventHandler RenderingBegin;

        public event EventHandler<RenderingCompleteEventArgs> RenderingComplete;

        public event EventHandler<HyperlinkEventArgs> Hyperlink;

        public event CancelEventHandler ReportRefresh;

        public event EventHandler<ReportParametersEventArgs> SubmittingParameterValues;

        public event EventHandler<ReportErrorEventArgs> ReportError;

        /// <summary>Drops the loaded report.</summary>
        public void Reset()
        {
            LocalReport.Reset();
        }

        /// <summary>Raises RenderingBegin and, unless a handler cancels it, RenderingComplete.</summary>
        public void RefreshReport()
        {
            var begin = new CancelEventArgs();
            RenderingBegin?.Invoke(this, begin);
            if (begin.Cancel)
                return;
            RenderingComplete?.Invoke(this, new RenderingCompleteEventArgs(null));
        }
    }
}
