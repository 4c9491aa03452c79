/*
 * Builds a LabelViewModel from a field's data.
 */
using ContentManager.DataModel;

namespace Signage.LiveData {
	public interface ILabelFactory {
		LabelViewModel CreateViewModel(FieldData fieldData);
	}
}
