/*
 * Edits an ordered list of field names, each held by one row, and keeps every row's drop-down of
 * choices free of names already used by other rows. DistinctFieldNames converts between the rows
 * and a plain name list. Any list change, text change or new set of available names reruns
 * UpdateFieldNames for all rows. Adding and reordering run inside undo transactions.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	public abstract class DistinctFieldsViewModel<T> :
		DataEditorViewModel<T>,
		IReorderFieldViewModel<T>
		where T : FieldItemViewModel
	{
		protected abstract T CreateField();

		protected DistinctFieldsViewModel(LayoutSettings settings) :
			base(settings)
		{ }

		public IEnumerable<string> DistinctFieldNames
		{
			// Returns a snapshot list of the row texts in display order.
			get => this.Fields.Select(@field => @field.Text).ToList();
			set
			{
				// The setter rebuilds every row from the given names; a null value leaves the list
				// empty.
				this.Fields.Clear();
				if (value != null)
				{
					foreach (var fieldName in value)
					{
						var @field = CreateField();
						@field.Text = fieldName;
						this.Fields.Add(@field);
					}
				}
			}
		}

		public override void Init()
		{
			// Only rows of type Field listen for text changes, because only those take part in
			// name exclusion.
			foreach (var field in this.Fields)
			{
				if (field.ItemType == FieldItemType.Field)
					field.PropertyChanged += Field_PropertyChanged;
			}
			base.Init();
		}

		protected override void FieldsChanged()
		{
			base.FieldsChanged();
			UpdateFieldNames();
		}

		private void Field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(FieldItemViewModel.Text)))
			{
				UpdateFieldNames();
			}
		}

		protected override void AddField()
		{
			this.ExecuteUndoTransaction(() =>
			{
				var field = CreateField();
				// The new row is not yet in the list, so its choices exclude every used name. With
				// available A, B, C and B in use, the choices are A and C and the text becomes A.
				UpdateFieldNames(field, this.DistinctFieldNames);
				field.Text = field.FieldNames.FirstOrDefault();
				field.PropertyChanged += Field_PropertyChanged;
				this.Add(field);
			}, "Add Data Field");
		}

		public void ReorderField(T sourceField, T targetField)
		{
			if (!this.Fields.Contains(sourceField) || ReferenceEquals(sourceField, targetField))
				return;

			this.ExecuteUndoTransaction(() =>
			{
				this.Fields.RemoveAt(this.Fields.IndexOf(sourceField));
				// The target index is taken after the source is removed, so the source lands just
				// before the target. Moving A onto C in A, B, C gives B, A, C. A target not found
				// gives 0 and a null target appends.
				int index = targetField != null ? Math.Max(this.Fields.IndexOf(targetField), 0) : this.Fields.Count;
				this.Fields.Insert(index, sourceField);

			}, "Reorder Data Field");

			// Sent once the transaction has completed.
			this.Messenger.Send(new UndoMessage(), this.Settings.MessengerId);
		}

		protected override void Delete(T field)
		{
			// Unhooking and cleanup happen only for a row that was actually in the list.
			if (this.Fields.Remove(field))
			{
				field.PropertyChanged -= Field_PropertyChanged;
				field.Cleanup();
			}
		}

		private void UpdateFieldNames()
		{
			var distinctNames = this.DistinctFieldNames;
			foreach (var field in this.Fields)
				UpdateFieldNames(field, distinctNames);
		}

		private void UpdateFieldNames(FieldItemViewModel field, IEnumerable<string> distinctNames)
		{
			if (field.ItemType != FieldItemType.Field) return;
			IEnumerable<string> names = this.AvailableFieldNames;
			// Each row's choices are the available names minus all used names, plus its own
			// current text, made distinct and sorted with Event.Comparer. With available C, A, B,
			// used A and B, and own text B, the row gets B and C.
			names = names.Except(distinctNames);
			if (!string.IsNullOrWhiteSpace(field.Text))
				names = names.Concat(new[] { field.Text });
			names = names
				.Distinct(Event.Comparer)
				.OrderBy(s => s, Event.Comparer);
			field.FieldNames = names.ToList();
		}

		public override void Cleanup()
		{
			foreach (var field in this.Fields)
				field.PropertyChanged -= Field_PropertyChanged;
			base.Cleanup();
		}
	}
}
