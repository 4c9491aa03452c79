/*
 * Runs the editing dialog for a clock layout. The base class creates a ClockLayoutEditorViewModel,
 * and the constructor then turns off item anchoring, highlighted fields and row interactivity on
 * its item band and hides the sidebar's data view. Fields may only change to the clock or built-in
 * types. The Layout property converts between the dialog and a ClockLayout through the editor's
 * Write and Read. SetPreviewLayout pushes a newly built layout into the preview content.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ClockLayoutDialogViewModel : LayoutEditorDialogViewModelBase<ClockLayoutEditorViewModel, ClockLayout>
    {
        public ClockLayoutDialogViewModel(LayoutSettings settings)
            : base(settings)
        {
            EditorViewModel.ItemBandViewModel.CanAnchorItems = false;
            EditorViewModel.ItemBandViewModel.CanHaveHighlightedFields = false;
            EditorViewModel.ItemBandViewModel.CanSetRowInteractivity = false;

            SidebarViewModel.ShowData = false;
        }

        public override ClockLayout Layout
        {
            get
            {
                var layout = new ClockLayout();
                // Each read of Layout builds a new ClockLayout, so two reads give two distinct
                // objects.
                EditorViewModel.Write(layout);
                return layout;
            }
            set
            {
                // A null layout is ignored, and the editor keeps its current state.
                if (value == null)
                    return;

                EditorViewModel.Read(value);
            }
        }

        protected override IEnumerable<FieldItemType> AllowedChangeTypes => new[] {FieldItemType.Clock, FieldItemType.Builtin};

        protected override ClockLayoutEditorViewModel CreateEditor()
        {
            return new ClockLayoutEditorViewModel(Settings, ToolbarViewModel.ZoomViewModel);
        }

        public override void SetMediators(CustomDescriptor descriptor, IPropertyPanel propertyPanel)
        {
            EditorViewModel.Mediator = new ClockLayoutMediator(descriptor, EditorViewModel, propertyPanel);
            base.SetMediators(descriptor, propertyPanel);
        }

        public override void SetPreviewLayout()
        {
            ((ClockContent) Settings.PreviewContent).Layout = Layout;
        }
    }
}
