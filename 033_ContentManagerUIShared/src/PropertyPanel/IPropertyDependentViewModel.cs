/*
 * A view model that the mediator updates after a dependent property changes through
 * CheckDependency.
 */
namespace ContentManager.UI.Shared.PropertyPanel;

public interface IPropertyDependentViewModel : IPropertyViewModel
{
	void UpdateFromDependent(string propertyName, object? propertyValue);
}
