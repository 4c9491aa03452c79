/*
 * How a live data label renders: as text, HTML or media.
 */
namespace Signage.LiveData {
	public enum LiveDataLabelFormat { 
      Text,
      Html,
      Media
   }
}
