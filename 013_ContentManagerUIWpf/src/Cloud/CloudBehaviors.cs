using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;

// The cloud dialogs (DeviceDialog, ItemBrowseDialog) reach these attached properties through their loc: prefix.

namespace ContentManager.UI.Wpf.Cloud
{
  /// <summary>
  /// Window settings written as one string, e.g. "StartupLocation: CenterParent, CanResize, MinWidth: 800".
  /// Each comma-separated entry is a flag or a name: value pair.
  /// </summary>
  public static class WindowBehavior
  {
    public static readonly DependencyProperty SettingsProperty=
      DependencyProperty.RegisterAttached("Settings", typeof(string), typeof(WindowBehavior),
                                          new PropertyMetadata(null, OnSettingsChanged));

    public static string GetSettings(DependencyObject element) => (string)element.GetValue(SettingsProperty);

    public static void SetSettings(DependencyObject element, string value) => element.SetValue(SettingsProperty, value);

    private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if(d is not Window window || e.NewValue is not string text)
        return;

      foreach(string entry in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string[] parts= entry.Split(new[] { ':' }, 2);
        string name= parts[0].Trim();
        string value= parts.Length > 1 ? parts[1].Trim() : null;

        switch(name)
        {
          case "StartupLocation":
            window.WindowStartupLocation= value switch
                                          {
                                            "CenterParent" or "CenterOwner" => WindowStartupLocation.CenterOwner,
                                            "CenterScreen"                  => WindowStartupLocation.CenterScreen,
                                            _                               => WindowStartupLocation.Manual,
                                          };
            break;
          case "CanResize":
            window.ResizeMode= ResizeMode.CanResize;
            break;
          case "NoResize":
            window.ResizeMode= ResizeMode.NoResize;
            break;
          case "MinWidth":
            window.MinWidth= double.Parse(value, CultureInfo.InvariantCulture);
            break;
          case "MinHeight":
            window.MinHeight= double.Parse(value, CultureInfo.InvariantCulture);
            break;
          case "MaxWidth":
            window.MaxWidth= double.Parse(value, CultureInfo.InvariantCulture);
            break;
          case "MaxHeight":
            window.MaxHeight= double.Parse(value, CultureInfo.InvariantCulture);
            break;
          default:
            throw new ArgumentException($"Unknown window behavior '{name}'.");
        }
      }
    }
  }

  /// <summary>
  /// Keeps a bound list in step with the selection of a multi-select grid or list.
  /// </summary>
  public static class SelectedItemsBehavior
  {
    public static readonly DependencyProperty SelectedItemsProperty=
      DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(SelectedItemsBehavior),
                                          new PropertyMetadata(null, OnSelectedItemsChanged));

    public static IList GetSelectedItems(DependencyObject element) => (IList)element.GetValue(SelectedItemsProperty);

    public static void SetSelectedItems(DependencyObject element, IList value) => element.SetValue(SelectedItemsProperty, value);

    private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if(d is not MultiSelector selector)
        return;

      selector.SelectionChanged-= Selector_SelectionChanged;
      if(e.NewValue != null)
        selector.SelectionChanged+= Selector_SelectionChanged;
    }

    private static void Selector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      IList list= GetSelectedItems((DependencyObject)sender);
      if(list == null)
        return;

      foreach(object item in e.RemovedItems)
        list.Remove(item);
      foreach(object item in e.AddedItems)
        if(!list.Contains(item))
          list.Add(item);
    }
  }
}
