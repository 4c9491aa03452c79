/*
 * Runs the full live-data layout dialog. The editor view model owns the visual layout, while the
 * sidebar's sort, filter, distinct and cursor editors own the data-selection rules. The Layout
 * getter builds a new FreeFormEventListLayout: the editor writes the visuals and the five sidebar
 * values are then copied in. The setter reads the visuals into the editor and spreads those values
 * back to the sidebar. PagingBehavior passes straight through to the editor, and SetPreviewLayout
 * pushes both the paging style and the layout into the preview.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using static ContentManager.DataModel.EventListContent;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class LiveDataLayoutDialogViewModel : LayoutEditorDialogViewModelBase<LiveDataLayoutEditorViewModel, FreeFormEventListLayout>
    {
        public LiveDataLayoutDialogViewModel(LayoutSettings settings)
            : base(settings)
        {
        }

        public override FreeFormEventListLayout Layout
        {
            get
            {
                var layout = new FreeFormEventListLayout();
                // The sidebar values are assigned after Write, so they are what the returned
                // layout carries for these five properties.
                EditorViewModel.Write(layout);
                layout.ShuffleProperties = SidebarViewModel.SortViewModel.ShuffleProperties;
                layout.SortRules         = SidebarViewModel.SortViewModel.SortRules;
                layout.FilterRules       = SidebarViewModel.FilterViewModel.FilterRules;
                layout.DistinctFields    = SidebarViewModel.DistinctViewModel.DistinctFieldNames;
                layout.CursorProperties  = SidebarViewModel.CursorViewModel.Cursor;
                
                return layout;
            }
            set
            {
                // A null layout leaves both the editor and the sidebar as they are.
                if (value == null)
                    return;

                EditorViewModel.Read(value);
                SidebarViewModel.SortViewModel.ShuffleProperties     = value.ShuffleProperties;
                SidebarViewModel.SortViewModel.SortRules             = value.SortRules;
                SidebarViewModel.FilterViewModel.FilterRules         = value.FilterRules;
                SidebarViewModel.DistinctViewModel.DistinctFieldNames = value.DistinctFields;
                SidebarViewModel.CursorViewModel.Cursor               = value.CursorProperties;
            }
        }

        public PagingType PagingBehavior
        {
            get => EditorViewModel.PagingBehavior;
            set => EditorViewModel.PagingBehavior = value;
        }

        protected override LiveDataLayoutEditorViewModel CreateEditor()
        {
            return new LiveDataLayoutEditorViewModel(Settings, ToolbarViewModel.ZoomViewModel);
        }
        
        public override void SetMediators(CustomDescriptor descriptor, IPropertyPanel propertyPanel)
        {
            // Attaches a LiveDataLayoutMediator that links the panel's descriptor to this editor,
            // then lets the base class set up its own mediators.
            EditorViewModel.Mediator = new LiveDataLayoutMediator(descriptor, EditorViewModel, propertyPanel);
            base.SetMediators(descriptor, propertyPanel);
        }

        public override void SetPreviewLayout()
        {
            // The cast requires the preview content to be an EventListContent. PagingStyle is set
            // first, then a layout newly built on this call.
            var preview = (EventListContent) Settings.PreviewContent;
            preview.PagingStyle = PagingBehavior;
            preview.Layout      = Layout;
        }
    }
}
