/*
 * Keeps an HtmlComponent's Text in step with the label view model's Text. It copies the value when
 * the view model is replaced and whenever its Text property changes. While the view model is null,
 * the component's text is left unchanged.
 */
using ZalvaTro.PlayerViewWpf.Controls;

using Signage.LiveData;

using System;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class HtmlComponentController : LiveDataLabelContentController
	{
		private readonly HtmlComponent _html;

		public HtmlComponentController(HtmlComponent html)
		{
			_html = html;
		}

		protected override void HandleLabelViewModelChanged()
		{
			UpdateText();
		}

		private void UpdateText()
		{
			var labelViewModel = LabelViewModel;

			if(labelViewModel != null)
			{
				_html.Text = labelViewModel.Text;
			}
		}

		protected override void HandleLabelViewModelPropertyChanged(String propertyName)
		{
			if(propertyName == nameof(LabelViewModel.Text))
			{
				UpdateText();
			}
		}
	}
}
