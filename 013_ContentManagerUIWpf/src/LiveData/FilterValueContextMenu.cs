/*
 * Builds the value menu for a filter row the first time it opens. The menu holds a literal text
 * box, a "Value From Field" submenu of public field names, a "Machine Variable" submenu with a
 * text box, and, for field rows, up to 25 sorted unique values. Text boxes bind two-way to row
 * properties. Value items bind to commands on the row by name, with the header text as the
 * parameter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.Wpf.Controls;
using Infragistics.Controls.Menus;
using Binding = System.Windows.Data.Binding;
using BindingMode = System.Windows.Data.BindingMode;
using FrameworkElement = System.Windows.FrameworkElement;

namespace ContentManager.UI.Wpf.LiveData;

/// <summary>
/// Implements ContextMenuBase and contains the logic for the literal and field value menus.
/// </summary>
public class FilterValueContextMenu : ContextMenuBase
{
    /// <summary>
    /// Once set, later openings reuse the built items; it stays false for Field rows, so their menu
    /// is rebuilt on each opening.
    /// </summary>
    private bool _created;

    protected override void OnOpening(OpeningEventArgs args)
    {
        base.OnOpening(args);
        if (args.Cancel || _created) return;
        Items.Clear();

        var clickedItem = args.GetClickedElements<FrameworkElement>()[0];
        var filterItem = (FieldItemFilterViewModel) clickedItem.DataContext;
        // The clicked element's Tag carries the event data that supplies field names and unique
        // values; null yields no such items.
        var events = ((IEnumerable<Event>?) clickedItem.Tag)?.ToList();

        CreateItem(CreateTextBox(nameof(FieldItemFilterViewModel.LiteralValue)), Items);
        CreateValueFromFields(events);

        var field = CreateItem("Machine Variable", Items);
        CreateItem(CreateTextBox(nameof(FieldItemFilterViewModel.VariableValue)), field.Items);
        CreateFieldValues(filterItem, events);
        _created = filterItem.ItemType != FieldItemType.Field;
    }

    private void CreateFieldValues(FieldItemViewModel viewModel, IEnumerable<Event>? eventData)
    {
        if (viewModel.ItemType != FieldItemType.Field) return;

        //Add unique values.
        var list = Event.UniqueValues(eventData, viewModel.Text);

        if (list.Count > 0)
        {
            Items.Add(CreateSeparator());
            // Sorted with Event.Comparer, and only the first 25 values are kept, so long lists
            // stay short.
            list = list.OrderBy(s => s, Event.Comparer).Take(25).ToList();

            foreach (string text in list)
                CreateItem(text, nameof(FieldItemFilterViewModel.SetLiteralValueCommand), Items);
        }
    }

    private void CreateValueFromFields(IEnumerable<Event>? eventData)
    {
        var fieldNames = Event.UniquePublicFieldNames(eventData).ToList();

        if (fieldNames.Any())
        {
            var field = CreateItem("Value From Field", Items);

            foreach (string name in fieldNames)
                CreateItem(name, nameof(FieldItemFilterViewModel.SetFieldValueCommand), field.Items);
        }
    }

    private XamMenuItem CreateItem(object header, IList items)
    {
        var item = new XamMenuItem
        {
            Header = header,
            Style = ItemStyleFromType(ItemType.Item)
        };
        items.Add(item);
        return item;
    }

    /// <summary>
    /// The command binding resolves by name against the item's DataContext, and the header text is
    /// passed as the command parameter.
    /// </summary>
    private void CreateItem(string header, string commandName, IList items)
    {
        var item = CreateItem(header, items);
        item.SetBinding(XamMenuItem.CommandProperty, new Binding(commandName));
        item.CommandParameter = header;
    }

    private TextBox CreateTextBox(string propertyName)
    {
        var control = CreateTextBox();
        // Two-way binding writes typed text straight back to the row property.
        control.SetBinding(TextBox.TextProperty, new Binding(propertyName) { Mode = BindingMode.TwoWay });
        return control;
    }
}
