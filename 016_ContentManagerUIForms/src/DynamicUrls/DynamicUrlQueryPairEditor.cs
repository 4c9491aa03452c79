/*
 * Edits one dynamic URL query parameter in a single row: a name text box, a combo box that picks
 * the value type, a value text box, and an options button that opens a date/time dialog. A static
 * table maps the three combo labels to value classes and back. Each read of QueryValue builds a
 * new value object of the selected class from the text box. Setting it fills the text box and
 * selects the matching label. Name, value and type changes raise StateChanged, and resizing reruns
 * the layout.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Forms.DynamicUrls
{
  public partial class DynamicUrlQueryPairEditor : UserControl
  {
    /// <summary>
    /// Maps combo box labels to DynamicUrlValue classes; the combo lists the labels in dictionary
    /// enumeration order, and the reverse lookup walks the same entries.
    /// </summary>
    private static readonly Dictionary<string, Type> UrlValueTypes;

    public DynamicUrlQueryPairEditor()
    {
      InitializeComponent();
      // The combo box has to be filled before any value is set, because SelectedValueType selects
      // one of these labels.
      InitializeTypeComboBox();

      CheckControlSizes();
    }

    protected void CheckControlSizes()
    {
      SuspendLayout();
      // Set size and position for options button.
      optionsButton.Location = new Point(ClientSize.Width - optionsButton.Width, 1);
      // The options button takes the name box's height so the row lines up.
      optionsButton.Height = nameTextBox.Height;

      // Set up and position controls' widths and heights. The name text box takes a
      // proportion of the width left of the options button after the type combo box
      // and the InterControlPadding.
      int usableWidthForControls = optionsButton.Left - (InterControlPadding * 2) - typeComboBox.Width;
      nameTextBox.Location = new Point(0, InterControlPadding);
      // The name box gets 40% of the width left after the combo box and two padding gaps. With the
      // designer sizes, a 405-wide control and a 17-wide button put the button at 388, so usable =
      // 388 - 2 - 114 = 272 and the name width is 2720 / 10 = 272 * 4 / 10 = 108.
      nameTextBox.Width = (usableWidthForControls * 4) / 10;
      // The combo box sits at y 0 and the text boxes at y 1; each control starts one pixel right
      // of the one before it.
      typeComboBox.Location = new Point(nameTextBox.Right + InterControlPadding, 0);
      valueTextBox.Location = new Point(typeComboBox.Right + InterControlPadding, 1);
      // The value box width depends on whether the options button is visible, so it is recomputed
      // after every move.
      CheckValueTextBoxWidth();
      ResumeLayout();
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      CheckControlSizes();
    }

    static DynamicUrlQueryPairEditor()
    {
      UrlValueTypes = new Dictionary<string, Type>();
      UrlValueTypes["Text"] = typeof(DynamicUrlLiteral);
      UrlValueTypes["Date/Time"] = typeof(DynamicUrlDateTime);
      UrlValueTypes["Machine Variable"] = typeof(DynamicUrlMachineAttribute);
    }

    /// <summary>
    /// Reverse lookup by linear search over the table; a type not in it, including null, throws
    /// ApplicationException.
    /// </summary>
    protected static string UrlValueTypeName(Type t)
    {
      string key = null;
      foreach (string urlKey in UrlValueTypes.Keys)
      {
        if (UrlValueTypes[urlKey].Equals(t))
        {
          key = urlKey;
          break;
        }
      }
      if (key == null)
      {
        throw new ApplicationException("Unknown DynamicUrlValue type in UrlValueTypeName(): " + t);
      }
      return key;
    }

    private void InitializeTypeComboBox()
    {
      typeComboBox.Items.Clear();
      foreach (string key in UrlValueTypes.Keys)
      {
        typeComboBox.Items.Add(key);
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(
      System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public string QueryName
    {
      get
      {
        return nameTextBox.Text;
      }
      set
      {
        nameTextBox.Text = value;
      }
    }

    protected Type SelectedValueType
    {
      get
      {
        // This is null if nothing is selected, because a null key is not allowed in Dictionary.
        if (typeComboBox.SelectedItem == null)
        {
          return null;
        }
        return UrlValueTypes[(string)typeComboBox.SelectedItem];
      }
      set
      {
        // A type outside the table throws before the selection changes; an actual change of
        // selection fires TypeComboBox_SelectedIndexChanged.
        typeComboBox.SelectedItem = UrlValueTypeName(value);
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(
      System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public DynamicUrlValue QueryValue
    {
      get
      {
        string s = valueTextBox.Text;
        Type type = SelectedValueType;
        if (type == null)
        {
          return null;
        }
        // Each read creates a fresh object through the type's parameterless constructor, so
        // changes a caller makes to it do not reach this editor.
        var v = (DynamicUrlValue)Activator.CreateInstance(type);
        if (v is DynamicUrlDateTime dt)
        {
          dt.Format = s;
          // Tag holds the last date-time value given to the setter, so its Offset, which has no
          // field in this row, carries over into each new object.
          if (valueTextBox.Tag is DynamicUrlDateTime lastDateTime)
          {
            dt.Offset = lastDateTime.Offset;
          }
        }
        else if (v is DynamicUrlLiteral lit)
        {
          lit.Text = s;
        }
        else if (v is DynamicUrlMachineAttribute machAtt)
        {
          machAtt.Name = s;
        }
        else
        {
          throw new ApplicationException("Unknown DynamicUrlValue type in QueryValue_get(): " + v.GetType());
        }
        return v;
      }
      set
      {
        if (value is DynamicUrlDateTime dt)
        {
          valueTextBox.Text = dt.Format;
          // The whole value is kept in Tag because only Format appears in the text box.
          valueTextBox.Tag = value;
        }
        else if (value is DynamicUrlLiteral)
        {
          valueTextBox.Text = value.Value();
        }
        else if (value is DynamicUrlMachineAttribute machAtt)
        {
          valueTextBox.Text = machAtt.Name;
          valueTextBox.Tag = value;
        }
        else
        {
          throw new ApplicationException("Unknown DynamicUrlValue type in QueryValue_set(): " + value.GetType());
        }
        // The type is selected after the text is filled in, and selecting it updates the options
        // button through SelectedIndexChanged.
        SelectedValueType = value.GetType();
      }
    }

    /// <summary>
    /// <para>Occurs after state has changed in the query name or value fields.</para>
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

    private void NameTextBox_TextChanged(object sender, EventArgs e)
    {
      // Each keystroke in either text box raises StateChanged, which DynamicUrlQueryControl relays
      // to its host.
      OnStateChanged(EventArgs.Empty);
    }

    private void ValueTextBox_TextChanged(object sender, EventArgs e)
    {
      OnStateChanged(EventArgs.Empty);
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(
      System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public bool IsValid
    {
      get
      {
        // A Date/Time value is valid only when DateTextConverter.HasSuggestedFormat accepts its
        // format. Otherwise a Machine Variable row passes with any name. Every other row,
        // including one with no type selected, needs a name that is not blank, so a Text row named
        // " " fails.
        var dt = QueryValue as DynamicUrlDateTime;
        if (dt != null && !DateTextConverter.HasSuggestedFormat(dt.Format))
        {
          return false;
        }
        return QueryName != null &&
          (QueryValue is DynamicUrlMachineAttribute || QueryName.Trim().Length > 0);
      }
    }

    private void ShowDateTimeEditor()
    {
      // Only Date/Time rows open the dialog, which starts from a freshly built value with the
      // current format and offset. An OK result is written back through the setter, which updates
      // both the text and Tag.
      var dt = QueryValue as DynamicUrlDateTime;
      if (dt != null)
      {
        using DynamicUrlDateTimeDialog dateTimeDlg = new() { Value = dt };
        dateTimeDlg.ShowDialog();
        if (dateTimeDlg.DialogResult == DialogResult.OK)
        {
          QueryValue = dateTimeDlg.Value;
        }
      }
    }

    private void CheckOptionsButton()
    {
      // The options button shows only for Date/Time, and the value box then shrinks or grows to
      // match.
      optionsButton.Visible = SelectedValueType == typeof(DynamicUrlDateTime);
      CheckValueTextBoxWidth();
    }

    private void CheckValueTextBoxWidth()
    {
      if (optionsButton.Visible)
      {
        // The value text box runs to the left edge of the options button.
        valueTextBox.Width = optionsButton.Left - valueTextBox.Left;
      }
      else
      {
        // The value text box runs to the right edge of the options button.
        valueTextBox.Width = optionsButton.Right - valueTextBox.Left;
      }
    }

    private void OptionsButton_Click(object sender, EventArgs e)
    {
      ShowDateTimeEditor();
    }

    private void TypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // A type change moves the options button and the value width first, then notifies listeners.
      CheckOptionsButton();
      OnStateChanged(EventArgs.Empty);
    }
  }
}
