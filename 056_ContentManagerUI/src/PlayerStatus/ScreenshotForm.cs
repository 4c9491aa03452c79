/*
 * Modal window for a player screenshot, with no taskbar entry, icon, minimize or maximize box.
 * KeyPreview lets the form see key presses before its controls do, so Escape closes it.
 */
using ContentManager.UI.Controls;
using System.Windows.Forms;

namespace ContentManager.UI.PlayerStatus
{
    public class ScreenshotForm : ConstrainedSizeForm
    {
        public ScreenshotForm()
        {
            // keyboard input
            this.KeyPreview = true;

            // form styling
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = FormBorderStyle.Sizable;
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
    }
}
