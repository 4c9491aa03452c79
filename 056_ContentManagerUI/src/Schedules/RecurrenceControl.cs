using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Schedules;

/// <summary>
/// Shows a recurrence as text with a button that edits it in the <see cref="RecurrenceForm"/> (and can clear it);
/// also builds the recurrence items of a context menu.
/// </summary>
public class RecurrenceControl : UserControl
{
    readonly TextBox _textBox = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
    readonly Button _editButton = new Button { Text = "...", Dock = DockStyle.Right, Width = 28 };
    Recurrence _value;

    public RecurrenceControl()
    {
        _editButton.Click += EditButton_Click;
        Controls.Add(_textBox);
        Controls.Add(_editButton);
        Height = 23;
        ShowValue();
    }

    /// <summary>Raised when the user changes the recurrence.</summary>
    public event EventHandler ValueChanged;

    /// <summary>The recurrence (null: none).</summary>
    public Recurrence Value
    {
        get => _value;
        set
        {
            _value = value;
            ShowValue();
        }
    }

    void ShowValue() => _textBox.Text = _value == null ? "(None)" : _value.ToString();

    void EditButton_Click(object sender, EventArgs e)
    {
        using (var form = new RecurrenceForm { ShowDeleteButton = _value != null })
        {
            if (_value != null)
            {
                form.Recurrence = _value;
            }
            if (form.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            Value = form.WantsDelete ? null : form.Recurrence;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Adds a "Recurrence" menu to <paramref name="menu"/>: an item making a new recurrence, then one item per
    /// recurrence (its text, the recurrence in its Tag) that edits it. Null <paramref name="recurrences"/> (an
    /// item inheriting its recurrences) lists none.
    /// </summary>
    public static void AddRecurrenceMenuItems<T>(ToolStrip menu, EventHandler newClick, IEnumerable<Recurrence> recurrences, EventHandler editClick)
        where T : ToolStripMenuItem, new()
    {
        var parent = new T { Text = "&Recurrence" };
        var newItem = new T { Text = "&New Recurrence..." };
        newItem.Click += newClick;
        parent.DropDownItems.Add(newItem);
        if (recurrences != null)
        {
            foreach (var recurrence in recurrences)
            {
                var item = new T { Text = recurrence.ToString(), Tag = recurrence };
                item.Click += editClick;
                parent.DropDownItems.Add(item);
                parent.Checked = true;
            }
        }
        menu.Items.Add(parent);
    }
}
