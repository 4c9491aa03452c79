using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Controls;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Picks one user or group from the subjects its owner lists in <see cref="SubjectListControl"/>. OK is enabled
    /// only while a subject is selected; a double-click on one accepts it.
    /// </summary>
    public class SelectSubjectDialog : Form
    {
        readonly Button _okButton;

        public SelectSubjectDialog()
        {
            SubjectListControl = new SubjectListControl { Dock = DockStyle.Fill };
            Controls.Add(SubjectListControl);
            _okButton = DialogLayout.Initialize(this, "Select User or Group", new Size(300, 320));
            _okButton.Enabled = false;
            SubjectListControl.SelectedSubjectChanged += (s, e) => _okButton.Enabled = SubjectListControl.SelectedSubject != null;
            SubjectListControl.ListBox.DoubleClick += (s, e) =>
            {
                if (SubjectListControl.SelectedSubject != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        public SubjectListControl SubjectListControl { get; }
    }
}
