using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.ViewModels.LiveData;
using UserControl = System.Windows.Controls.UserControl;

namespace ContentManager.UI.Wpf.LiveData;

public partial class FieldsViewer : UserControl
{
    public FieldsViewer()
    {
        InitializeComponent();
    }

    private FieldsViewerViewModel ViewModel { get; set; }

    public bool IsExpanded
    {
        get => ((Expander)Content).IsExpanded;
        set => ((Expander)Content).IsExpanded = value;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // Each new DataContext adds handlers again, and the ones on the previous view model are
        // not removed.
        if (e.Property == DataContextProperty && e.NewValue is not null)
        {
            ViewModel = (FieldsViewerViewModel)e.NewValue;
            ViewModel.EditorViewModel.ItemBandViewModel.PropertyChanged += ViewModel_PropertyChanged;
            Tabs.SelectionChanged += Tabs_SelectionChanged;
        }

        base.OnPropertyChanged(e);
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Tab selection follows ShowHighlighted: true or null selects tab 1, false selects tab 0.
        if (e.PropertyName.Equals(nameof(ViewModel.EditorViewModel.ItemBandViewModel.ShowHighlighted)))
        {
            // The selection handler is detached while the tab is set here, so the change does not
            // write back to ShowHighlighted.
            Tabs.SelectionChanged -= Tabs_SelectionChanged;
            int index = ViewModel.EditorViewModel.ItemBandViewModel.ShowHighlighted != false ? 1 : 0;
            var tab = (TabItem) Tabs.Items[index];
            Tabs.SelectedItem = tab;
            tab.Focus();
            Tabs.SelectionChanged += Tabs_SelectionChanged;
        }
    }

    private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        //We are intentionally changing the EditorViewModel property that originally set the Tabs Selected Index.
        //The underlying logic for the field bands causes the screen to redraw the grid, so unsubscription
        //by the event listener, setting the property and then resubscribing allows it to fire only when one tab is clicked.
        ViewModel.EditorViewModel.ItemBandViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.EditorViewModel.ItemBandViewModel.ShowHighlighted = Tabs.SelectedIndex == 1;
        ViewModel.EditorViewModel.ItemBandViewModel.PropertyChanged += ViewModel_PropertyChanged;
    }
}
