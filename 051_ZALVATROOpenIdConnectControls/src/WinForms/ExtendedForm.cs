/*
 * A Form that can close itself when Escape is pressed, if CloseOnEscape is enabled.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZALVATRO.OpenIdConnectControls.WinForms
{
    public class ExtendedForm : Form
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CloseOnEscape { get; set; }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Close is queued with BeginInvoke rather than run inside key processing. Returning
            // true marks the key as handled.
            if (CloseOnEscape && (keyData == Keys.Escape))
            {
                BeginInvoke(new Action(Close));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
