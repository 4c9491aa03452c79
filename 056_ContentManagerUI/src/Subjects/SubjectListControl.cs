/*
 * Shows groups and users in one captioned list box, with methods to add, remove and clear them and
 * a property that returns them. Adding always passes through one duplicate check, and group and
 * user lists both reach it after being upcast to Subject. Selection is read and set through
 * SelectedSubject. SelectedSubjectChanged is raised again each time the list box's selected index
 * changes.
 */
namespace ContentManager.UI.Subjects;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;

public class SubjectListControl : UserControl
{
    private IContainer components;
    private Label groupsOrUsersLabel;
    private ListBox groupsOrUsersListBox;

    public SubjectListControl()
    {
        InitializeComponent();

        groupsOrUsersListBox.SelectedIndexChanged +=
            new EventHandler(groupsOrUsersListBox_SelectedIndexChanged);
    }

    public ICollection<Subject> AvailableSubjects
    {
        get
        {
            // Copies the items into a new list, so callers that change the result don't alter the
            // list box.
            List<Subject> subjects = new List<Subject>();

            foreach (Subject subject in groupsOrUsersListBox.Items)
                subjects.Add(subject);

            return subjects;
        }
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);

        // Resize the groups or users list
        groupsOrUsersListBox.Width = Width - Margin.Left - Margin.Right;
        groupsOrUsersListBox.Height = Height - groupsOrUsersLabel.Height -
                                      Controls.Count * Margin.Top - Controls.Count * Margin.Bottom;
    }

    public void ClearAvailableSubjects()
    {
        groupsOrUsersListBox.Items.Clear();
    }

    public bool ContainsAvailableSubject(Subject subject)
    {
        return groupsOrUsersListBox.Items.Contains(subject);
    }

    public void AddAvailableSubject(Subject subject)
    {
        // Items.Contains compares with Equals, so a subject equal to one already listed is skipped
        // rather than shown twice.
        if (!ContainsAvailableSubject(subject))
            groupsOrUsersListBox.Items.Add(subject);
    }

    public void AddAvailableSubjects(ICollection<Subject> subjects)
    {
        // BeginUpdate and EndUpdate stop repainting while the batch is added, so the list draws
        // once at the end.
        groupsOrUsersListBox.BeginUpdate();

        foreach (Subject subject in subjects)
            AddAvailableSubject(subject);

        groupsOrUsersListBox.EndUpdate();
    }

    public void AddAvailableGroups(List<Group> groups)
    {
        // ConvertAll only upcasts each group to Subject so that the shared add path can take it.
        ICollection<Subject> subjects = groups.ConvertAll<Subject>(
            delegate(Group group)
            {
                return group;
            }
        );

        AddAvailableSubjects(subjects);
    }

    public void AddAvailableUsers(List<User> users)
    {
        ICollection<Subject> subjects = users.ConvertAll<Subject>(
            delegate(User user)
            {
                return user;
            }
        );

        AddAvailableSubjects(subjects);
    }

    public void RemoveSubject(Subject subject)
    {
        if (ContainsAvailableSubject(subject))
        {
            groupsOrUsersListBox.BeginUpdate();

            // Remember if the selected subject is the one we're
            // about to remove
            bool removingSelectedSubject = (SelectedSubject == subject);

            // Remember the index of the currently selected subject
            int oldSelectedIndex = groupsOrUsersListBox.Items.IndexOf(SelectedSubject);

            // Remove the subject
            groupsOrUsersListBox.Items.Remove(subject);

            // Selects the item before the removed one; e.g. removing the selected item at index 3
            // selects index 2, while removing it at index 0 sets -1, which clears the selection.
            if (removingSelectedSubject)
                groupsOrUsersListBox.SelectedIndex = oldSelectedIndex - 1;

            groupsOrUsersListBox.EndUpdate();
        }
    }

    public Subject SelectedSubject
    {
        get
        {
            // Null when nothing is selected.
            return (Subject) groupsOrUsersListBox.SelectedItem;
        }

        set
        {
            groupsOrUsersListBox.SelectedItem = value;
        }
    }

    public event EventHandler SelectedSubjectChanged;

    protected virtual void OnSelectedSubjectChanged(EventArgs e)
    {
        if (SelectedSubjectChanged != null)
            SelectedSubjectChanged(this, e);
    }

    private void groupsOrUsersListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Also fires for selection changes made by RemoveSubject and by the SelectedSubject
        // setter.
        OnSelectedSubjectChanged(EventArgs.Empty);
    }

    public ListBox ListBox
    {
        get
        {
            return groupsOrUsersListBox;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        groupsOrUsersLabel = new Label();
        groupsOrUsersListBox = new ListBox();
        SuspendLayout();

        groupsOrUsersLabel.AutoSize = true;
        groupsOrUsersLabel.Location = new Point(-3, 0);
        groupsOrUsersLabel.Name = "groupsOrUsersLabel";
        groupsOrUsersLabel.Size = new Size(115, 17);
        groupsOrUsersLabel.TabIndex = 0;
        groupsOrUsersLabel.Text = "&Groups or users:";

        groupsOrUsersListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom |
                                      AnchorStyles.Left | AnchorStyles.Right;
        groupsOrUsersListBox.FormattingEnabled = true;
        groupsOrUsersListBox.IntegralHeight = false;
        groupsOrUsersListBox.ItemHeight = 16;
        groupsOrUsersListBox.Location = new Point(0, 20);
        groupsOrUsersListBox.Name = "groupsOrUsersListBox";
        groupsOrUsersListBox.Size = new Size(351, 233);
        groupsOrUsersListBox.TabIndex = 1;

        AutoScaleDimensions = new SizeF(8f, 16f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(groupsOrUsersListBox);
        Controls.Add(groupsOrUsersLabel);
        Name = "SubjectListControl";
        Size = new Size(351, 253);
        ResumeLayout(false);
        PerformLayout();
    }
}
