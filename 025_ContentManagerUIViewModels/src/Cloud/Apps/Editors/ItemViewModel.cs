/*
 * Bindable row holding a label and a value for editable lists, plus hover, expansion and a display
 * position. Owning lists ignore Index and IsHovered changes and treat other property changes as
 * edits.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class ItemViewModel : MvvmViewModelBase, IHoverFieldViewModel
	{
		private int _index;
		private bool _isHovered;
		private string? _label;
		private string? _value;
		/// <summary>
		/// New rows start expanded.
		/// </summary>
		private bool _isExpanded = true;

		public ItemViewModel()
		{
		}

		public int Index
		{
			get => _index;
			set => SetProperty(ref _index, value);
		}

		public string? Label
		{
			get => _label;
			set => SetProperty(ref _label, value);
		}

		public string? Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		public bool IsHovered
		{
			get => _isHovered;
			set => SetProperty(ref _isHovered, value);
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set => SetProperty(ref _isExpanded, value);
		}

		public override string ToString() => $"{nameof(ItemViewModel)}: {Value}";
	}
}
