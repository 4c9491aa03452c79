/*
 * Edits a list of filter rules, one row per rule, next to the event data last received for the
 * layout. FilterRules converts between the rows and the rule list. New rows can be data fields,
 * expressions or builtins, each added in its own labelled undo transaction. Each data update
 * message refreshes both the available names and EventData.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	public class FilterEditorViewModel :
		DataEditorViewModel<FieldItemFilterViewModel>
	{
		private IEnumerable<Event> _eventData;

		public FilterEditorViewModel(LayoutSettings settings) :
			base(settings)
		{ }

		public List<EventListFilterRule> FilterRules
		{
			// Returns a new list of each row's rule in display order; the setter replaces all
			// rows, and a null value leaves none.
			get => this.Fields.Select(@field => @field.FilterRule).ToList();
			set
			{
				this.Fields.Clear();
				if (value != null)
				{
					foreach (var rule in value)
						this.Fields.Add(new FieldItemFilterViewModel(this.Settings) { FilterRule = rule });
				}
			}
		}

		#region ViewModel Properties

		[MediatorIgnoreProperty]
		[UndoIgnoreProperty]
		public IEnumerable<Event> EventData
		{
			get => _eventData;
			private set => Set(ref _eventData, value);
		}

		#endregion

		protected override void AddField()
		{
			this.ExecuteUndoTransaction(() =>
			{
				var field = new FieldItemFilterViewModel(this.Settings);
				// A new field row starts on the first available name, or on null when no names are
				// known yet.
				field.Text = this.AvailableFieldNames.FirstOrDefault();
				this.Add(field);
			}, "Add Filter Field");
		}

		protected override void AddExpression()
		{
			this.ExecuteUndoTransaction(() =>
			{
				var field = new FieldItemFilterViewModel(this.Settings);
				field.ItemType = FieldItemType.Expression;
				this.Add(field);
			}, "Add Filter Expression");
		}

		public void AddBuiltin(FieldDataBuiltin builtin)
		{
			this.ExecuteUndoTransaction(() =>
			{
				var field = new FieldItemFilterViewModel(this.Settings);
				field.ItemType = FieldItemType.Builtin;
				field.Builtin = builtin;
				this.Add(field);
			}, "Add Filter Built-in");
		}

		protected override void Delete(FieldItemFilterViewModel field)
		{
			if (this.Fields.Remove(field))
				field.Cleanup();
		}

		protected override void HandleDataUpdatedMessage(DataUpdatedMessage message)
		{
			// The base call updates the available names first, so any handler of the EventData
			// change already sees matching names.
			base.HandleDataUpdatedMessage(message);
			this.EventData = message.Data;
		}
	}
}
