/*
 * Shows or hides dependent parameter view models by whether this parameter's value equals each
 * one's activation value. Registering sets visibility at once, and NotifyDependentParameters
 * re-evaluates every registered entry and also takes each out of edit mode.
 */
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.Apps;

public class AppActivationParameterManager<T> {
    private readonly List<KeyValuePair<AppParameterViewModel, T>> _dependentParameters = new();

    public void AddDependentParameter(AppParameterViewModel dependentViewModel, T activationValue, T myValue) {
        _dependentParameters.Add(new KeyValuePair<AppParameterViewModel, T>(dependentViewModel, activationValue));
        dependentViewModel.IsVisible = EqualsHelpers.ObjectEquals(activationValue, myValue);
    }

    public void NotifyDependentParameters(T newValue) {
        foreach (KeyValuePair<AppParameterViewModel, T> kvp in _dependentParameters) {
            kvp.Key.IsVisible = EqualsHelpers.ObjectEquals(kvp.Value, newValue);
            kvp.Key.IsInEditMode = false;
        }
    }
}
