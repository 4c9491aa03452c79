/*
 * A label with a drop-down arrow that shows the chosen filter operator's text and opens a
 * FilterOperatorMenuStrip just below itself on mouse down. The menu holds the selected operator.
 * The label rereads it to refresh its text whenever the menu reports a selection or the property
 * is set.
 */
using ContentManager.DataModel;
using ContentManager.UI.Forms.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.Controls
{
  public class FilterOperatorControl : Label
  {
    FilterOperatorMenuStrip _operatorMenu;

    public FilterOperatorControl() {
      InitializeComponent();
      UpdateText();
    }

    void InitializeComponent() {
      Image = Resources.DownArrow;
      ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
      TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      _operatorMenu = new FilterOperatorMenuStrip();
      _operatorMenu.Name = "_operatorMenu";
      _operatorMenu.Selected +=_operatorMenu_Selected;
    }

    void _operatorMenu_Selected(object sender, EventArgs e)
    {
      UpdateText();
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public EventListFilterOperator SelectedOperator
    {
      get
      {
        return _operatorMenu.SelectedOperator;
      }
      set
      {
        _operatorMenu.SelectedOperator = value;
        UpdateText();
      }
    }

    void UpdateText()
    {
      var c = _operatorMenu;
      Text = DataModel.EventListFilterRule.OperatorText(c.SelectedOperator);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      // The point is relative to this control, so the menu opens at its bottom-left corner.
      var pt = new System.Drawing.Point(0, Height);
      _operatorMenu.Show(this, pt);
    }
  }
}
