using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels;

/// <summary>
/// Defines a ViewModel property that can be used to reorder fields within a container.
/// </summary>
public interface IReorderFieldViewModel<T> where T : MvvmViewModelBase
{
   /// <summary>
   /// Moves sourceField to where targetField is within the same container.
   /// </summary>
   void ReorderField(T sourceField, T targetField);
}
