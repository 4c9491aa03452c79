/*
 * Hosts a scrollable two-column table of query parameter rows: column 0 holds a delete button and
 * column 1 a DynamicUrlQueryPairEditor, and a last row holds only a create-row button. The
 * QueryPairs setter rebuilds every row from a dictionary, and the getter reads the editors back in
 * the order they were added. Adding a row, deleting one, or editing inside any editor raises this
 * control's StateChanged. A host can then read IsValid, which needs every editor to be valid.
 */
using ContentManager.DataModel;
using ContentManager.UI.Forms.Properties;
using ContentManager.UI.ViewModels;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.DynamicUrls
{
  public partial class DynamicUrlQueryControl : UserControl
  {
    /// <summary>
    /// Row height in logical units; each row style converts it with LogicalToDeviceUnits so rows
    /// scale with the display DPI.
    /// </summary>
    private const int _rowHeight = 24;
    /// <summary>
    /// Editors in the order they were added; the QueryPairs getter, IsValid and DeleteButton_Click
    /// read from this list rather than from the panel's controls.
    /// </summary>
    private readonly List<DynamicUrlQueryPairEditor> _queryPairEditors =
      new List<DynamicUrlQueryPairEditor>();

    public DynamicUrlQueryControl()
    {
      InitializeComponent();
    }

    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.DesignerSerializationVisibility(
      System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public IDictionary<string, DynamicUrlValue> QueryPairs
    {
      get
      {
        Dictionary<string, DynamicUrlValue> dict = new(_queryPairEditors.Count);
        foreach (DynamicUrlQueryPairEditor editor in _queryPairEditors)
        {
          // A later editor overwrites an earlier one with the same name, so two rows named "a"
          // give one entry holding the lower row's value; a row with no type selected gives a null
          // value.
          dict[editor.QueryName] = editor.QueryValue;
        }
        return dict;
      }
      set
      {
        // Layout stays suspended for the whole rebuild, so the panel lays out once at ResumeLayout
        // instead of after every add or remove.
        queryPairPanel.SuspendLayout();

        // Clear all existing controls.
        foreach (Control c in queryPairPanel.Controls.Cast<Control>().ToList())
        {
          // The controls are copied to a list first because removing them from Controls while
          // enumerating it would change the collection mid-loop.
          queryPairPanel.Controls.Remove(c);
          c.Dispose();
        }
        _queryPairEditors.Clear();
        // Row count and styles are reset so the rebuilt rows start again at row 0 with one style
        // per row.
        queryPairPanel.RowCount = 0;
        queryPairPanel.RowStyles.Clear();
        queryPairPanel.Controls.Clear();

        // Create new controls for the value pairs.
        if (value != null)
        {
          // A null dictionary leaves only the create row.
          foreach (string key in value.Keys)
          {
            DynamicUrlQueryPairEditor queryPairEditor = new() { QueryName = key, QueryValue = value[key] };
            // A row index of -1 lets the panel put the button and editor in the next free cells,
            // so each key gets its own new row in dictionary enumeration order.
            AddDeleteRowButton(-1);
            AddQueryPairEditor(queryPairEditor, -1);
          }
        }

        // Create the "create new row" row.
        AddCreateRow();

        queryPairPanel.ResumeLayout();
      }
    }

    /// <summary>
    /// Builds the borderless 23x23 icon button for column 0; its Click handler finds the row to
    /// remove from the button's cell position.
    /// </summary>
    private Button NewDeleteButton()
    {
      Button deleteButton = new();
      deleteButton.FlatStyle = FlatStyle.Flat;
      deleteButton.Image = Resources.DeleteHS;
      deleteButton.Location = new Point(0, 0);
      deleteButton.Size = new Size(23, 23);
      deleteButton.UseVisualStyleBackColor = true;
      deleteButton.FlatAppearance.BorderSize = 0;
      deleteButton.Click += DeleteButton_Click;
      return deleteButton;
    }

    private void DeleteButton_Click(object sender, EventArgs e)
    {
      Button deleteButton = (Button)sender;
      // The button's row is used as the list index, which relies on row N holding the Nth entry of
      // _queryPairEditors.
      TableLayoutPanelCellPosition pos = queryPairPanel.GetPositionFromControl(deleteButton);
      DynamicUrlQueryPairEditor queryPairEditor = _queryPairEditors[pos.Row];

      _queryPairEditors.Remove(queryPairEditor);

      queryPairPanel.SuspendLayout();
      queryPairPanel.Controls.Remove(deleteButton);
      queryPairPanel.Controls.Remove(queryPairEditor);
      queryPairPanel.ResumeLayout();

      OnStateChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Appends the last row, a create-row button in column 0 with its own row style.
    /// </summary>
    private void AddCreateRow()
    {
      Button createRowButton = new();

      createRowButton.FlatStyle = FlatStyle.Flat;
      createRowButton.Image = Resources.NewDocumentHS;
      createRowButton.Location = new Point(0, 0);
      createRowButton.Size = new Size(23, 23);
      createRowButton.UseVisualStyleBackColor = true;
      createRowButton.FlatAppearance.BorderSize = 0;
      createRowButton.Click += CreateRowButton_Click;
      
      // Add the row to the table layout panel.
      queryPairPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, LogicalToDeviceUnits(_rowHeight)));
      queryPairPanel.Controls.Add(createRowButton, 0, -1);
    }

    private void CreateRowButton_Click(object sender, EventArgs e)
    {
      // The new editor starts as a Text value, which also selects Text in its type combo box.
      Button createRowButton = (Button)sender;
      // Create and add query editors to replace the create row.
      DynamicUrlQueryPairEditor queryPairEditor = new()
      {
        QueryValue = new DynamicUrlLiteral(),
      };

      queryPairPanel.SuspendLayout();

      // Remove the "create new row" button row.
      queryPairPanel.Controls.Remove(createRowButton);

      // Add a delete button and query pair editor to the row.
      AddDeleteRowButton(-1);
      // The delete button and editor take the cells freed by the removed create button, and a new
      // create row follows below them.
      AddQueryPairEditor(queryPairEditor, -1);

      // Add the new "create row" row.
      AddCreateRow();

      queryPairPanel.ResumeLayout();

      // Notify the our user.
      OnStateChanged(EventArgs.Empty);

      // Attempt to give focus to the table layout panel.
      queryPairPanel.Focus();
    }

    private void AddDeleteRowButton(int rowIndex)
    {
      queryPairPanel.Controls.Add(NewDeleteButton(), 0, rowIndex);
    }

    private void AddQueryPairEditor(DynamicUrlQueryPairEditor queryPairEditor, int rowIndex)
    {
      // The right margin equals the system vertical scroll-bar width, which keeps the editor clear
      // of the scroll bar the AutoScroll panel shows when rows overflow.
      queryPairEditor.Margin = new Padding(0, 0, PInvoke.GetSystemMetrics(PInvoke.SystemMetric.SM_CXVSCROLL), 0);
      queryPairEditor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      // Edits inside the editor are passed on as this control's StateChanged through
      // QueryPairEditor_StateChanged.
      queryPairEditor.StateChanged += QueryPairEditor_StateChanged;
      // Only the editor adds a row style for a data row; the delete button in column 0 shares that
      // row.
      queryPairPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, LogicalToDeviceUnits(_rowHeight)));
      queryPairPanel.Controls.Add(queryPairEditor, 1, rowIndex);
      _queryPairEditors.Add(queryPairEditor);
    }

    private void QueryPairEditor_StateChanged(object sender, EventArgs e)
    {
      OnStateChanged(EventArgs.Empty);
    }

    /// <summary>
    /// <para>Occurs after state has changed in one of the query editors.</para>
    /// </summary>
    public event EventHandler StateChanged;

    /// <summary>
    /// <para>Raises the <see cref="StateChanged"/> event.</para>
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected virtual void OnStateChanged(EventArgs e)
    {
      StateChanged?.Invoke(this, e);
    }

    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.DesignerSerializationVisibility(
      System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public bool IsValid
    {
      get
      {
        // An empty list counts as valid; the loop returns false at the first invalid editor.
        foreach (DynamicUrlQueryPairEditor editor in _queryPairEditors)
        {
          if (!editor.IsValid)
          {
            return false;
          }
        }
        return true;
      }
    }
  }
}
