/*
 * Shared base for parameter editors that edit an ordered list of items stored in the parameter
 * definition. The constructor loads items from the definition, then adds one blank item if both
 * the list and the definition text are empty. After that, every collection change renumbers the
 * items from 1 and rewrites the definition. Edits to an item's fields rewrite the definition too.
 * Subclasses supply Add and override the definition conversion.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public abstract class ItemsParameterEditorViewModelBase<T> : ParameterEditorViewModelBase, IReorderFieldViewModel<T> where T : ItemViewModel
	{
		protected abstract void Add();

		public ObservableCollection<T> Items { get; } = new ObservableCollection<T>();

		protected ItemsParameterEditorViewModelBase(ParameterViewModel viewModel)
			: base(viewModel)
		{
			AddCommand = new RelayCommand(Add);
			DeleteCommand = new RelayCommand<object>(Delete);
			Items.CollectionChanged += Items_CollectionChanged;
			// The handler is subscribed before loading, so items added during the load are hooked
			// and numbered.
			SetStateFromDefinitionWrapped();
			// Checking the definition text as well keeps a non-blank definition that yields no
			// items from being rewritten by the blank item's add.
			if (Items.Count == 0 && string.IsNullOrWhiteSpace(ViewModel.Definition.Value))
			{
				Add();
			}
		}

		public override bool HasCustomDefinition => true;

		protected override bool CanHaveCustomDefaultValue => true;

		public ItemViewModel[]? DisplayItems { get; private set; }

		public IRelayCommand AddCommand { get; }

		public IRelayCommand DeleteCommand { get; }

		/// <summary>
		/// Removes the item first, then inserts it at the target's new position. For example,
		/// moving A onto C in A, B, C, D gives B, C, D, so C is at 1 and the result is B, A, C, D.
		/// A null target appends the item.
		/// </summary>
		public void ReorderField(T sourceItem, T targetItem)
		{
			Items.RemoveAt(Items.IndexOf(sourceItem));
			var targetIndex = targetItem != null ? Math.Max(Items.IndexOf(targetItem), 0) : Items.Count;
			Items.Insert(targetIndex, sourceItem);
		}

		private void Delete(object value) => Items.Remove((T)value);

		/// <summary>
		/// Subclasses must fill Items before calling this. A label for which AsNullIfWhiteSpace
		/// yields null shows the value instead; for example, value x with label " " displays as x.
		/// </summary>
		protected override void SetStateFromDefinition()
		{
			DisplayItems = Items.Select(i => new ItemViewModel { Value = i.Value, Label = i.Label.AsNullIfWhiteSpace() ?? i.Value }).ToArray();
		}
		private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (T item in e.OldItems)
				{
					item.PropertyChanged -= Item_PropertyChanged;
				}
			}

			if (e.NewItems != null)
			{
				foreach (T item in e.NewItems)
				{
					item.PropertyChanged += Item_PropertyChanged;
				}
			}

			Reindex();
			SetDefinitionFromStateWrapped();
		}

		/// <summary>
		/// Reindex sets Index on every item, so skipping Index changes avoids one definition
		/// rewrite per item.
		/// </summary>
		private void Item_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName?.Equals(nameof(ItemViewModel.Index)) == true ||
				e.PropertyName?.Equals(nameof(IHoverFieldViewModel.IsHovered)) == true)
			{
				return;
			}
			SetDefinitionFromStateWrapped();
		}

		/// <summary>
		/// Numbering is 1-based; for example, three items get 1, 2 and 3.
		/// </summary>
		private void Reindex()
		{
			var index = 1;
			foreach (var item in Items)
			{
				item.Index = index++;
			}
		}
	}
}
