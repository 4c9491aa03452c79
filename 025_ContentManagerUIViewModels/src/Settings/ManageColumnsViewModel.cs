using ContentManager.UI.Shared.Settings;
using System.Collections.ObjectModel;

namespace ContentManager.UI.ViewModels.Settings
{
    /// <summary>
    /// Use an instance of ManageColumnsViewModel as the model behind a view for managing the
    /// columns of a grid.
    /// </summary>
    public class ManageColumnsViewModel
    {
        public ManageColumnsViewModel(IEnumerable<ColumnSettings> columnSettings)
        {
            // Copies the given settings into a new collection; adding or removing here does not
            // change the source sequence.
            ColumnSettings = new ObservableCollection<ColumnSettings>(columnSettings);
        }

        public ObservableCollection<ColumnSettings> ColumnSettings { get; set; }
    }

}
