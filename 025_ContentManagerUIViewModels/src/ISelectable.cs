namespace ContentManager.UI.ViewModels;

/// <summary>
/// Defines a ViewModel property that can be used to monitor the selection state of a Field.
/// </summary>
public interface ISelectable
{
   /// <summary>
   /// A ViewModel property that defines the current Selection State of this Field.
   /// </summary>
   bool IsSelected { get; set; }
}
