using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// View model for a layout editor dialog.
/// </summary>
/// <typeparam name="TEditor">Layout editor view model type.</typeparam>
/// <typeparam name="TLayout">Layout type.</typeparam>
public abstract class LayoutEditorDialogViewModelBase<TEditor, TLayout>
    : LayoutDialogViewModelBase<TLayout>, ILayoutEditorDialogViewModel
    where TEditor : LayoutEditorViewModelBase<TLayout>
    where TLayout : BaseLevel
{
    /// <summary>
    /// Initialises a new instance of the LayoutEditorDialogViewModelBase class.
    /// </summary>
    /// <param name="settings">Layout settings.</param>
    protected LayoutEditorDialogViewModelBase(LayoutSettings settings) : base(settings)
    {
        // The toolbar is built first. The editor comes next, and the sidebar must come after it
        // because its constructor takes EditorViewModel.
        ToolbarViewModel = new ToolbarViewModel(settings, true);
        // CreateEditor is abstract and runs inside the base constructor, so an override runs
        // before any derived constructor body and must not rely on fields that body sets.
        EditorViewModel = CreateEditor();
        SidebarViewModel = new SidebarViewModel(settings, EditorViewModel);
    }

    #region Public Properties
    /// <summary>
    /// Gets the layout editor view model.
    /// </summary>
    public TEditor EditorViewModel { get; }

    /// <summary>
    /// Gets the editor toolbar view model.
    /// </summary>
    public ToolbarViewModel ToolbarViewModel { get; }

    /// <summary>
    /// Gets the editor side bar view model.
    /// </summary>
    public SidebarViewModel SidebarViewModel { get; }

    /// <summary>
    /// Gets or sets whether the editor session is in text editing mode or not.
    /// </summary>
    public override bool IsEditingText
    {
        get => EditorViewModel.IsEditingText;
        set => EditorViewModel.IsEditingText = value;
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Sets the mediators of the layout editor.
    /// </summary>
    public virtual void SetMediators(CustomDescriptor descriptor, IPropertyPanel propertyPanel)
    {
        // Only the fields mediator is assigned here. EditorViewModel.Init throws if FieldsMediator
        // or Mediator is still null, so this has to run before Init.
        EditorViewModel.FieldsMediator = new MultipleFieldMediator(new MultipleFieldDescriptor(Settings.Context), propertyPanel);
    }

    public override void SetPreviewEnabled(bool enabled)
        => ToolbarViewModel.IsPreviewEnabled = enabled;

    /// <summary>
    /// Initialises the view model.
    /// </summary>
    public override void Init()
    {
        // The editor is initialised first because its Init checks the mediators and sets band
        // sizes and backgrounds before the sidebar and base initialise.
        EditorViewModel.Init();
        SidebarViewModel.Init();
        base.Init();
    }

    /// <summary>
    /// Cleans the view model up.
    /// </summary>
    public override void Cleanup()
    {
        // The children are cleaned up before the base, so their message registrations and handlers
        // are released while the shared settings are still in place.
        EditorViewModel.Cleanup();
        ToolbarViewModel.Cleanup();
        SidebarViewModel.Cleanup();
        base.Cleanup();
    }

    public bool MoveSelectedFields(GestureDirection direction, bool jump)
        => EditorViewModel.MoveSelectedFields(direction, jump);

    public bool SelectField(bool previous) => EditorViewModel.SelectField(previous);

    public bool DeleteSelectedFields() => EditorViewModel.DeleteSelectedFields();

    public bool ClearSelectedFields() => EditorViewModel.ClearSelectedFields();

    #endregion

    #region Protected Methods
    /// <summary>
    /// Creates the specific layout editor view model.
    /// </summary>
    /// <returns>A layout editor view model.</returns>
    protected abstract TEditor CreateEditor();

    #endregion
}
