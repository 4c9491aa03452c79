/*
 * Concrete distinct-field editor whose rows are plain field items built with the shared layout
 * settings.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData
{
	public class DistinctEditorViewModel :
		DistinctFieldsViewModel<FieldItemViewModel>
	{
		public DistinctEditorViewModel(LayoutSettings settings) :
			base(settings)
		{ }

		protected override FieldItemViewModel CreateField() => new FieldItemViewModel(this.Settings);
	}
}
