// Stand-in for Microsoft's ReportViewer (Microsoft.Reporting.WinForms), not served by any registry for net48.
// A WinForms control that renders nothing: it only holds the processing mode and the local report.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode
    {
        Local,
        Remote
    }

    public partial class ReportViewer : UserControl
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
        }

        public ProcessingMode ProcessingMode { get; set; }

        public LocalReport LocalReport { get; }
    }
}
