/*
 * Editable view model for one table column that holds per-type settings and converts to and from
 * column definitions. The settings are a text limit, decimal places, a boolean default, media
 * kinds and dropdown options. FromDefinition fills only the fields that match the definition's
 * runtime subtype. ToDefinition emits only the fields that match the current Type and leaves the
 * others unset. Each dropdown option is watched, so editing or removing one keeps the default
 * option pointing at an existing value, and any change raises a DropdownItems notice.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using CommunityToolkit.Mvvm.Input;

using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.Util;

using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;

using static ZalvaTro.Base.Text;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class ColumnItemViewModel : ItemViewModel, IReorderFieldViewModel<ItemViewModel>
	{
		private bool _booleanDefaultValue;
		private int? _decimalPlaces;
		private string? _dropdownDefaultValue;
		private bool _isMediaImage;
		private bool _isMediaPdf;
		private bool _isMediaVideo;
		private int? _maxCharacterLimit;
		private ColumnType _type;

		public ObservableCollection<ItemViewModel> DropdownItems { get; } = new ObservableCollection<ItemViewModel>();

		public ColumnItemViewModel()
		{
			AddOptionCommand = new RelayCommand(AddOption);
			DeleteOptionCommand = new RelayCommand<object>(DeleteOption);
			DropdownItems.CollectionChanged += DropdownItems_CollectionChanged;
		}

		public ColumnType Type
		{
			get => _type;
			set => SetProperty(ref _type, value);
		}

		public bool BooleanDefaultValue
		{
			get => _booleanDefaultValue;
			set => SetProperty(ref _booleanDefaultValue, value);
		}

		public int? MaxCharacterLimit
		{
			get => _maxCharacterLimit;
			set => SetProperty(ref _maxCharacterLimit, value);
		}

		public int? DecimalPlaces
		{
			get => _decimalPlaces;
			set => SetProperty(ref _decimalPlaces, value);
		}

		public string? DropdownDefaultValue
		{
			get => _dropdownDefaultValue;
			set => SetProperty(ref _dropdownDefaultValue, value);
		}

		public bool IsMediaImage
		{
			get => _isMediaImage;
			set => SetProperty(ref _isMediaImage, value);
		}

		public bool IsMediaPdf
		{
			get => _isMediaPdf;
			set => SetProperty(ref _isMediaPdf, value);
		}

		public bool IsMediaVideo
		{
			get => _isMediaVideo;
			set => SetProperty(ref _isMediaVideo, value);
		}

		/// <summary>
		/// Collects the checked media kinds in image, pdf, video order; with none checked it
		/// returns null rather than an empty array.
		/// </summary>
		private MediaType[]? MediaTypes
		{
			get
			{
				var result = new List<MediaType>();
				if (IsMediaImage)
				{
					result.Add(MediaType.image);
				}
				if (IsMediaPdf)
				{
					result.Add(MediaType.pdf);
				}
				if (IsMediaVideo)
				{
					result.Add(MediaType.video);
				}

				return result.Count > 0 ? result.ToArray() : null;
			}
		}

		public IRelayCommand AddOptionCommand { get; }

		public IRelayCommand DeleteOptionCommand { get; }

		private void AddOption()
		{
			DropdownItems.Add(new ItemViewModel());
		}

		/// <summary>
		/// Removing an option may remove the current default, so the default is rechecked and may
		/// move to the first remaining option.
		/// </summary>
		private void DeleteOption(object value)
		{
			DropdownItems.Remove((ItemViewModel)value);
			CheckDropdownDefaultValue();
		}

		/// <summary>
		/// For a dropdown, the default index is the position of the first option whose value equals
		/// DropdownDefaultValue. For example, options a, b, c with default b give 1, and a default
		/// not among them gives null. A null default matches the first option whose value is also
		/// null.
		/// </summary>
		public ColumnDefinitionInfo ToDefinition()
		{
			var definition = new ColumnDefinitionInfo
			{
				Name = Value.AsNullIfWhiteSpace(),
				Type = Type,
				DecimalPlaces = Type == ColumnType.number ? DecimalPlaces : default,
				DefaultValue = Type == ColumnType.boolean ? BooleanDefaultValue : null,
				MaxCharacterLimit = (Type == ColumnType.text) ? MaxCharacterLimit : default,
				DropdownList = Type == ColumnType.dropdown && DropdownItems.Count > 0 ? DropdownItems.Select(i => i.Value).ToArray() : default,
				DropdownDefaultOptionIndex = (Type == ColumnType.dropdown && DropdownItems.Any(i => Equals(i.Value, DropdownDefaultValue))) ? DropdownItems.ToList().FindIndex(i => Equals(i.Value, DropdownDefaultValue)) : null,
				MediaSupportedTypes = Type == ColumnType.media ? MediaTypes : default
			};
			return definition;
		}

		/// <summary>
		/// Type always comes from the definition, but the type-specific fields depend on the
		/// runtime subtype; any other subtype leaves them at their defaults.
		/// </summary>
		public static ColumnItemViewModel FromDefinition(ColumnDefinition definition)
		{
			var result = new ColumnItemViewModel()
			{
				Value = definition.Name,
				Type = definition.Type
			};

			switch (definition)
			{
				case TextColumnDefinition text:
					result.MaxCharacterLimit = text.MaxCharacterLimit;
					break;

				case NumberColumnDefinition number:
					result.DecimalPlaces = number.DecimalPlaces;
					break;

				case BooleanColumnDefinition boolean:
					result.BooleanDefaultValue = boolean.DefaultValue;
					break;

				case MediaColumnDefinition media:
					// A missing SupportedTypes list leaves all three media flags false.
					result.IsMediaImage = media.SupportedTypes?.Contains(MediaType.image) ?? false;
					result.IsMediaPdf = media.SupportedTypes?.Contains(MediaType.pdf) ?? false;
					result.IsMediaVideo = media.SupportedTypes?.Contains(MediaType.video) ?? false;
					break;

				case DropdownColumnDefinition dropdown:
					if (dropdown.Items != null)
					{
						result.DropdownItems.AddRange(dropdown.Items.Select(i => new ItemViewModel { Value = i }));
					}
					// ElementAtOrDefault turns an out-of-range index into a null default instead
					// of throwing; for example, index 5 with three options gives null.
					result.DropdownDefaultValue = result.DropdownItems.ElementAtOrDefault(dropdown.DefaultOptionIndex)?.Value;
					break;
			}

			return result;
		}

		/// <summary>
		/// Places sourceItem just before targetItem, or at the end when targetItem is null;
		/// sourceItem must be one of the options. With A, B, C, D, moving A onto C gives target 2,
		/// which drops to 1, so Move(0, 1) yields B, A, C, D. A null target gives Count 4, which
		/// drops to 3, which is the last valid index for Move. A target missing from the list
		/// becomes index 0.
		/// </summary>
		public void ReorderField(ItemViewModel sourceItem, ItemViewModel targetItem)
		{
			var sourceIndex = DropdownItems.IndexOf(sourceItem);
			var targetIndex = targetItem != null ? Math.Max(DropdownItems.IndexOf(targetItem), 0) : DropdownItems.Count;
			if (targetIndex > sourceIndex)
			{
				--targetIndex;
			}
			DropdownItems.Move(sourceIndex, targetIndex);
		}

		/// <summary>
		/// Hooks each added option and unhooks each removed one, so only current options trigger
		/// default checks.
		/// </summary>
		private void DropdownItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (ItemViewModel item in e.OldItems)
				{
					item.PropertyChanged -= Item_PropertyChanged;
				}
			}

			if (e.NewItems != null)
			{
				foreach (ItemViewModel item in e.NewItems)
				{
					item.PropertyChanged += Item_PropertyChanged;
				}
			}
			OnPropertyChanged(nameof(DropdownItems));
		}

		/// <summary>
		/// Index and IsHovered are display-only and are skipped. Any other change, such as Value,
		/// Label or IsExpanded, rechecks the default.
		/// </summary>
		private void Item_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName?.Equals(nameof(ItemViewModel.Index)) == true ||
				e.PropertyName?.Equals(nameof(IHoverFieldViewModel.IsHovered)) == true)
			{
				return;
			}

			CheckDropdownDefaultValue();
			OnPropertyChanged(nameof(DropdownItems));
		}

		/// <summary>
		/// If options exist but none equals the default, the default becomes the first option's
		/// value. For example, renaming the default option b to x resets the default to option 0.
		/// With no options the default is kept.
		/// </summary>
		private void CheckDropdownDefaultValue()
		{
			if (DropdownItems.Count > 0 && !DropdownItems.Any(i => string.Equals(DropdownDefaultValue, i.Value)))
			{
				DropdownDefaultValue = DropdownItems[0].Value;
			}
		}
	}
}
