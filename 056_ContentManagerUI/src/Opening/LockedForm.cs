using System.Drawing;
using System.Windows.Forms;
using ContentManager.Services;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// Tells that another user holds the database open (who and on which computer). Ignore (open anyway) ends it
    /// with DialogResult.Ignore; Cancel leaves the database alone.
    /// </summary>
    public class LockedForm : Form
    {
        public LockedForm(LockInfo lockInfo)
        {
            Text = "Database Locked";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 120);

            var message = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(396, 60),
                Text = string.Format("The database is in use by {0} on {1}. Opening it anyway may lose their changes or yours.",
                    string.IsNullOrEmpty(lockInfo?.UserName) ? "another user" : lockInfo.UserName,
                    string.IsNullOrEmpty(lockInfo?.Computer) ? "another computer" : lockInfo.Computer),
            };
            var ignoreButton = new Button { Text = "Open Anyway", DialogResult = DialogResult.Ignore, Location = new Point(222, 84), Width = 100 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(330, 84), Width = 78 };
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { message, ignoreButton, cancelButton });
        }
    }
}
