using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.Wpf.Cloud.Apps;
using Infragistics.Windows.DataPresenter;
using ContentManager.UI.ViewModels.Cloud.Apps;

namespace ContentManager.UI.Wpf.Cloud.Apps
{
  /// <summary>
  /// This class is used to determine the style to apply to data records. There are several different styles that we 
  /// need to apply to data records depending on what type of data the record represents.
  /// </summary>
  public class ParameterRowStyleSelector : StyleSelector
  {
    /// <summary>
    /// SelectStyle returns the appropriate style to apply a data record based on the type of 
    /// business object it represents.
    /// </summary>
    /// <param name="item">business object</param>
    /// <param name="container">container</param>
    /// <returns>style</returns>
    public override Style SelectStyle(object item, DependencyObject container)
    {
      // Assumes every item is a DataRecord; any other item throws on the cast.
      var dr = (DataRecord)item;
      // Parameter rows get the parameter style; any other data item is styled as a group row. Both
      // keys must resolve from the data presenter's resources.
      return (Style)dr.DataPresenter.FindResource(dr.DataItem is ParameterViewModel ? "DataRecordCellAreaParameter" : "DataRecordCellAreaGroup");
    }
  }
}
