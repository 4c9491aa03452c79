/*
 * A multi-line text box that pops up a menu of field-type choices and public field names from its
 * Retriever whenever it gets focus, a key-up or a mouse-up. Picking a name inserts a wrapped field
 * expression at the caret or over the selection. Picking a type raises ChangeRequested. The menu
 * sits below the box, or above it when it would run off the screen, and is re-placed when the
 * box's height changes. Losing focus, or a real scroll of the enclosing ScrollViewer, ends the
 * edit: the menu closes and EditCommit is raised.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.Wpf.Controls;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf.LiveData;

public class FieldEditorTextBox : TextBox
{
    /// <summary>
    /// Supplies the fields for the menu; while it is null or CanChangeExpression is not true, no
    /// menu is built.
    /// </summary>
    public static readonly DependencyProperty RetrieverProperty =
        DependencyProperty.Register("Retriever", typeof (IFieldsRetriever), typeof (FieldEditorTextBox));

    private Rect _screenBounds;
    private DpiScale _screenScale;
    /// <summary>
    /// Estimated popup height used for placement: the item and separator heights are summed, then
    /// capped at MaxMenuHeight.
    /// </summary>
    private double _menuHeight;
    private const double MaxMenuHeight = 310.0;
    private const double ItemHeight = 28.28;
    private const double SeperatorHeight = 14.14;
    private ScrollViewer _scrollViewer;
    /// <summary>
    /// Set when ActualHeight changes while the menu is open, so the scroll event caused by that
    /// resize does not end the edit.
    /// </summary>
    private bool _heightChanged;
    private readonly Popup _menu;
    private readonly Style _containerStyle;
    private readonly Style _itemStyle;

    public FieldEditorTextBox()
    {
        AcceptsReturn = true;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        TextWrapping = TextWrapping.Wrap;
        VerticalAlignment = VerticalAlignment.Stretch;

        _menu = new WindowPopup(this);

        // Styles are looked up once, at construction; a missing resource leaves the style null.
        _containerStyle = TryFindResource("FieldPopupContainerStyle") as Style;
        _itemStyle = TryFindResource("FieldPopupItemStyle") as Style;
    }

    public IFieldsRetriever Retriever
    {
        get => GetValue(RetrieverProperty) as IFieldsRetriever;
        set => SetValue(RetrieverProperty, value);
    }

    public bool CanChangeFieldType { get; set; }

    public void EndEdit()
    {
        OnEditCommit(EventArgs.Empty);
    }

    public event EventHandler? EditCommit;

    /// <summary>
    /// Unhooks the scroll handler that OpenMenu attached, so a closed menu no longer reacts to
    /// scrolling.
    /// </summary>
    private void OnEditCommit(EventArgs e)
    {
        if (_scrollViewer is not null)
            _scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;

        _menu.IsOpen = false;
        EditCommit?.Invoke(this, e);
    }

    public event EventHandler<ContentManager.Util.FieldEventArgs<FieldItemType>>? ChangeRequested;

    private void OnChangeRequested(ContentManager.Util.FieldEventArgs<FieldItemType> e)
    {
        _menu.IsOpen = false;
        ChangeRequested?.Invoke(this, e);
    }

    private void OpenMenu()
    {
        // Already-open menus are left alone, and nothing opens when CreateMenu finds nothing to
        // show.
        if (_menu.IsOpen || !CreateMenu()) return;
        _menu.IsOpen = true;
        _scrollViewer = Presentation.FindAncestorOrSelf<ScrollViewer>(this);
        if (_scrollViewer is not null)
            _scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        OpenMenu();
        base.OnGotFocus(e);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        OpenMenu();
        base.OnKeyUp(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        OpenMenu();
        base.OnMouseUp(e);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        EndEdit();
        base.OnLostFocus(e);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (_menu?.IsOpen == true && e.Property == ActualHeightProperty)
        {
            _heightChanged = true;
            UpdateMenu();
        }

        base.OnPropertyChanged(e);
    }

    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        //Close when scrolling. Menu becomes mispositioned. Resizing content causes scrolling, which also causes menu
        //to become mispositioned.
        if (sender == e.Source && !_heightChanged && !DoubleUtil.IsZero(e.VerticalChange))
        {
            EndEdit();
            return;
        }

        _heightChanged = false;
    }

    private bool CreateMenu()
    {
        // Returns false when there is no Retriever or it does not allow changing the expression.
        if (Retriever?.CanChangeExpression != true) return false;
        _menuHeight = 0.0;
        var selector = new ItemsControl {Style = _containerStyle};
        var requested = Retriever.RequestFields();

        if (CanChangeFieldType)
        {
            //Add field type items.
            foreach (var itemType in requested.AllowedTypes)
            {
                // Shows the enum member's DescriptionAttribute text when it has one, otherwise its
                // name.
                string value = itemType.GetType().GetMember(itemType.ToString())?[0]
                    .GetCustomAttribute<DescriptionAttribute>()?.Description ?? itemType.ToString();

                selector.Items.Add(CreateFieldTypeItem(value, itemType));
                _menuHeight += ItemHeight;
            }

            //Separate this item type from the public field names.
            if (requested.PublicFieldNames.Any())
            {
                var separator = new Separator {Style = FindResource("SeparatorStyle") as Style};
                selector.Items.Add(separator);
                _menuHeight += SeperatorHeight;
            }
        }

        // With no public names and no type items, nothing is worth showing, so the menu is not
        // opened.
        if (requested.PublicFieldNames.Any())
        {
            //Add compatible public field names.
            foreach (string fieldName in requested.PublicFieldNames)
            {
                var item = new ContentControl {Style = _itemStyle, Content = fieldName};
                item.MouseLeftButtonDown += FieldNameMenuItem_MouseDown;
                selector.Items.Add(item);
                _menuHeight += ItemHeight;
            }
        }
        else if (!CanChangeFieldType)
        {
            return false;
        }

        _menu.Child = selector;
        _screenBounds = WpfScreen.GetScreen(this).Bounds;
        _screenScale = VisualTreeHelper.GetDpi(this);
        // Example: five types, a separator and eight names give 13 × 28.28 + 14.14 = 381.78,
        // capped to 310.
        _menuHeight = Math.Min(_menuHeight, MaxMenuHeight);
        UpdateMenu();
        return true;
    }

    private void UpdateMenu()
    {
        var location = PointToScreen(default);

        // Converts the screen position and screen height by the DPI scale and compares them with
        // the box and menu heights. At scale 1.0, Y = 900, ActualHeight = 40 and menu 310 give
        // 1250 > 1080, so the menu goes above.
        if (location.Y / _screenScale.DpiScaleY + ActualHeight + _menuHeight >
            _screenBounds.Height / _screenScale.DpiScaleY)
        {
            _menu.Placement = PlacementMode.Top;
            _menu.VerticalOffset = 0.0;
        }
        else
        {
            _menu.Placement = PlacementMode.Bottom;
            _menu.VerticalOffset = ActualHeight;
        }
    }

    private ContentControl CreateFieldTypeItem(string display, FieldItemType fieldType)
    {
        var item = new ContentControl {Style = _itemStyle, Content = display, Tag = fieldType};
        item.MouseLeftButtonDown += FieldTypeMenuItem_MouseDown;
        return item;
    }

    /// <summary>
    /// Use this method to apply a <see cref="FieldItemViewModel"/> expression to the item selected in menu.
    /// </summary>
    /// <param name="sender">The item for selected by the user</param>
    private void FieldNameMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Example: Text "Total: " with the caret at 7 and name "Price" gives "Total: {Price}", and
        // the caret moves to 14.
        if (sender is ContentControl {Content: string fieldName})
        {
            int index;

            //If the Text is selected, wee need to delete it once the new expression is ready to be inserted.
            if (SelectionLength > 0)
            {
                index = SelectionStart;
                var output = Text.Remove(index, SelectionLength);
                // The expression is chosen from the text after the selection is removed, so
                // selected braces do not count.
                fieldName = GetFieldExpression(output, index,  fieldName);
                Text = output.Insert(index, fieldName);
            }
            else
            {
                index = CaretIndex;
                fieldName = GetFieldExpression(Text, index, fieldName);
                Text = Text.Insert(index, fieldName);
            }

            index += fieldName.Length;

            //Make sure caret follows the end of the new expression
            CaretIndex = index;
            e.Handled = true;
        }
    }

    private static string GetFieldExpression(string expression, int startIndex, string fieldName)
    {
        //Discover whether all brackets and braces are closed by matching each opening and closing bracket they contain. If every one of
        //them has a corresponding close, we're not in a field name for that type.
        var text = expression[..startIndex];
        // Only '{' and '}' before the insertion point are counted. Equal counts give "{name}";
        // "a{b" (one open, none closed) gives "[name]".
        var braceCount = text.Count(c => c == '{');
        var bracketCount = text.Count(c => c == '}');

        return braceCount == bracketCount ? "{" + fieldName + "}" : "[" + fieldName + "]";
    }

    /// <summary>
    /// Pass the control within the menu that was clicked and determine the called command to use.
    /// </summary>
    private void FieldTypeMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not ContentControl item) return;
        // Tag holds the FieldItemType stored by CreateFieldTypeItem.
        var type = (FieldItemType)item.Tag!;
        OnChangeRequested(ContentManager.Util.FieldEventArgs.Create(type));
        e.Handled = true;
    }
}
