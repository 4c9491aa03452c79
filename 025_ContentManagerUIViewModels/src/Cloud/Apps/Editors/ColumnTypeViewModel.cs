/*
 * Immutable pair of a ColumnType and a description string, both fixed at construction without
 * validation.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class ColumnTypeViewModel
	{
		public ColumnType ColumnType { get; }
		public string Description { get; }

		public ColumnTypeViewModel(ColumnType columnType, string description)
		{
			ColumnType = columnType;
			Description = description;
		}
	}
}
