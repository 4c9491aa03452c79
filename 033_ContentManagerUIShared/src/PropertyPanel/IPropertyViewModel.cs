/*
 * Binds one named property of a spec collection to an editor view model and syncs it both ways.
 */
using ContentManager.UI.Shared.ComponentModel;

namespace ContentManager.UI.Shared.PropertyPanel;

public interface IPropertyViewModel
{
    void SetProperty(IPropertySpecCollection propSpec, string propertyName, IValueDelegator valueDelegator);

    void UpdateFromSource();

    void PushToSource();
}
