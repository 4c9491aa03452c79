/*
 * Wraps an EffectChooserViewModel held in DataContext. The effect data get and set methods pass
 * straight through to that view model. Two DataGrid handlers put each newly current cell into edit
 * mode and focus its value text box, so the user can type at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using ContentManager.UI.ViewModels.Effects;

namespace ContentManager.UI.Wpf.Dialogs
{
	public partial class EffectChooser : UserControl
	{
		public EffectChooser()
		{
			this.InitializeComponent();
		}

        public void SetViewModel(EffectChooserViewModel viewModel)
        {
            this.DataContext = viewModel;
        }

        public void GetSelectedEffectData(out string name, out IDictionary<string, string> attributes)
        {
            // SetViewModel must have been called first. Otherwise the cast fails, or it yields
            // null and the next call throws.
            EffectChooserViewModel viewModel = (EffectChooserViewModel)this.DataContext;
            viewModel.GetSelectedEffectData(out name, out attributes);
        }

        public void SetSelectedEffectData(string name, IDictionary<string, string> attributes)
        {
            EffectChooserViewModel viewModel = (EffectChooserViewModel)this.DataContext;

            viewModel.SetSelectedEffectData(name, attributes);
        }

        private void DataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Assumes the editing element is a ContentPresenter whose first visual child holds the
            // editor. Any other child is skipped.
            TextBox tb = System.Windows.Media.VisualTreeHelper.GetChild((ContentPresenter)e.EditingElement, 0) as TextBox;
            // Only the text box named _valueTextBox gets focus.
            if (tb != null && tb.Name == "_valueTextBox")
            {
                tb.Focus();
            }
        }

        /// <summary>
        /// Opening the edit every time the current cell changes means moving to a cell needs no
        /// extra click before typing.
        /// </summary>
        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            ((DataGrid)sender).BeginEdit();
        }
    }
}
