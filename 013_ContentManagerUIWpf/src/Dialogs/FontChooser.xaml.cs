/*
 * Code-behind for a control that chooses a font family and size, with an embedded EffectChooser.
 * The control's view model also feeds the effect chooser's view model. The family list is a
 * filtered collection view: typing in the family text box refreshes it, and the filter keeps the
 * items whose text contains the view model's filter text. The selection handlers scroll the chosen
 * family or size into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using ContentManager.UI.ViewModels.Fonts;

namespace ContentManager.UI.Wpf.Dialogs
{
    /// <summary>
    /// Displays a FontChooser allowing the user to select a font family, face, and size.
    /// </summary>
    public partial class FontChooser : UserControl
    {
        #region fields
        
        /// <summary>
        /// A default instance lets the filter and ViewModel work before SetViewModel is called.
        /// </summary>
        private FontChooserViewModel _viewModel = new FontChooserViewModel();
        
        #endregion

        #region constructors
        
        public FontChooser()
        {
            this.InitializeComponent();
		}

        #endregion
        
        #region methods

        public void SetViewModel(FontChooserViewModel viewModel)
        {
            _viewModel = viewModel;
            this.DataContext = viewModel;
            // Passes the nested effect view model on, so both parts of the control share one
            // FontChooserViewModel.
            _effectChooser.SetViewModel(viewModel.EffectViewModel);
        }
        
        private void _familyListBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            _familyListBox.ScrollIntoView(_familyListBox.SelectedItem);
        }

        private void _sizeListBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            _sizeListBox.ScrollIntoView(_sizeListBox.SelectedItem);
        }

        private void CollectionViewSource_Filter(Object sender, FilterEventArgs e)
        {
            String item = e.Item == null ? null : e.Item.ToString();
            // Empty or null items are always rejected. An empty filter accepts everything else.
            // Otherwise the match is a case-insensitive substring, so "ari" keeps "Arial" and
            // drops "Times".
            e.Accepted = !String.IsNullOrEmpty(item) && (String.IsNullOrEmpty(_viewModel.FilterText) || item.IndexOf(_viewModel.FilterText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The collection view does not filter again by itself when the text changes. Refresh runs
        /// CollectionViewSource_Filter over every item again.
        /// </summary>
        private void _familyTextBox_TextChanged(Object sender, TextChangedEventArgs e)
        {
            ((CollectionViewSource)this.Resources["FamilyCollection"]).View.Refresh();
        }
        #endregion

        #region properties

        public FontChooserViewModel ViewModel
        {
            get { return _viewModel; }
        }
        
        #endregion
    }
}
