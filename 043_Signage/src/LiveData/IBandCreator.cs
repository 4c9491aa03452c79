/*
 * Creates header and footer bands, and creates page bands from view models.
 */
namespace Signage.LiveData {
	public interface IBandCreator { 
      IBand CreateHeaderBand();
      IBand CreateFooterBand();
      IBand CreateBand(LiveDataPage page, BandViewModel bandViewModel);
   }
}
