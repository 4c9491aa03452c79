/*
 * A band container with settable width and height, minimum sizes, and ways to clear explicit
 * sizes.
 */
namespace Signage.LiveData {
	public interface IBandContainer : IElement { 
      double Width { get; set; }
      double Height { get; set; }
      double MinWidth { get; }
      double MinHeight { get; }
      void ClearHeight();
      void ClearWidth();
   }
}
