// Stand-in for Infragistics.Windows.DataPresenter's DataRecord: called members only (the bound item and the presenter
// that shows it, whose resources the row style selector reads).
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
  }
}
