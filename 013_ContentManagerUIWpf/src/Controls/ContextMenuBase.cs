/*
 * Base for context menus that loads named styles from resources once, in the constructor, and
 * offers factory methods for separators, single-line text boxes and combo boxes. Input in those
 * boxes closes the menu. Enter or Escape in a text box closes it, as ControlHelper decides. A
 * combo box closes it on a selection change, except the first change after the menu has loaded.
 * Subclasses pick item styles through ItemStyleFromType.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZalvaTro.UtilWpf.Converters;
using Infragistics.Controls.Menus;

namespace ContentManager.UI.Wpf.Controls
{
  public abstract class ContextMenuBase : XamContextMenu
  {
    protected static readonly IValueConverter VisibleConverter= new BoolToVisibilityConverter();

    protected enum ItemType { Item, ParentItem, SubItem }

    /// <summary>
    /// Shared by every combo box this menu creates, so only the first selection change after load,
    /// across all of them, is skipped.
    /// </summary>
    private bool _ignoreComboBoxChanged= true;


    protected ContextMenuBase()
    {
      // TryFindResource returns null for a missing key, so the matching style stays null and WPF's
      // default applies.
      Style= TryFindResource("PlainContextMenuStyle") as Style;

      ItemStyle= TryFindResource("PlainMenuItemStyle") as Style;
      ParentItemStyle= TryFindResource("PlainCustomMenuItemStyle") as Style;
      SubItemStyle= TryFindResource("CustomMenuItemStyle") as Style;
      SeparatorStyle= TryFindResource("PlainMenuSeparatorStyle") as Style;
      TextBoxStyle= TryFindResource("PropertyTextBoxStyle") as Style;
    }


    protected Style ItemStyle { get; set; }
    private  Style ParentItemStyle { get; }
    private  Style SubItemStyle { get; }
    private  Style SeparatorStyle { get; }
    private  Style TextBoxStyle { get; }


    protected XamMenuSeparator CreateSeparator()
    {
      return new()
      {
        Style= SeparatorStyle,
      };
    }

    protected TextBox CreateTextBox()
    {
      var textBox= new TextBox
      {
        AcceptsReturn= false,
        AcceptsTab= false,
        HorizontalAlignment= HorizontalAlignment.Left,
        MaxLines= 1,
        Style= TextBoxStyle,
        TextWrapping= TextWrapping.Wrap,
        Width= 150,
      };
      textBox.KeyDown+= TextBox_KeyDown;

      return textBox;
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if(ControlHelper.HandleTextBoxEnterOrEscapeKeyDown(sender, e))
        IsOpen= false;
    }

    protected ComboBox CreateComboBox()
    {
      var comboBox= new ComboBox
      {
        Width= 300,
      };
      comboBox.SelectionChanged+= ComboBox_SelectionChanged;

      return comboBox;
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Changes before the menu has loaded neither close it nor clear the flag.
      if(!IsLoaded)
        return;

      if(_ignoreComboBoxChanged)
      {
        _ignoreComboBoxChanged= false;
        return;
      }

      IsOpen= false;
    }

    protected Style ItemStyleFromType(ItemType type)
    {
      // Item, and any unlisted value, map to ItemStyle, which subclasses may replace.
      return type switch
             {
               ItemType.ParentItem => ParentItemStyle,
               ItemType.SubItem    => SubItemStyle,
               _                   => ItemStyle,
             };
    }
  }
}
