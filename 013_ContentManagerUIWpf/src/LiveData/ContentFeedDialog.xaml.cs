/*
 * Code-behind for the content feed dialog, which persists the expanded state of its Sort, Filter,
 * Distinct and cursor sections in the layout user settings. ReadSettings restores a section only
 * when its key is present. WriteSettings builds a new expander map from the existing one and sets
 * these four keys. The cursor section is stored under the key "Cursor" although its element is
 * named Cursors.
 */
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Shared.Settings;
using System.Diagnostics.CodeAnalysis;

namespace ContentManager.UI.Wpf.LiveData;

/// <summary>
/// Interaction logic for ContentFeedDialog.xaml
/// </summary>
public partial class ContentFeedDialog
{
    public ContentFeedDialog()
        : base()
    {
        InitializeComponent();
    }

    public ContentFeedDialog(ContentFeedDialogViewModel viewModel) 
        : base(viewModel)
    {
        InitializeComponent();
        // The dialog starts at the docking panel width and cannot be made narrower than it.
        this.Width = this.MinWidth = LayoutDialogDockingHandler.PanelWidth;
    }

    protected override string MessageTitle => "Content Feed";

    protected override void ReadSettings([NotNull] LayoutUserSettings settings)
    {
        base.ReadSettings(settings);

        // Despite the NotNull annotation, a null settings object or a missing expander map leaves
        // every section in its default state.
        if (settings?.Expanders == null)
        {
            return;
        }

        if (settings.Expanders.TryGetValue(nameof(Sort), out bool expanded))
        {
            Sort.IsExpanded = expanded;
        }
        if (settings.Expanders.TryGetValue(nameof(Filter), out expanded))
        {
            Filter.IsExpanded = expanded;
        }
        if (settings.Expanders.TryGetValue(nameof(Distinct), out expanded))
        {
            Distinct.IsExpanded = expanded;
        }
        if (settings.Expanders.TryGetValue("Cursor", out expanded))
        {
            Cursors.IsExpanded = expanded;
        }
    }

    protected override void WriteSettings([NotNull] LayoutUserSettings settings)
    {
        base.WriteSettings(settings);

        // The base settings are written first. The new SwitchSettings is then built from the
        // existing map before the four keys are assigned.
        settings.Expanders = new SwitchSettings(settings.Expanders)
        {
            [nameof(Sort)] = Sort.IsExpanded,
            [nameof(Filter)] = Filter.IsExpanded,
            [nameof(Distinct)] = Distinct.IsExpanded,
            ["Cursor"] = Cursors.IsExpanded
        };
    }
}
