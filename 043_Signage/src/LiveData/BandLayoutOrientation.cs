/*
 * Whether bands are laid out horizontally or vertically.
 */
namespace Signage.LiveData {
	public enum BandLayoutOrientation { 
      Horizontal,
      Vertical
   }
}
