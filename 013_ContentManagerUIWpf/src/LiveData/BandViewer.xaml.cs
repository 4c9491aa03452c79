/*
 * Code-behind for a band view that exposes a header and a highlighted-message flag as dependency
 * properties and handles clicks on field names to change the selection. A Ctrl or Shift click
 * toggles one field's selection. A plain click on an unselected field clears the band's selection
 * and then selects only that field.
 */
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;
using System.Windows;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.LiveData;

public partial class BandViewer
{

    public BandViewer()
        : base()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(BandViewer));
    public object Header
    {
        get => this.GetValue(HeaderProperty);
        set => this.SetValue(HeaderProperty, value);
    }

    public static readonly DependencyProperty ShowHighlightedMessageProperty = DependencyProperty.Register(nameof(ShowHighlightedMessage), typeof(bool), typeof(BandViewer), new PropertyMetadata(false));
    public object ShowHighlightedMessage
    {
        get => this.GetValue(ShowHighlightedMessageProperty);
        set => this.SetValue(ShowHighlightedMessageProperty, value);
    }

    private void FieldName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var source = (FieldEditorViewModel)((FrameworkElement)sender).DataContext;
        // Either modifier is enough. The click is marked handled so it stops routing.
        if (((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0))
        {
            source.IsSelected = !source.IsSelected;
            e.Handled = true;
        }
        else
        { 
            // A plain click on a field that is already selected changes nothing and leaves the
            // event unhandled, so it keeps routing to other handlers.
            if (!source.IsSelected)
            {
                ((BandEditorViewModel)(this.DataContext)).ClearSelected();
                source.IsSelected = true;
                e.Handled = true;
            }
        }
    }
}
