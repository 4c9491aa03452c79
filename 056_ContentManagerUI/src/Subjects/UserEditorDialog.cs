using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Edits a user's name, description, e-mail address, password and administrator flag. A user needs a name no
    /// other user holds, and a password typed twice the same.
    /// </summary>
    public class UserEditorDialog : Form
    {
        /// <summary>Asks the owner for the user being edited (it keeps its own name).</summary>
        public class NeedUserEventArgs : EventArgs
        {
            public User User { get; set; }
        }

        readonly IDataProviderService _dataProviderService;
        readonly TextBox _nameTextBox = new TextBox();
        readonly TextBox _descriptionTextBox = new TextBox();
        readonly TextBox _emailTextBox = new TextBox();
        readonly TextBox _passwordTextBox = new TextBox { UseSystemPasswordChar = true };
        readonly TextBox _confirmTextBox = new TextBox { UseSystemPasswordChar = true };
        readonly CheckBox _administratorCheckBox = new CheckBox { Text = "Administrator", AutoSize = true };
        bool _isNewUser;

        public event EventHandler<NeedUserEventArgs> NeedUser;

        public UserEditorDialog(IDataProviderService dataProviderService)
        {
            _dataProviderService = dataProviderService;
            Text = "User Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoSize = true };
            AddRow(table, "Name:", _nameTextBox);
            AddRow(table, "Description:", _descriptionTextBox);
            AddRow(table, "E-mail address:", _emailTextBox);
            AddRow(table, "Password:", _passwordTextBox);
            AddRow(table, "Confirm password:", _confirmTextBox);
            table.Controls.Add(_administratorCheckBox, 1, table.RowCount++);

            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OkButton_Click;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(table);
            Controls.Add(buttons);
            ClientSize = new Size(360, 230);
        }

        static void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            control.Width = 220;
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount++);
        }

        /// <summary>A new user must be given a password.</summary>
        public void SetIsNewUser() => _isNewUser = true;

        public void Read(User user)
        {
            _nameTextBox.Text = user.Name;
            _descriptionTextBox.Text = user.Description;
            _emailTextBox.Text = user.EmailAddress;
            _administratorCheckBox.Checked = user.IsAdministrator;
        }

        public void Write(User user)
        {
            user.Name = _nameTextBox.Text.Trim();
            user.Description = _descriptionTextBox.Text;
            user.EmailAddress = _emailTextBox.Text;
            user.IsAdministrator = _administratorCheckBox.Checked;
            if (_passwordTextBox.Text.Length > 0)
            {
                user.SetPassword(_passwordTextBox.Text);
            }
        }

        /// <summary>The reason the entries cannot be kept, or null when they can.</summary>
        public string Validate(User editedUser)
        {
            string name = _nameTextBox.Text.Trim();
            if (name.Length == 0)
                return "Please enter a user name.";
            if (_dataProviderService.Users.Any(u => u != editedUser && string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase)))
                return $"A user named '{name}' already exists.";
            if (_passwordTextBox.Text != _confirmTextBox.Text)
                return "The passwords do not match.";
            if (_isNewUser && _passwordTextBox.Text.Length == 0)
                return "Please enter a password.";
            return null;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            var args = new NeedUserEventArgs();
            NeedUser?.Invoke(this, args);
            string error = Validate(args.User);
            if (error != null)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
