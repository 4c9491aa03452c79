/*
 * Holds one selectable label value with its id and display text; LabelViewModel listens for its
 * IsSelected changes and clears its own all-values selection when a value is deselected.
 */
using System;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Devices
{
    /// <summary>
    /// Value of a label.
    /// </summary>
	public class LabelValueViewModel : MvvmViewModelBase
	{
	    public String ValueString { get; }

	    public Guid Id { get; }

		private Boolean _isSelected;

		public Boolean IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				 SetProperty(ref _isSelected, value);
			}
		}

		public LabelValueViewModel(Guid id, String valueString, Boolean isSelected)
		{
			Id = id;
			ValueString = valueString;
			// Set through the property, so a true value raises a change notification, while false
			// matches the field's default and raises none.
			IsSelected = isSelected;
		}
	}
}
