/*
 * Builds a band context menu of four items in code. Their commands, enabled state, check state and
 * visibility are bound by name to the DataContext, which BandEditor sets to its
 * BandEditorViewModel.
 */
using System.Windows;
using System.Windows.Data;
using Infragistics.Controls.Menus;
using ContentManager.UI.Wpf.Controls;

namespace ContentManager.UI.Wpf.LiveData
{
    public class BandEditorContextMenu : ContextMenuBase
    {
        public BandEditorContextMenu()
        {
            // Use Style instead of resources so DataMenu inherits style from parent windows resources.
            Style = TryFindResource("CustomContextMenuStyle") as Style;
            ItemStyle = TryFindResource("CustomMenuItemStyle") as Style;

            XamMenuItem menuItem1 = new XamMenuItem {Header = "Row Interactivity...", Style = ItemStyleFromType(ItemType.Item)};
            menuItem1.SetBinding(XamMenuItem.CommandProperty, new Binding("SetRowInteractivityCommand"));
            menuItem1.SetBinding(IsEnabledProperty, new Binding("IsRowInteractivityEnabled"));
            Items.Add(menuItem1);

            XamMenuItem menuItem2 = new XamMenuItem() {Header = "Show Highlighted", IsCheckable = true, Style = ItemStyleFromType(ItemType.Item)};
            // Two-way, so checking or unchecking the item writes ShowHighlighted back to the view
            // model.
            menuItem2.SetBinding(XamMenuItem.IsCheckedProperty, new Binding("ShowHighlighted") { Mode = BindingMode.TwoWay});
            menuItem2.SetBinding(VisibilityProperty, new Binding("CanHaveHighlightedFields") { Converter = VisibleConverter });
            Items.Add(menuItem2);

            XamMenuItem menuItem3 = new XamMenuItem { Header = "Copy Unhighlighted Fields", Style = ItemStyleFromType(ItemType.Item)};
            menuItem3.SetBinding(XamMenuItem.CommandProperty, new Binding("CopyUnhighlightedFieldsCommand"));
            // Visibility follows ShowHighlighted through VisibleConverter, so this item depends on
            // the Show Highlighted check above.
            menuItem3.SetBinding(VisibilityProperty, new Binding("ShowHighlighted") { Converter = VisibleConverter });
            Items.Add(menuItem3);

            // Ctrl+V is set as the item's gesture text, while the command and its enabled state
            // come from the bindings below.
            XamMenuItem menuItem4 = new XamMenuItem { Header = "Paste Field", Style = ItemStyleFromType(ItemType.Item), InputGestureText = "Ctrl+V" };
            menuItem4.SetBinding(XamMenuItem.CommandProperty, new Binding("PasteFieldCommand"));
            menuItem4.SetBinding(IsEnabledProperty, new Binding("CanPasteField"));
            Items.Add(menuItem4);
        }
    }
}
