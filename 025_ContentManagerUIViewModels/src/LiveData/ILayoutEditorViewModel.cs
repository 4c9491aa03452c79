using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// The banded layout editor: header, group-by, item and footer bands, sized in pixels.
/// </summary>
public interface ILayoutEditorViewModel : ILayoutViewModel, INotifyPropertyChanged
{
   #region Properties

   IEnumerable<BandEditorViewModel> BandViewModels { get; }

   /// <summary>
   /// The item band is also listed among BandViewModels, exposed here as the one repeated per
   /// record.
   /// </summary>
   BandEditorViewModel ItemBandViewModel { get; }

   /// <summary>
   /// Gets or sets a value that indicates whether or not an Edit Text operation is currently in progress.
   /// </summary>
   bool IsEditingText { get; set; }

   /// <summary>
   /// Copy and paste commands act on the selected fields.
   /// </summary>
   IRelayCommand CopyFieldCommand { get; }

   IRelayCommand PasteFieldCommand { get; }

   /// <summary>
   /// Gets and sets the height, in pixels, of the 'GroupBy' band.
   /// </summary>
   int GroupByHeight { get; set; }

   /// <summary>
   /// Gets and sets the gap between the 'Header' band and the 'Item' band, in pixels.
   /// </summary>
   int HeaderGapHeight { get; set; }

   /// <summary>
   /// Gets and sets the height, in pixels, of the 'Header' band.
   /// </summary>
   int HeaderHeight { get; set; }

   /// <summary>
   /// Gets and sets the gap between items in the 'Item' band, in pixels.
   /// </summary>
   int ItemGapHeight { get; set; }

   /// <summary>
   /// Gets and sets the height, in pixels, of the 'Item' band.
   /// </summary>
   int ItemHeight { get; set; }

   /// <summary>
   /// Gets and sets the left margin, i.e., the offset, in pixels, of fields from the left of
   /// the Layout Editor drawing surface.
   /// </summary>
   int LeftMargin { get; set; }

   /// <summary>
   /// Gets and sets the current Zoom Scale of the Layout Editor drawing surface.
   /// </summary>
   double ZoomScale { get; set; }

   #endregion
   #region Methods

   /// <summary>
   /// Gets a value that indicates whether the current selected fields can move to a different band.
   /// </summary>
   bool CanMoveBetweenBands { get; }

   #endregion
}
