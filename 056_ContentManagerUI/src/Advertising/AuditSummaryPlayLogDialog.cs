/*
 * Progress window with a public progress bar and two public labels for outside updates.
 */
using System.Windows.Forms;

namespace ContentManager.UI.Advertising
{
    public partial class AuditSummaryPlayLogDialog : Form
    {
        public AuditSummaryPlayLogDialog()
        {
            InitializeComponent();
        }
    }

}
