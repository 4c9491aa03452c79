/*
 * Shared base for editors that hold a list of field rows and must know which data field names the
 * current data offers. Names arrive through DataUpdatedMessage on the layout's messenger channel.
 * Whenever the names or the list change, FieldsChanged recomputes HasDisplayFields and
 * CanAddField. Subclasses supply AddField and Delete, and may override AddExpression. Init must
 * run after the rows are loaded, because it subscribes to collection changes and initializes each
 * existing row. Cleanup undoes those steps and cleans up every row.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ZalvaTro.UtilWpf.ViewModels;
using Infragistics.Undo;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	public abstract class DataEditorViewModel<T> :
		DirtyViewModelBase,
		IFieldsRetriever
		where T : FieldItemViewModel
	{
		/// <summary>
		/// Starts empty rather than null, so CanAddField can count it before any data message
		/// arrives.
		/// </summary>
		private IEnumerable<string> _availableFieldNames = Enumerable.Empty<string>();
		private bool _hasDisplayFields;
		private bool _canAddField = true;

		protected DataEditorViewModel(LayoutSettings settings) :
			base(settings?.UndoManager)
		{
			// Settings must be checked first: the messenger channel id and the undo manager for
			// the field collection both come from it.
			this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			this.Messenger.Register<DataEditorViewModel<T>, DataUpdatedMessage, Guid>(this, settings.MessengerId, (r, m) => r.HandleDataUpdatedMessage(m));
			this.AddFieldCommand = new RelayCommand(AddField);
			this.AddExpressionCommand = new RelayCommand(AddExpression);
			this.DeleteCommand = new RelayCommand<T>(Delete);
			this.Fields = new ObservableCollectionExtendedWithUndo<T>(settings.UndoManager);
			CheckCollection(this.Fields);
			this.PropertyChanged += This_PropertyChanged;
		}

		public LayoutSettings Settings { get; }

		#region ViewModel Properties

		[MediatorIgnoreProperty]
		[UndoIgnoreProperty]
		public IEnumerable<string> AvailableFieldNames
		{
			get => _availableFieldNames;
			private set => Set(ref _availableFieldNames, value);
		}

		public ObservableCollection<T> Fields { get; }

		public override bool IsDirty
		{
			// The editor counts as dirty when its own state or any single row has changed.
			get => (base.IsDirty || this.Fields.Any(f => f.IsDirty));
			protected set => base.IsDirty = value;
		}

		[MediatorIgnoreProperty]
		[UndoIgnoreProperty]
		public bool HasDisplayFields
		{
			get => _hasDisplayFields;
			protected set => Set(ref _hasDisplayFields, value);
		}

		[MediatorIgnoreProperty]
		[UndoIgnoreProperty]
		public bool CanAddField
		{
			get => _canAddField;
			protected set => Set(ref _canAddField, value);
		}

		public IRelayCommand AddFieldCommand { get; }

		protected void Add(T field)
		{
			// The row is initialized before it enters the collection, so collection handlers
			// already see it set up.
			field.Init();
			this.Fields.Add(field);
		}

		protected abstract void AddField();

		public IRelayCommand AddExpressionCommand { get; }

		protected virtual void AddExpression()
		{ }

		public IRelayCommand DeleteCommand { get; }
		protected abstract void Delete(T field);

		public bool CanChangeExpression => true;

		#endregion

		public override void Init()
		{
			// Flags are computed once up front because later updates come only from collection and
			// property change events.
			FieldsChanged();
			this.Fields.CollectionChanged += Fields_CollectionChanged;
			foreach (var field in this.Fields)
				field.Init();

			base.Init();
		}

		protected virtual void FieldsChanged()
		{
			this.HasDisplayFields = (this.Fields.Count > 0);
			// Only rows of type Field use up a name. With 3 available names and 2 field rows
			// adding is allowed; with 3 rows it is not, and expression or builtin rows never
			// count.
			this.CanAddField = this.Fields.Count(field => field.ItemType == FieldItemType.Field) < this.AvailableFieldNames.Count();
		}

		private void Fields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			FieldsChanged();
		}

		private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change to the available names can change CanAddField, so it triggers the same
			// recompute as a list change.
			if (e.PropertyName.Equals(nameof(AvailableFieldNames)))
			{
				FieldsChanged();
			}
		}

		/// <summary>
		/// Builds a request message that carries the names this editor currently knows.
		/// </summary>
		public DataRequestedMessage RequestFields()
		{
			return new DataRequestedMessage
			{
				PublicFieldNames = this.AvailableFieldNames,
			};
		}

		/// <summary>
		/// Unsubscribes in roughly the reverse order of construction and Init before cleaning each
		/// row and then the base.
		/// </summary>
		public override void Cleanup()
		{
			this.PropertyChanged -= This_PropertyChanged;
			this.Messenger.UnregisterAll(this);
			UncheckCollection(this.Fields);
			this.Fields.CollectionChanged -= Fields_CollectionChanged;
			foreach (var field in this.Fields) field.Cleanup();
			base.Cleanup();
		}

		protected virtual void HandleDataUpdatedMessage(DataUpdatedMessage message)
		{
			// A null name list is replaced with an empty one, which keeps the Count call in
			// FieldsChanged from throwing.
			this.AvailableFieldNames = message.PublicFieldNames ?? Enumerable.Empty<string>();
		}
	}
}
