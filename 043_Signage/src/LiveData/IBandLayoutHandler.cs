/*
 * Layout hooks for bands: calls around a layout pass, a measurer, view-model setup, and handling
 * of creation and update requests.
 */
namespace Signage.LiveData {
	public interface IBandLayoutHandler {
		void BeforeLayout();
		void AfterLayout();
		ILiveDataMeasurer Measurer { get; }
		void InitializeBandViewModel(BandViewModel bandViewModel);
		bool HandleCreationRequest(BandCreationRequest request);
		bool HandleUpdateRequest(BandUpdateRequest request);
		void AddBand(BandCreationRequest request);
	}
}
