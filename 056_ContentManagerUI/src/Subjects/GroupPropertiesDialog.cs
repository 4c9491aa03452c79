using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.Controls;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Edits a group's name, description and members (the users of the database, checked when in the group). A group
    /// needs a name no other group holds.
    /// </summary>
    public class GroupPropertiesDialog : Form
    {
        readonly IDataProviderService _dataProviderService;
        readonly TextBox _nameTextBox = new TextBox { Width = 240 };
        readonly TextBox _descriptionTextBox = new TextBox { Width = 240 };
        readonly CheckedListBox _usersListBox = new CheckedListBox { Width = 240, Height = 180, CheckOnClick = true, Sorted = true };
        Group _group;

        public GroupPropertiesDialog(IDataProviderService dataProviderService)
        {
            _dataProviderService = dataProviderService;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            AddRow(table, "Name:", _nameTextBox);
            AddRow(table, "Description:", _descriptionTextBox);
            AddRow(table, "Members:", _usersListBox);

            Controls.Add(table);
            DialogLayout.Initialize(this, "Group Properties", new Size(360, 300), okClosesDialog: false).Click += OkButton_Click;
        }

        static void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top }, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount++);
        }

        public void SetIsNewGroup() => Text = "New Group";

        public void Read(Group group)
        {
            _group = group;
            _nameTextBox.Text = group.Name;
            _descriptionTextBox.Text = group.Description;
            _usersListBox.Items.Clear();
            foreach (User user in _dataProviderService.Users)
            {
                _usersListBox.Items.Add(user, group.UserIds.Contains(user.UniqueId));
            }
        }

        public void Write(Group group)
        {
            group.Name = _nameTextBox.Text.Trim();
            group.Description = _descriptionTextBox.Text;
            var members = new HashSet<User>(_usersListBox.CheckedItems.Cast<User>());
            foreach (User user in _usersListBox.Items)
            {
                if (members.Contains(user))
                {
                    group.AddUser(user);
                }
                else if (group.UserIds.Contains(user.UniqueId))
                {
                    group.DeleteUser(user);
                }
            }
        }

        /// <summary>The reason the entries cannot be kept, or null when they can.</summary>
        string Validate()
        {
            string name = _nameTextBox.Text.Trim();
            if (name.Length == 0)
                return "Please enter a group name.";
            if (_dataProviderService.Groups.Any(g => g != _group && string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                return $"A group named '{name}' already exists.";
            return null;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            string error = Validate();
            if (error != null)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
