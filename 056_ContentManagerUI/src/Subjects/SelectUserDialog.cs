using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Lets the user pick one of the database's users, listed by name. OK needs a selection;
    /// SelectedUser holds it afterwards.
    /// </summary>
    public class SelectUserDialog : Form
    {
        private readonly ListBox _usersListBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, DisplayMember = nameof(User.Name) };
        private readonly Button _okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };

        public SelectUserDialog(IDataProviderService dataProvider)
        {
            ClientSize = new Size(320, 360);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Padding = new Padding(8);

            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            AcceptButton = _okButton;
            CancelButton = cancelButton;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancelButton, _okButton });
            Controls.Add(_usersListBox);
            Controls.Add(buttons);

            _usersListBox.Items.AddRange(dataProvider.Users.OrderBy(u => u.Name, StringComparer.CurrentCultureIgnoreCase).Cast<object>().ToArray());
            _usersListBox.SelectedIndexChanged += (s, e) => _okButton.Enabled = SelectedUser != null;
            _usersListBox.DoubleClick += (s, e) =>
            {
                if (SelectedUser != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
            _okButton.Enabled = false;
        }

        public User SelectedUser => _usersListBox.SelectedItem as User;
    }
}
