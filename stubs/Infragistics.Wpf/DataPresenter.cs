// Stand-in for Infragistics.Windows.DataPresenter's DataRecord: called members only (the bound item and the presenter
// that shows it, whose resources the row style selector reads; its children and expanded state).
using System.Collections;
using System.Linq;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
  public class DataPresenterBase : Control
  {
  }

  public class DataRecord
  {
    public DataRecord(DataPresenterBase dataPresenter, object dataItem)
    {
      DataPresenter= dataPresenter;
      DataItem= dataItem;
    }

    public DataPresenterBase DataPresenter { get; }

    public object DataItem { get; }

    public bool IsDataRecord => true;

    /// <summary>A record has children when its item holds a non-empty collection (a group and its rows).</summary>
    public bool HasChildren =>
      DataItem?.GetType().GetProperties().Any(p => p.PropertyType != typeof(string) &&
                                                  typeof(IEnumerable).IsAssignableFrom(p.PropertyType) &&
                                                  (p.GetValue(DataItem) as IEnumerable)?.GetEnumerator().MoveNext() == true) == true;

    public bool IsExpanded { get; set; }
  }
}
