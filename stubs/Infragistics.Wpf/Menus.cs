// Stand-in for Infragistics.Controls.Menus (XamContextMenu, XamMenuItem, XamMenuSeparator, ContextMenuManager,
// ContextMenuService, OpeningEventArgs, OpenMode, PlacementMode): called members only, built on WPF's ContextMenu,
// MenuItem and Separator. A ContextMenuManager opens its menu on the chosen mouse button over the element it is set on.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WpfPlacementMode = System.Windows.Controls.Primitives.PlacementMode;

namespace Infragistics.Controls.Menus
{
  public enum OpenMode { RightClick, LeftClick }

  public enum PlacementMode { RelativePoint, MouseClick }

  public class OpeningEventArgs : EventArgs
  {
    private readonly List<UIElement> _clickedElements;

    public OpeningEventArgs(IEnumerable<UIElement> clickedElements)
    {
      _clickedElements= new List<UIElement>(clickedElements);
    }

    /// <summary>True keeps the menu closed.</summary>
    public bool Cancel { get; set; }

    /// <summary>The elements under the mouse when the menu was asked for, innermost first.</summary>
    public List<T> GetClickedElements<T>() where T : class
    {
      var result= new List<T>();
      foreach(var element in _clickedElements)
        if(element is T t)
          result.Add(t);
      return result;
    }
  }

  public class XamContextMenu : ContextMenu
  {
    public event EventHandler<OpeningEventArgs> Opening;

    public new PlacementMode Placement
    {
      get => base.Placement == WpfPlacementMode.MousePoint ? PlacementMode.MouseClick : PlacementMode.RelativePoint;
      set => base.Placement= value == PlacementMode.MouseClick ? WpfPlacementMode.MousePoint : WpfPlacementMode.RelativePoint;
    }

    /// <summary>Raises Opening; a cancelled opening leaves the menu closed.</summary>
    protected virtual void OnOpening(OpeningEventArgs args)
    {
      Opening?.Invoke(this, args);
    }

    internal void OpenFrom(UIElement target, IEnumerable<UIElement> clickedElements)
    {
      var args= new OpeningEventArgs(clickedElements);
      OnOpening(args);
      if(args.Cancel)
        return;
      if(PlacementTarget == null)
        PlacementTarget= target;
      IsOpen= true;
    }
  }

  public class XamMenuItem : MenuItem
  {
  }

  public class XamMenuSeparator : Separator
  {
  }

  public class ContextMenuManager
  {
    public XamContextMenu ContextMenu { get; set; }

    public OpenMode OpenMode { get; set; }

    internal void Attach(UIElement element)
    {
      if(OpenMode == OpenMode.LeftClick)
        element.MouseLeftButtonUp+= Element_MouseButtonUp;
      else
        element.MouseRightButtonUp+= Element_MouseButtonUp;
    }

    internal void Detach(UIElement element)
    {
      element.MouseLeftButtonUp-= Element_MouseButtonUp;
      element.MouseRightButtonUp-= Element_MouseButtonUp;
    }

    private void Element_MouseButtonUp(object sender, MouseButtonEventArgs e)
    {
      if(ContextMenu == null)
        return;
      var target= (UIElement)sender;
      // The menu shares the element's data context, as the callers expect.
      if(target is FrameworkElement fe && ContextMenu.DataContext == null)
        ContextMenu.DataContext= fe.DataContext;

      var clicked= new List<UIElement>();
      for(DependencyObject d= e.OriginalSource as DependencyObject; d != null; d= d is Visual ? VisualTreeHelper.GetParent(d) : null)
      {
        if(d is UIElement u)
          clicked.Add(u);
        if(ReferenceEquals(d, target))
          break;
      }

      ContextMenu.OpenFrom(target, clicked);
      e.Handled= true;
    }
  }

  public static class ContextMenuService
  {
    private static readonly DependencyProperty ManagerProperty=
      DependencyProperty.RegisterAttached("Manager", typeof(ContextMenuManager), typeof(ContextMenuService),
                                          new PropertyMetadata(null, OnManagerChanged));

    public static void SetManager(DependencyObject element, ContextMenuManager value) => element.SetValue(ManagerProperty, value);

    public static ContextMenuManager GetManager(DependencyObject element) => (ContextMenuManager)element.GetValue(ManagerProperty);

    private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if(d is not UIElement element)
        return;
      (e.OldValue as ContextMenuManager)?.Detach(element);
      (e.NewValue as ContextMenuManager)?.Attach(element);
    }
  }
}
