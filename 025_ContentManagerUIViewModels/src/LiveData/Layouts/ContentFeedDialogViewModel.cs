/*
 * Drives a dialog that edits only the data-selection parts of a FreeFormEventListLayout: shuffle
 * and sort rules, filter rules, distinct fields and cursor properties. Each part is held by its
 * own editor view model, built from the shared settings. The Layout getter assembles a new layout
 * from those editors, and the setter spreads an existing layout back into them. Init and Cleanup
 * forward to every sub-editor before the base class runs.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ContentFeedDialogViewModel : LayoutDialogViewModelBase<FreeFormEventListLayout>
    {
        public ContentFeedDialogViewModel(LayoutSettings settings)
            : base(settings)
        {
            SortViewModel     = new SortEditorViewModel(settings);
            FilterViewModel   = new FilterEditorViewModel(settings);
            DistinctViewModel = new DistinctEditorViewModel(settings);
            CursorViewModel   = new CursorEditorViewModel(settings);

            // When settings is null, the null-conditional passes a null undo manager, while the
            // sub-editors receive the null settings as given.
            UndoViewModel = new UndoButtonsViewModel(settings?.UndoManager);
        }

        public SortEditorViewModel     SortViewModel     { get; }
        public FilterEditorViewModel   FilterViewModel   { get; }
        public DistinctEditorViewModel DistinctViewModel { get; }
        public CursorEditorViewModel   CursorViewModel   { get; }
        
        public UndoButtonsViewModel UndoViewModel { get; }

        public override FreeFormEventListLayout Layout
        {
            get
            {
                // Only the five data-selection properties are set; every other member keeps the
                // value a new FreeFormEventListLayout starts with.
                var layout = new FreeFormEventListLayout
                {
                    ShuffleProperties = SortViewModel.ShuffleProperties,
                    SortRules         = SortViewModel.SortRules,
                    FilterRules       = FilterViewModel.FilterRules,
                    DistinctFields    = DistinctViewModel.DistinctFieldNames,
                    CursorProperties  = CursorViewModel.Cursor
                };

                return layout;
            }
            set
            {
                // A null layout leaves every sub-editor unchanged.
                if (value == null)
                    return;

                SortViewModel.ShuffleProperties   = value.ShuffleProperties;
                SortViewModel.SortRules           = value.SortRules;
                FilterViewModel.FilterRules       = value.FilterRules;
                DistinctViewModel.DistinctFieldNames = value.DistinctFields;
                CursorViewModel.Cursor                = value.CursorProperties;
            }
        }

        public override void Init()
        {
            // Sub-editor setup runs first and base setup last. Cleanup below follows the same
            // order and also releases the undo view model, which Init never touches.
            SortViewModel.Init();
            FilterViewModel.Init();
            DistinctViewModel.Init();
            CursorViewModel.Init();
            
            base.Init();
        }

        public override void Cleanup()
        {
            SortViewModel.Cleanup();
            FilterViewModel.Cleanup();
            DistinctViewModel.Cleanup();
            CursorViewModel.Cleanup();
            
            UndoViewModel.Cleanup();

            base.Cleanup();
        }
    }
}
