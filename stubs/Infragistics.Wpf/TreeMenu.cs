// Stand-in for Infragistics' XamTreeMenu (namespace Infragistics.WPF.Controls.Menus) and XamBusyIndicator
// (xmlns http://schemas.infragistics.com/xaml): called members only, built on WPF's TreeView and ContentControl.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Interactions")]

namespace Infragistics.WPF.Controls.Menus
{
  /// <summary>A tree view whose selected item can be set from a binding, styled through TreeViewStyle and
  /// TreeViewItemStyle.</summary>
  public class XamTreeMenu : TreeView
  {
    public static readonly DependencyProperty TreeViewStyleProperty=
      DependencyProperty.Register(nameof(TreeViewStyle), typeof(Style), typeof(XamTreeMenu),
                                  new PropertyMetadata(null, (d, e) => ((XamTreeMenu)d).Style= (Style)e.NewValue));

    public static readonly DependencyProperty TreeViewItemStyleProperty=
      DependencyProperty.Register(nameof(TreeViewItemStyle), typeof(Style), typeof(XamTreeMenu),
                                  new PropertyMetadata(null, (d, e) => ((XamTreeMenu)d).ItemContainerStyle= (Style)e.NewValue));

    public new static readonly DependencyProperty SelectedItemProperty=
      DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(XamTreeMenu),
                                  new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public XamTreeMenu()
    {
      SelectedItemChanged+= (s, e) => SelectedItem= e.NewValue;
    }

    public Style TreeViewStyle
    {
      get => (Style)GetValue(TreeViewStyleProperty);
      set => SetValue(TreeViewStyleProperty, value);
    }

    public Style TreeViewItemStyle
    {
      get => (Style)GetValue(TreeViewItemStyleProperty);
      set => SetValue(TreeViewItemStyleProperty, value);
    }

    public new object SelectedItem
    {
      get => GetValue(SelectedItemProperty);
      set => SetValue(SelectedItemProperty, value);
    }
  }
}

namespace Infragistics.Controls.Interactions
{
  /// <summary>Shows its content; stands in for the busy indicator the busy panel hosts.</summary>
  public class XamBusyIndicator : ContentControl
  {
  }
}
