using System.Collections.Generic;
using ContentManager.DataModel;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// Layout editing inside a dialog, with data retrieval and a live preview shown in the
/// VirtualBrowser control.
/// </summary>
public interface ILayoutDialogViewModel : ILayoutViewModel, INotifyPropertyChanged
{
   /// <summary>
   /// Gets or sets a value that indicates whether or not an Edit Text operation is currently in progress.
   /// </summary>
   bool IsEditingText { get; set; }

   /// <summary>
   /// Retrieves the data fields for the current layout definition.
   /// </summary>
   /// <param name="url">A <see cref="DynamicUrl"/> used to retrieve the data used to populate the Data Dictionary used during Layout Editing.</param>
   /// <param name="format">A <see cref="DataFormat"/> used to retrieve the data used to populate the Data Dictionary used during Layout Editing.</param>
   /// <param name="joinedDataSets">An <see cref="IEnumerable{T}"/> of <see cref="JoinedDataSet"/> used to retrieve the data used to populate the Data Dictionary used during Layout Editing.</param>
   void RetrieveData(DynamicUrl url, DataFormat format, IEnumerable<JoinedDataSet> joinedDataSets);

   /// <summary>
   /// Using the current <paramref name="enabled"/> state, updates the VirtualBrowser Control to either show, or not show, the Layout Preview.
   /// </summary>
   void SetPreviewEnabled(bool enabled);

   /// <summary>
   /// Using the current <see cref="ILayoutViewModel.Settings"/> and <see cref="ContentManager.DataModel.Layout.FieldCollection{T}"/> state of
   /// this <see cref="LayoutDialogViewModel"/>, updates the VirtualBrowser Layout Preview.
   /// </summary>
   void SetPreviewLayout();
}
