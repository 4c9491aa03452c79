/*
 * Contract for a parameter that can register other parameters depending on it.
 */
namespace ContentManager.UI.ViewModels.Apps;

public interface IAppActivationParameter
{
   void AddDependentParameter(AppParameterViewModel dependentViewModel);
}
