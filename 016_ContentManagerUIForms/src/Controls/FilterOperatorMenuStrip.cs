/*
 * A context menu with Text, Numeric and Date/Time submenus, holding one item per operator from the
 * matching EventListFilterRule list, with each item's operator stored in its Tag. Clicking an item
 * stores that operator and raises Selected. Setting SelectedOperator directly raises nothing.
 * Contains is the selected operator until either happens.
 */
using ContentManager.DataModel;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.Controls {
    public class FilterOperatorMenuStrip : ContextMenuStrip
  {
    EventListFilterOperator _selectedOperator = EventListFilterOperator.Contains;

    public FilterOperatorMenuStrip() {
      InitializeComponent();
    }

    private void InitializeComponent() {
      Size = new System.Drawing.Size(61, 4);
      Items.Clear();
      // Text
      var menuText = new ToolStripMenuItem("_operatorMenuText");
      menuText.Text = "&Text";
      Items.Add(menuText);
      foreach (var op in EventListFilterRule.TextOperators) {
        var item = new System.Windows.Forms.ToolStripMenuItem(DataModel.EventListFilterRule.OperatorText(op));
        item.Tag = op;
        item.Click += _operatorMenu_Click;
        menuText.DropDownItems.Add(item);
      }
      // Numeric
      var menuNumeric = new ToolStripMenuItem("_operatorMenuNumeric");
      menuNumeric.Text = "&Numeric";
      Items.Add(menuNumeric);
      foreach (var op in EventListFilterRule.NumericOperators) {
        var item = new ToolStripMenuItem(DataModel.EventListFilterRule.OperatorText(op));
        item.Tag = op;
        item.Click += _operatorMenu_Click;
        menuNumeric.DropDownItems.Add(item);
      }
      // Date
      var menuDate = new ToolStripMenuItem("_operatorMenuDate");
      menuDate.Text = "&Date/Time";
      Items.Add(menuDate);
      foreach (var op in EventListFilterRule.DateOperators) {
        var item = new ToolStripMenuItem(DataModel.EventListFilterRule.OperatorText(op));
        item.Tag = op;
        item.Click += _operatorMenu_Click;
        menuDate.DropDownItems.Add(item);
      }
    }

    public event EventHandler Selected;

    protected virtual void OnSelected(EventArgs e)
    {
      var handler = Selected;
      if (handler != null) {
        handler(this, e);
      }
    }

    void _operatorMenu_Click(object sender, EventArgs e)
    {
      var item = (ToolStripMenuItem)sender;
      _selectedOperator = (DataModel.EventListFilterOperator)item.Tag;
      OnSelected(EventArgs.Empty);
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public EventListFilterOperator SelectedOperator
    {
      get
      {
        return _selectedOperator;
      }
      set
      {
        _selectedOperator = value;
      }
    }
  }
}
