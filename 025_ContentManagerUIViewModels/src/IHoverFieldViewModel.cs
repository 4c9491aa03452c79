namespace ContentManager.UI.ViewModels;

/// <summary>
/// Defines a ViewModel property that can be used to monitor the Hovered state of a Field.
/// </summary>
public interface IHoverFieldViewModel
{
   /// <summary>
   /// A ViewModel property that defines the current Hovered State of this Field.
   /// </summary>
   bool IsHovered { get; set; }
}
