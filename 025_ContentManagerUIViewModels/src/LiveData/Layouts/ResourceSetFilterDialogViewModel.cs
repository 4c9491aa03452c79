/*
 * Drives a dialog that edits only the filter rules and distinct fields of a
 * FreeFormEventListLayout, each through its own editor view model, with undo buttons tied to the
 * settings' undo manager. The getter returns a new layout that carries just those two values, and
 * the setter copies them back, ignoring a null layout. Init and Cleanup forward to both
 * sub-editors before the base class runs.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ResourceSetFilterDialogViewModel : LayoutDialogViewModelBase<FreeFormEventListLayout>
    {
        public ResourceSetFilterDialogViewModel(LayoutSettings settings)
            : base(settings)
        {
            FilterViewModel   = new FilterEditorViewModel(settings);
            DistinctViewModel = new DistinctEditorViewModel(settings);

            // When settings is null, a null undo manager is passed here.
            UndoViewModel = new UndoButtonsViewModel(settings?.UndoManager);
        }

        public FilterEditorViewModel   FilterViewModel   { get; }
        
        public DistinctEditorViewModel DistinctViewModel { get; }

        public UndoButtonsViewModel UndoViewModel { get; }
        
        public override FreeFormEventListLayout Layout
        {
            get
            {
                // Every other member keeps the default of a new layout, so sort, shuffle and
                // cursor settings are not carried.
                var layout = new FreeFormEventListLayout
                {
                    FilterRules    = FilterViewModel.FilterRules,
                    DistinctFields = DistinctViewModel.DistinctFieldNames
                };

                return layout;
            }
            set
            {
                if (value == null)
                    return;

                FilterViewModel.FilterRules      = value.FilterRules;
                DistinctViewModel.DistinctFieldNames = value.DistinctFields;
            }
        }

        public override void Init()
        {
            FilterViewModel.Init();
            DistinctViewModel.Init();
            
            base.Init();
        }

        public override void Cleanup()
        {
            // Sub-editors are cleaned before the undo buttons and the base class, following the
            // order Init uses.
            FilterViewModel.Cleanup();
            DistinctViewModel.Cleanup();
            UndoViewModel.Cleanup();

            base.Cleanup();
        }
    }
}
