using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.DynamicUrls;

namespace ContentManager.UI.ViewModels.Apps;

/// <summary>
/// This interface defines a collection of dialog windows that the VirtualBrowser needs to function.
///
/// Likely Virtual Browser is currently the only consumer of this, and the only place this should
/// be instantiated and supported.
/// </summary>
public interface IAppConfigurationDialogRequests
{
   /// <summary>
   /// Displays the OpenFileDialog window.
   /// </summary>
   /// <returns>The selected file path or empty string if no file is selected or the user cancelled the dialog.</returns>
   string? ShowFileBrowseDialog();


   /// <summary>
   /// Displays the System.Windows.Forms.FolderBrowserDialog window.
   /// </summary>
   /// <returns>The selected file path or empty string if no file is selected or the user cancelled the dialog.</returns>
   string ShowFolderBrowseDialog();

   /// <summary>
   /// Displays the Url Browser dialog window.
   /// </summary>
   /// <param name="viewModel"></param>
   /// <param name="modifiedDynamicUrl"></param>
   /// <returns>true/false indicates the user selected OK/Cancel.</returns>
   bool ShowUrlBrowseDialog(UrlBrowseViewModel viewModel, out DynamicUrl? modifiedDynamicUrl);

   /// <summary>
   /// Displays the table editor dialog window.
   /// </summary>
   /// <param name="tableData">The table editor input data.</param>
   /// <param name="translations">The table editor translations.</param>
   /// <param name="columnNames">The names of the paramters' columns.</param>
   /// <param name="modifiedTableData">The modified table data. Is only valid if the method returns true.</param>
   /// <returns></returns>
   bool ShowTableEditor(
      IEnumerable<IDictionary<string, string>> tableData,
      Translations translations,
      IEnumerable<string> columnNames,
      out IEnumerable<IDictionary<string, string>>? modifiedTableData
   );

   /// <summary>
   /// Displays the TextFormatEditor dialog window.
   /// </summary>
   /// <param name="textFormatData">The initial data for the text format editor</param>
   /// <param name="modifiedTextFormat">The modified text format output</param>
   /// <returns></returns>
   bool ShowTextFormatEditor(TextFormat textFormatData, out TextFormat modifiedTextFormat);

   /// <summary>
   /// Displays the color picker dialog window
   /// </summary>
   /// <param name="color">The initial color</param>
   /// <param name="modifiedColorString">The output color</param>
   /// <returns></returns>
   bool ShowColorPickerDialog(string color, out string? modifiedColorString);

   /// <summary>
   /// Displays the content feed dialog window.
   /// </summary>
   /// <param name="contentItems">Items to populate in the feed table, as an IEnumerable of AppContentFeedTableData</param>
   /// <param name="contentTypes">Content availible for editing by this parameter</param>
   /// <param name="modifiedContentItems">The modified content feed table data, as an IEnumerable of AppContentFeedTableData</param>
   /// <returns></returns>
   bool ShowContentFeedDialog(IEnumerable<AppContentFeedTableData> contentItems, IEnumerable<System.Type> contentTypes, out IEnumerable<AppContentFeedTableData>? modifiedContentItems);

   /// <summary>
   /// The browse dialog that this parameter uses has a special event that must be populated with
   /// these values.
   /// </summary>
   /// <returns></returns>
   UrlBrowseInputDataEventArgs GetUrlBrowseInputData();
}
