using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Picks one user or group from the subjects its owner lists in <see cref="SubjectListControl"/>. OK is enabled
    /// only while a subject is selected; a double-click on one accepts it.
    /// </summary>
    public class SelectSubjectDialog : Form
    {
        readonly Button _okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };

        public SelectSubjectDialog()
        {
            Text = "Select User or Group";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            SubjectListControl = new SubjectListControl { Dock = DockStyle.Fill };
            SubjectListControl.SelectedSubjectChanged += (s, e) => _okButton.Enabled = SubjectListControl.SelectedSubject != null;
            SubjectListControl.ListBox.DoubleClick += (s, e) =>
            {
                if (SubjectListControl.SelectedSubject != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };

            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(_okButton);
            AcceptButton = _okButton;
            CancelButton = cancelButton;

            Controls.Add(SubjectListControl);
            Controls.Add(buttons);
            ClientSize = new Size(300, 320);
        }

        public SubjectListControl SubjectListControl { get; }
    }
}
