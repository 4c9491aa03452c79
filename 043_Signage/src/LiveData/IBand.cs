/*
 * A laid-out band element that carries its BandViewModel.
 */
namespace Signage.LiveData {
	public interface IBand : IElement { 
      BandViewModel ViewModel { get; set; }

   }
}
