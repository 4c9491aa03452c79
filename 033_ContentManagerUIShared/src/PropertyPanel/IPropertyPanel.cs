/*
 * The display surface a mediator selects its descriptor into, refreshes and searches for dependent
 * view models.
 */
namespace ContentManager.UI.Shared.PropertyPanel;

public interface IPropertyPanel
{
    object? SelectedObject { get; set; }

    void Refresh();

    IPropertyDependentViewModel? FindDependentViewModel<T>()
        where T : class, IPropertyDependentViewModel;
}
