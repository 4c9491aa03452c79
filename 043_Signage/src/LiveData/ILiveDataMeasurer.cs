/*
 * Measures the height of label text and supplies a label factory.
 */
namespace Signage.LiveData {
	public interface ILiveDataMeasurer {
		ILabelFactory LabelFactory { get; }
		double TextHeight(LabelViewModel label);
	}
}
