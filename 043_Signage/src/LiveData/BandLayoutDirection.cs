/*
 * Whether bands are laid out forward or in reverse.
 */
namespace Signage.LiveData {
	public enum BandLayoutDirection { 
      Forward,
      Reverse
   }
}
