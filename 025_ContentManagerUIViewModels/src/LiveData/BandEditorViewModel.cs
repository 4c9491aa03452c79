/*
 * View model for one band of a free-form layout editor. It keeps two ordered sets of field
 * editors, normal and highlighted, and shows one set at a time through VisibleFields. Field data
 * comes in and out as FreeFormItemData lists. Changes to either collection go through
 * CollectionChanged, which initialises or tears down field editors, announces them on the
 * messenger and refreshes the band's flags. Commands and messages from other view models arrive on
 * the shared messenger id, so each handler first checks that the target field belongs to this
 * band. Edits are wrapped in named undo transactions on the settings' UndoManager. Init(panel)
 * must run before the collections are edited through the UI, and Cleanup releases the messenger
 * registrations and the field editors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.UI.ViewModels.PropertyPanel;
using ZalvaTro.Base;
using Infragistics.Undo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	public class BandEditorViewModel : LayoutViewModelBase, IReorderFieldViewModel<FieldEditorViewModel>
	{
		#region Fields

		/// <summary>
		/// Normal field editors. Index 0 is the front-most field: BringToFront inserts there and
		/// GetItemData gives it ZIndex 0.
		/// </summary>
		private readonly ObservableCollection<FieldEditorViewModel> _fields;
		private readonly ObservableCollection<FieldEditorViewModel> _highlightedFields;
		/// <summary>
		/// Band-level dirty flag. It is set by collection changes and behavior changes, and cleared
		/// at the end of Init. IsDirty also reports dirty fields.
		/// </summary>
		private bool _isDirty;
		private bool _canChangeFieldTypes;
		/// <summary>
		/// Where the next keyboard paste lands. It is null when the last copied field is not in
		/// this band, and then HandlePasteKey does nothing.
		/// </summary>
		private Point? _pasteKeyLocation;
		private bool _hasVisibleFields;
		private bool _canAnchorItems;
		private bool _canSetRowInteractivity;
		private bool _isRowInteractivityEnabled;
		private bool _canHaveHighlightedFields;
		private bool _hasHighlightedFields;
		private bool _showHighlighted;
		private bool _canPasteField;
		private double _maxWidth;
		private bool _isCreationBand;
		private IEnumerable<InteractiveClickBehavior> _interactiveBehaviors;
		/// <summary>
		/// Set only while CopyUnhighlightedFields replaces the highlighted set. It stops Delete
		/// from switching back to the normal view when the old highlighted fields are removed.
		/// </summary>
		private bool _isCopyingUnhighlightedFields;

		#endregion

		#region Constructors

		/// <summary>
		/// Only Item bands can create new fields, set row interactivity and hold highlighted
		/// fields. Item and GroupBy bands can anchor items.
		/// </summary>
		public BandEditorViewModel(LayoutSettings settings, BandEditorType type, bool canResize, bool allowGrowText)
			: base(settings)
		{
			Type = type;
			CanResize = canResize;
			AllowGrowText = allowGrowText;

			if (type == BandEditorType.Item)
			{
				IsCreationBand = true;
				CanSetRowInteractivity = true;
				CanHaveHighlightedFields = true;
				Settings.PropertyChanged += Settings_PropertyChanged;
			}

			CanAnchorItems = type == BandEditorType.Item || type == BandEditorType.GroupBy;
			SetRowInteractivityCommand = new RelayCommand(SetRowInteractivity);
			CopyUnhighlightedFieldsCommand = new RelayCommand(CopyUnhighlightedFields);
			PasteFieldCommand = new RelayCommand(PasteField);
			_canChangeFieldTypes = true;

			// Both collections record their changes in the shared undo manager, so adds, removes
			// and moves can be undone.
			_fields = new ObservableCollectionExtendedWithUndo<FieldEditorViewModel>(settings.UndoManager);
			_highlightedFields = new ObservableCollectionExtendedWithUndo<FieldEditorViewModel>(settings.UndoManager);

			// register for submessages
			Guid messengerId = settings.MessengerId;
			// Every band registers under the same messenger id. Each handler ignores messages
			// whose field is not in this band's visible set.
			Messenger.Register<BandEditorViewModel, ChangeFieldTypeMessage, Guid>(this, messengerId, (r, m) => r.HandleChangeFieldTypeMessage(m));
			Messenger.Register<BandEditorViewModel, ChangeFieldOrderMessage, Guid>(this, messengerId, (r, m) => r.HandleChangeFieldOrderMessage(m));
			Messenger.Register<BandEditorViewModel, ChangeFieldAlignmentMessage, Guid>(this, messengerId, (r, m) => r.HandleChangeFieldAlignmentMessage(m));
			Messenger.Register<BandEditorViewModel, CopyFieldMessage, Guid>(this, messengerId, (r, m) => r.HandleCopyFieldMessage(m));
			Messenger.Register<BandEditorViewModel, DeleteFieldMessage, Guid>(this, messengerId, (r, m) => r.HandleDeleteFieldMessage(m));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Snapshot list of both collections. Callers such as ForEach can therefore add or remove
		/// fields while iterating.
		/// </summary>
		private IEnumerable<FieldEditorViewModel> AllFields => _fields.Concat(_highlightedFields).ToList();

		/// <summary>
		/// Switches between the two collections according to ShowHighlighted. Marked
		/// UndoIgnoreProperty, so only the ShowHighlighted change itself is tracked.
		/// </summary>
		[UndoIgnoreProperty]
		public ObservableCollection<FieldEditorViewModel> VisibleFields => ShowHighlighted ? _highlightedFields : _fields;

		private BandEditorType Type { get; }

		public bool CanResize { get; }

		public bool AllowGrowText { get; }

		public IPropertyPanel Panel { get; private set; }

		/// <summary>
		/// True when the band's own flag is set or any field in either collection is dirty.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return _isDirty || AllFields.Any(@field => @field.IsDirty);
			}
		}

		/// <summary>
		/// Reads and writes only the visible set. Setting it to false ends text editing on every
		/// visible field.
		/// </summary>
		public bool IsEditingText
		{
			get
			{
				return VisibleFields.Any(@field => @field.IsEditingText);
			}
			set
			{
				foreach (FieldEditorViewModel @field in VisibleFields)
				{
					@field.IsEditingText = value;
				}
			}
		}

		[UndoIgnoreProperty]
		public bool HasVisibleFields
		{
			get
			{
				return _hasVisibleFields;
			}
			private set
			{
				Set(ref _hasVisibleFields, value);
			}
		}

		public IEnumerable<FieldEditorViewModel> SelectedFields => VisibleFields.Where(@field => @field.IsSelected).ToList();

		public bool HasSelection => SelectedFields.Any();

		[UndoIgnoreProperty]
		public bool CanAnchorItems
		{
			get
			{
				return _canAnchorItems;
			}
			internal set
			{
				Set(ref _canAnchorItems, value);
			}
		}

		[UndoIgnoreProperty]
		public bool CanSetRowInteractivity
		{
			get
			{
				return _canSetRowInteractivity;
			}
			internal set
			{
				Set(ref _canSetRowInteractivity, value);
			}
		}

		[UndoIgnoreProperty]
		public bool IsRowInteractivityEnabled
		{
			get
			{
				return _isRowInteractivityEnabled;
			}
			private set
			{
				Set(ref _isRowInteractivityEnabled, value);
			}
		}

		/// <summary>
		/// True only when the band type allows highlighting and at least one field exists in either
		/// collection. Because it depends on counts, SetFieldFlags raises its change notification.
		/// </summary>
		[UndoIgnoreProperty]
		public bool CanHaveHighlightedFields
		{
			get
			{
				return _canHaveHighlightedFields && (_fields.Count > 0 || _highlightedFields.Count > 0);
			}
			internal set
			{
				Set(ref _canHaveHighlightedFields, value);
			}
		}

		[UndoIgnoreProperty]
		public bool HasHighlightedFields
		{
			get
			{
				return _hasHighlightedFields;
			}
			private set
			{
				Set(ref _hasHighlightedFields, value);
			}
		}

		/// <summary>
		/// Switching runs in one undo transaction: selection is cleared, the old set is hidden and
		/// the new set is shown.
		/// </summary>
		public bool ShowHighlighted
		{
			get
			{
				return _showHighlighted;
			}

			set
			{
				ExecuteUndoTransaction(() =>
				{
					ClearSelected();
					ObservableCollection<FieldEditorViewModel> oldFields = VisibleFields;
					if (Set(ref _showHighlighted, value))
					{
						// While an undo is being replayed, the visibility changes and the
						// automatic copy are skipped. Only HasVisibleFields and the VisibleFields
						// notification run.
						if (!IsPerformingUndo)
						{
							SetVisible(oldFields, false);
							// Switching to the highlighted view with no highlighted fields first
							// copies the normal fields. Since the highlighted set is empty, no
							// confirmation dialog is shown.
							if (value && _highlightedFields.Count < 1)
							{
								CopyUnhighlightedFields();
							}

							SetVisible(VisibleFields, true);
						}

						HasVisibleFields = VisibleFields.Any();
						OnPropertyChanged(nameof(VisibleFields));
					}
				}, $"{Type} Band Show Highlighted Fields");
			}
		}

		[UndoIgnoreProperty]
		public bool CanPasteField
		{
			get
			{
				return _canPasteField;
			}
			private set
			{
				Set(ref _canPasteField, value);
			}
		}

		public bool TrackMaxWidth { get; set; }

		[UndoIgnoreProperty]
		public double MaxWidth
		{
			get
			{
				return _maxWidth;
			}
			private set
			{
				Set(ref _maxWidth, value);
			}
		}

		/// <summary>
		/// Registers or removes the CreateNewFieldMessage handler, so only creation bands react to
		/// "new field" requests.
		/// </summary>
		public bool IsCreationBand
		{
			get
			{
				return _isCreationBand;
			}

			set
			{
				_isCreationBand = value;
				if (value)
				{
					Messenger.Register<BandEditorViewModel, CreateNewFieldMessage, Guid>(this, Settings.MessengerId, (r, m) => r.HandleCreateNewFieldMessage(m));
				}
				else
				{
					Messenger.Unregister<CreateNewFieldMessage, Guid>(this, Settings.MessengerId);
				}
			}
		}

		/// <summary>
		/// The new value is pushed to every existing field in both sets. Fields created later get
		/// it in Create.
		/// </summary>
		public bool CanChangeFieldTypes
		{
			get
			{
				return _canChangeFieldTypes;
			}

			set
			{
				_canChangeFieldTypes = value;
				ForEach(@field => @field.CanChangeFieldType = value);
			}
		}

		/// <summary>
		/// The getter returns the normal fields' data in display order. The setter discards all
		/// normal fields and rebuilds them from the given data.
		/// </summary>
		public IEnumerable<FreeFormItemData> ItemData
		{
			get
			{
				return GetItemData(_fields);
			}
			set
			{
				SetItemData(value, _fields, false);
			}
		}

		public IEnumerable<FreeFormItemData> HighlightedItemData
		{
			get
			{
				return GetItemData(_highlightedFields);
			}
			set
			{
				SetItemData(value, _highlightedFields, true);
			}
		}

		public IEnumerable<InteractiveClickBehavior> InteractiveBehaviors
		{
			get
			{
				return _interactiveBehaviors;
			}
			set
			{
				// The behaviors are compared as lists, so assigning an equal sequence raises no
				// notification and leaves the dirty flag alone.
				if (!EqualsHelpers.ListEquals(_interactiveBehaviors, value))
				{
					IEnumerable<InteractiveClickBehavior> oldBehavior = _interactiveBehaviors;
					_interactiveBehaviors = value;
					OnPropertyChanged(nameof(InteractiveBehaviors), oldBehavior, value);
					_isDirty = true;
				}
			}
		}

		public IEnumerable<TriggeredBehavior> InteractiveTriggers
		{
			get
			{
				IEnumerable<InteractiveClickBehavior> behaviors = InteractiveBehaviors;
				return behaviors?.Select(TriggeredBehavior.CreateInteractive).ToList();
			}
			set
			{
				// Only triggers whose event is an InteractiveTriggerEvent are kept; their
				// behaviors become InteractiveBehaviors.
				InteractiveBehaviors = value.Where(t => t.Event is InteractiveTriggerEvent).Select(trigger => trigger.Behavior);
			}
		}

		#endregion

		#region Override Implementations

		/// <summary>
		/// Format string value.
		/// </summary>
		public override string ToString()
		{
			return $"{nameof(BandEditorViewModel)}: {Type} / {VisibleFields.Count}";
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fields created before Init, for example through ItemData, are announced and initialised
		/// by AddFields here. The CollectionChanged handlers are attached afterwards, so those
		/// fields are not processed a second time.
		/// </summary>
		public void Init(IPropertyPanel panel)
		{
			Panel = panel ?? throw new ArgumentNullException(nameof(panel));
			AddFields(_fields);
			_fields.CollectionChanged += Fields_CollectionChanged;
			AddFields(_highlightedFields);
			_highlightedFields.CollectionChanged += Fields_CollectionChanged;

			SetFieldFlags();
			// Loading data before Init would otherwise leave the band marked dirty.
			_isDirty = false;
			base.Init();
		}

		public override void Cleanup()
		{
			_fields.CollectionChanged -= Fields_CollectionChanged;
			_highlightedFields.CollectionChanged -= Fields_CollectionChanged;
			// Setting IsCreationBand to false removes the CreateNewFieldMessage registration
			// before all remaining registrations are dropped.
			IsCreationBand = false;
			Messenger.UnregisterAll(this);

			ForEach(field =>
			{
				field.Cleanup();
			});

			base.Cleanup();
		}

		/// <summary>
		/// The flag is reset directly, bypassing the ShowHighlighted setter. This avoids its undo
		/// transaction, visibility flips and automatic copy. Both collections are then emptied
		/// through SetItemData.
		/// </summary>
		public void Clear()
		{
			_showHighlighted = false;
			SetItemData(null, _fields, false);
			SetItemData(null, _highlightedFields, true);
		}

		private void Init(FieldEditorViewModel field)
		{
			field.Init();
			field.PropertyChanged += Field_PropertyChanged;
		}

		/// <summary>
		/// Collects each field's data and stamps ZIndex with its position. For fields [A, B, C], A
		/// gets 0, B 1 and C 2.
		/// </summary>
		private static IEnumerable<FreeFormItemData> GetItemData(IList<FieldEditorViewModel> fields)
		{
			List<FreeFormItemData> itemData = new List<FreeFormItemData>(fields.Count);
			int index = 0;
			foreach (FieldEditorViewModel field in fields)
			{
				FreeFormItemData data = field.ItemData;
				data.ZIndex = index++;
				itemData.Add(data);
			}

			return itemData;
		}

		/// <summary>
		/// Deletes every existing field in the target collection, then creates one field per item,
		/// appended in the order FieldData.ZIndexComparison gives. A null itemData only empties the
		/// collection.
		/// </summary>
		private void SetItemData(IEnumerable<FreeFormItemData> itemData, IList<FieldEditorViewModel> fields, bool isHighlighted)
		{
			Delete(fields.ToList());
			if (itemData != null)
			{
				List<FreeFormItemData> data = new List<FreeFormItemData>(itemData);
				data.Sort(FieldData.ZIndexComparison);
				foreach (FreeFormItemData d in data)
				{
					Create(d, fields, isHighlighted, false);
				}
			}
		}

		/// <summary>
		/// Builds the field editor through the factory. A field is visible only when its set is the
		/// one being shown: a highlighted field added while ShowHighlighted is false starts hidden.
		/// </summary>
		private FieldEditorViewModel Create(FreeFormItemData data, IList<FieldEditorViewModel> fields, bool isHighlighted, bool addFirst)
		{
			FieldEditorViewModel viewModel = FieldEditorViewModelFactory.Create(data, Settings);
			viewModel.IsVisible = ShowHighlighted == isHighlighted;
			viewModel.IsHighlighted = isHighlighted;
			viewModel.CanChangeFieldType = CanChangeFieldTypes;

			if (addFirst)
			{
				fields.Insert(0, viewModel);
			}
			else
			{
				fields.Add(viewModel);
			}

			return viewModel;
		}

		/// <summary>
		/// New fields go to the front of the visible set, in the set currently shown.
		/// </summary>
		public FieldEditorViewModel Add(FreeFormItemData data, bool selected = false)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			FieldEditorViewModel viewModel = Create(data, VisibleFields, ShowHighlighted, true);
			viewModel.IsSelected = selected;
			return viewModel;
		}

		private void AddFields(IList<FieldEditorViewModel> fields)
		{
			// Announced in reverse, back-most first, matching the order SetVisibleFieldsOrder
			// sends.
			Messenger.Send(new CreateFieldsMessage(fields.Reverse().ToList(), this), MessengerId);
			foreach (FieldEditorViewModel field in fields)
			{
				Init(field);
			}
		}

		/// <summary>
		/// Removes each field from whichever collection holds it. CollectionChanged then cleans up
		/// the editor and updates HasHighlightedFields.
		/// </summary>
		public void Delete(IEnumerable<FieldEditorViewModel> fields)
		{
			if (fields == null)
			{
				throw new ArgumentNullException(nameof(fields));
			}

			ExecuteUndoTransaction(() =>
			{
				bool removedHighlighted = false;
				foreach (FieldEditorViewModel field in fields)
				{
					_fields.Remove(field);
					removedHighlighted |= _highlightedFields.Remove(field);
				}

				// Deleting the last highlighted field while the highlighted view is shown returns
				// the band to the normal view. The check is skipped during
				// CopyUnhighlightedFields, which empties the set only to refill it.
				if (!_isCopyingUnhighlightedFields && removedHighlighted && ShowHighlighted && !HasHighlightedFields)
				{
					ShowHighlighted = false;
				}
			}, $"{Type} Band Delete Fields");
		}

		/// <summary>
		/// Deselects, unhooks and cleans up each removed editor, then sends one DeleteFieldsMessage
		/// for the whole batch.
		/// </summary>
		private void RemoveFields(IList<FieldEditorViewModel> fields)
		{
			foreach (FieldEditorViewModel field in fields)
			{
				field.IsSelected = false;
				field.PropertyChanged -= Field_PropertyChanged;
				field.Cleanup();
			}

			Messenger.Send(new DeleteFieldsMessage(fields), MessengerId);
		}

		/// <summary>
		/// Adds are announced and initialised and removes are torn down. Moves and other actions
		/// only mark the band dirty and refresh the flags.
		/// </summary>
		private void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				Messenger.Send(new CreateFieldsMessage(e.NewItems.Cast<FieldEditorViewModel>(), this), MessengerId);
				foreach (FieldEditorViewModel field in e.NewItems)
				{
					Init(field);
				}
			}
			else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				RemoveFields(e.OldItems.Cast<FieldEditorViewModel>().ToList());
			}

			_isDirty = true;
			SetFieldFlags();

			// An undo restores collection order without the reorder handlers running, so the
			// current visible order is re-sent.
			if (IsPerformingUndo)
			{
				SetVisibleFieldsOrder();
			}
		}

		/// <summary>
		/// Recomputes the derived flags after any collection change or during Init.
		/// </summary>
		private void SetFieldFlags()
		{
			HasVisibleFields = VisibleFields.Any();
			SetMaxWidth();
			HasHighlightedFields = _highlightedFields.Count > 0;
			if (_canHaveHighlightedFields)
			{
				OnPropertyChanged(nameof(CanHaveHighlightedFields));
			}
		}

		private void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(FieldEditorViewModel.IsSelected)))
			{
				// Text editing is allowed only while fewer than two visible fields are selected.
				// Selecting a second field turns CanEditText off on every field.
				bool canEditText = SelectedFields.Count() < 2;
				ForEach(field => field.CanEditText = canEditText);
				Messenger.Send(new FieldSelectionChangedMessage(sender as FieldEditorViewModel, this), Settings.MessengerId);
			}
			else if (TrackMaxWidth)
			{
				// Only horizontal extent changes can move the right-most edge that MaxWidth
				// tracks.
				if (e.PropertyName.Equals(nameof(FieldEditorViewModel.Left)) ||
					e.PropertyName.Equals(nameof(FieldEditorViewModel.Width)))
				{
					SetMaxWidth();
				}
			}
		}

		/// <summary>
		/// Subscribed only for Item bands. Row interactivity is enabled whenever the settings have
		/// scheduled content.
		/// </summary>
		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(LayoutSettings.ScheduledContent)) && CanSetRowInteractivity)
			{
				IsRowInteractivityEnabled = Settings.ScheduledContent != null;
			}
		}

		private void HandleCreateNewFieldMessage(CreateNewFieldMessage message)
		{
			if (!IsCreationBand)
			{
				return;
			}

			ExecuteUndoTransaction(() =>
			{
				ClearSelected();
				// New fields are markup fields 200 by 25 at (10, 10). They are added at the front,
				// selected and placed in text editing.
				FreeFormItemData data = new FreeFormMarkupData
				{
					X = 10,
					Y = 10,
					Width = 200,
					Height = 25
				};

				Add(data, true).IsEditingText = true;
			}, $"{Type} Band Create Field");
		}

		/// <summary>
		/// Replaces the field with one of the requested type in one undo step: delete the old
		/// field, copy its data onto the new type, then add the result at the front and select it.
		/// </summary>
		private void HandleChangeFieldTypeMessage(ChangeFieldTypeMessage message)
		{
			if (!VisibleFields.Contains(message.ViewModel))
			{
				return;
			}

			ExecuteUndoTransaction(() =>
			{
				Delete(new[] { message.ViewModel });

				FreeFormItemData newData;
				string setText = null;
				if (message.FieldType == FieldItemType.Builtin)
				{
					newData = new FreeFormBuiltinData();
				}
				else if (message.FieldType == FieldItemType.Clock)
				{
					newData = new ClockFieldData();
				}
				else if (message.FieldType == FieldItemType.Pagination)
				{
					PaginationData data = new PaginationData();
					// The new type's default text is read before Assign overwrites it with the old
					// field's text. It is put back below so the new field starts with its default
					// text.
					setText = data.Text;
					newData = data;
				}
				else if (message.FieldType == FieldItemType.QuickIndex)
				{
					QuickIndexData data = new QuickIndexData();
					setText = data.Text;
					newData = data;
				}
				else
				{
					// The throw happens inside the undo transaction, after the old field has
					// already been deleted.
					throw new InvalidOperationException($"Cannot change field type to {message.FieldType}");
				}

				newData.Assign(message.ViewModel.ItemData);

				if (!string.IsNullOrWhiteSpace(setText))
				{
					if (newData is FreeFormTextData textData)
					{
						textData.Text = setText;
					}
				}

				if (message.FieldType == FieldItemType.Clock)
				{
					// Clock fields get a date converter set to the first suggested format.
					newData.Converters = new[] { new DateTextConverter { Format = DateTextConverter.SuggestedFormats.First() } };
				}

				Add(newData, true);
			}, $"{Type} Band Change Field");
		}

		private void HandleChangeFieldOrderMessage(ChangeFieldOrderMessage message)
		{
			if (!VisibleFields.Contains(message.ViewModel))
			{
				return;
			}

			ExecuteUndoTransaction(() =>
			{
				VisibleFields.Remove(message.ViewModel);
				// Front means index 0 of the visible set, back means the end.
				if (message.BringToFront)
				{
					VisibleFields.Insert(0, message.ViewModel);
				}
				else
				{
					VisibleFields.Add(message.ViewModel);
				}

				// After the local move, the message is forwarded on MessengerId for other
				// recipients.
				Messenger.Send(message, MessengerId);
			}, $"{Type} Band Reorder Field");
		}

		/// <summary>
		/// The target value is taken from the whole selection before anything moves, so each field
		/// lines up to the same value.
		/// </summary>
		private void HandleChangeFieldAlignmentMessage(ChangeFieldAlignmentMessage message)
		{
			double value;
			Action<FieldEditorViewModel> setter;
			IEnumerable<FieldEditorViewModel> fields = SelectedFields;
			if (!fields.Any())
			{
				return;
			}

			switch (message.Alignment)
			{
				case FieldAlignment.Center:
					double left = fields.Min(f => f.Left);
					double right = fields.Max(f => f.Right);
					// Midpoint of the selection's horizontal span. Fields spanning from left 10 to
					// right 110 give a center of 60.
					value = left + (right - left) / 2;
					setter = field => field.Center = value;
					break;

				case FieldAlignment.Right:
					value = fields.Max(f => f.Right);
					setter = field => field.Right = value;
					break;

				case FieldAlignment.Top:
					value = fields.Min(f => f.Top);
					setter = field => field.Top = value;
					break;

				case FieldAlignment.Middle:
					double top = fields.Min(f => f.Top);
					double bottom = fields.Max(f => f.Bottom);
					value = top + (bottom - top) / 2;
					setter = field => field.Middle = value;
					break;

				case FieldAlignment.Bottom:
					value = fields.Max(f => f.Bottom);
					setter = field => field.Bottom = value;
					break;

				// Left alignment, and any alignment value not listed above, lines fields up on the
				// smallest Left.
				default:
					value = fields.Min(f => f.Left);
					setter = field => field.Left = value;
					break;
			}

			// All fields move in a single undo step.
			ExecuteUndoTransaction(() =>
			{
				foreach (FieldEditorViewModel field in fields)
				{
					setter(field);
				}
			}, $"{Type} Band Align Fields {message.Alignment}");
		}

		private void HandleCopyFieldMessage(CopyFieldMessage message)
		{
			// A format copy leaves the paste state untouched.
			if (!message.IsFormat)
			{
				CanPasteField = true;
				if (VisibleFields.Contains(message.ViewModel))
				{
					// Keyboard pastes land 10 pixels right and down of the copied field. A copy at
					// (40, 20) pastes at (50, 30).
					SetPasteKeyLocation(message.ViewModel.Location);
				}
				else
				{
					_pasteKeyLocation = null;
				}
			}
		}

		/// <summary>
		/// Copies only the first visible field that is selected, not in text editing and allowed to
		/// be copied. Returns whether a copy happened.
		/// </summary>
		public bool HandleCopyKey()
		{
			FieldEditorViewModel field = VisibleFields.FirstOrDefault(f => f.IsSelected && !f.IsEditingText && f.Permissions.CanCopy);
			if (field != null)
			{
				field.Commands.Copy();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns false, so the key can be handled elsewhere, when no paste location is set or a
		/// field is in text editing.
		/// </summary>
		public bool HandlePasteKey()
		{
			if (!_pasteKeyLocation.HasValue || IsEditingText)
			{
				return false;
			}

			ExecuteUndoTransaction(
				() => Messenger.Send(new PasteFieldMessage(this, _pasteKeyLocation.Value), Settings.MessengerId),
				$"{Type} Band Paste Field");

			// The location moves another 10 pixels after each paste, so repeated pastes cascade:
			// (50, 30), then (60, 40).
			if (_pasteKeyLocation.HasValue)
			{
				SetPasteKeyLocation(_pasteKeyLocation.Value);
			}

			return true;
		}

		/// <summary>
		/// Copies the point, then offsets the copy by 10 in both directions.
		/// </summary>
		private void SetPasteKeyLocation(Point location)
		{
			Point newLocation = new Point(location.X, location.Y);
			newLocation.Offset(10, 10);
			_pasteKeyLocation = newLocation;
		}

		public IRelayCommand PasteFieldCommand { get; }

		/// <summary>
		/// The mouse position is requested through the messenger and filled in by a recipient, then
		/// used as the paste location.
		/// </summary>
		private void PasteField()
		{
			GetMouseLocationMessage message = new GetMouseLocationMessage();
			Messenger.Send(message, MessengerId);

			ExecuteUndoTransaction(
				() => Messenger.Send(new PasteFieldMessage(this, message.Location), Settings.MessengerId),
				$"{Type} Band Paste Field");
		}

		private void HandleDeleteFieldMessage(DeleteFieldMessage message)
		{
			if (VisibleFields.Contains(message.ViewModel))
			{
				Delete(new[] { message.ViewModel });
			}
		}

		public IRelayCommand SetRowInteractivityCommand { get; }

		private void SetRowInteractivity()
		{
			Messenger.Send(new OpenBandDialogMessage("RowInteractivity"), MessengerId);
		}

		public IRelayCommand CopyUnhighlightedFieldsCommand { get; }

		/// <summary>
		/// Does nothing when there are no normal fields. If highlighted fields already exist, the
		/// user is asked to confirm through a dialog message, and the copy goes ahead only if its
		/// Result comes back true.
		/// </summary>
		private void CopyUnhighlightedFields()
		{
			if (_fields.Count < 1)
			{
				return;
			}

			if (_highlightedFields.Count > 0)
			{
				OpenBandDialogMessage message = new OpenBandDialogMessage("HighlightCopy");
				Messenger.Send(message, MessengerId);
				if (!message.Result)
				{
					return;
				}
			}

			ExecuteUndoTransaction(() =>
			{
				_isCopyingUnhighlightedFields = true;
				// Each normal field's data is cloned, so the highlighted copies are separate from
				// the originals. The existing highlighted fields are deleted first by the setter.
				HighlightedItemData = ItemData.Select(f => f.Clone() as FreeFormItemData).ToList();

				_isCopyingUnhighlightedFields = false;
				// The rebuilt visible order is announced to other recipients.
				SetVisibleFieldsOrder();
			}, $"{Type} Band Copy Unhighlighted Fields");
		}

		/// <summary>
		/// Deselects fields in both sets, but returns true only when a visible field was selected.
		/// </summary>
		public bool ClearSelected()
		{
			if (HasSelection)
			{
				ForEach(field =>
				{
					field.IsSelected = false;
				});

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Moves the source field to the target's position, or to the end when targetField is null.
		/// With [A, B, C], moving C onto A gives [C, A, B]. A target not found after the removal
		/// gives index 0.
		/// </summary>
		public void ReorderField(FieldEditorViewModel sourceField, FieldEditorViewModel targetField)
		{
			if (sourceField == null)
			{
				throw new ArgumentNullException(nameof(sourceField));
			}

			if (!VisibleFields.Contains(sourceField))
			{
				return;
			}

			ExecuteUndoTransaction(() =>
			{
				VisibleFields.RemoveAt(VisibleFields.IndexOf(sourceField));
				int index = targetField != null ? Math.Max(VisibleFields.IndexOf(targetField), 0) : VisibleFields.Count;
				VisibleFields.Insert(index, sourceField);
				SetVisibleFieldsOrder();
			}, $"{Type} Band Reorder Field");

			// Sent after the reorder transaction has been committed.
			Messenger.Send(new UndoMessage(), Settings.MessengerId);
		}

		/// <summary>
		/// Deletes selected visible fields that are not being text-edited and allow deletion.
		/// Nothing is deleted while any visible field is in text editing.
		/// </summary>
		public bool DeleteSelected()
		{
			if (!IsEditingText)
			{
				List<FieldEditorViewModel> selectedFields = VisibleFields.Where(field => field.IsSelected && !field.IsEditingText && field.Permissions.CanDelete).ToList();
				if (selectedFields.Count > 0)
				{
					Delete(selectedFields);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Nudges selected visible fields by 1 pixel, or 5 when jump is set. Returns whether any
		/// field was selected, even for a direction not handled below.
		/// </summary>
		public bool MoveSelected(GestureDirection direction, bool jump)
		{
			bool selected = false;

			if (!IsEditingText)
			{
				double pixels = jump ? 5 : 1;
				foreach (FieldEditorViewModel field in VisibleFields)
				{
					if (field.IsSelected)
					{
						selected = true;

						switch (direction)
						{
							case GestureDirection.Left:
								field.Left -= pixels;
								break;

							case GestureDirection.Right:
								field.Left += pixels;
								break;

							case GestureDirection.Up:
								field.Top -= pixels;
								break;

							case GestureDirection.Down:
								field.Top += pixels;
								break;
						}
					}
				}
			}

			return selected;
		}

		/// <summary>
		/// Non-finite deltas are ignored, because adding them would corrupt every anchored field's
		/// geometry.
		/// </summary>
		public void HeightChanged(double delta)
		{
			if (double.IsNaN(delta) || double.IsInfinity(delta))
			{
				return;
			}

			SuspendResume(() =>
			{
				// We should resize fields that are anchored top and bottom.
				// Fields anchored only top shouldn't change at all.
				ForEach(field =>
				{
					// Fields in both sets follow the band. With delta +20, a top-and-bottom field
					// grows from 50 to 70 high, while a bottom-only field moves its Top from 100
					// to 120.
					if ((field.Anchor & AnchorStyles.Top) != 0 && (field.Anchor & AnchorStyles.Bottom) != 0)
					{
						field.Height += delta;
					}
					else if ((field.Anchor & AnchorStyles.Bottom) != 0)
					{
						field.Top += delta;
					}
				});
			});
		}

		/// <summary>
		/// Same anchoring rules as HeightChanged, applied to width and Left.
		/// </summary>
		public void WidthChanged(double delta)
		{
			if (double.IsNaN(delta) || double.IsInfinity(delta))
			{
				return;
			}

			SuspendResume(() =>
			{
				// We should resize fields that are anchored left and right.
				// Fields anchored only left shouldn't change at all.
				ForEach(field =>
				{
					if ((field.Anchor & AnchorStyles.Left) != 0 && (field.Anchor & AnchorStyles.Right) != 0)
					{
						field.Width += delta;
					}
					else if ((field.Anchor & AnchorStyles.Right) != 0)
					{
						field.Left += delta;
					}
				});
			});
		}

		/// <summary>
		/// previous=true scans forward for the first selected field and selects the one before it.
		/// previous=false scans backward for the last selected field and selects the one after it.
		/// </summary>
		public bool SelectNext(bool previous)
		{
			int index;
			bool found = false;

			ObservableCollection<FieldEditorViewModel> fields = VisibleFields;
			for (index = previous ? 0 : fields.Count - 1; previous ? index < fields.Count : index >= 0; index = previous ? index + 1 : index - 1)
			{
				if (fields[index].IsSelected)
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				// With nothing selected, stepping back selects the last field and stepping forward
				// selects the first. For 3 fields going forward, index -1 leads to fields[0].
				index = previous ? fields.Count : -1;
			}

			// Returns false at either end of the list and leaves the selection unchanged.
			if (previous ? index - 1 >= 0 : index + 1 < fields.Count)
			{
				if (found)
				{
					ClearSelected();
				}

				fields[index + (previous ? -1 : 1)].IsSelected = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Opens an undo transaction that ResizeStopped must commit, so a whole drag becomes one
		/// undo step.
		/// </summary>
		public void ResizeStarting(bool fields)
		{
			StartUndoTransaction($"{Type} Band {(fields ? "Field Moving/" : "")}Resizing");
		}

		public void ResizeStopped()
		{
			CommitUndoTransaction();
		}

		/// <summary>
		/// Right-most edge over both sets, or 0 with no fields. Fields at Left 10 with Width 100
		/// and at Left 50 with Width 200 give 250.
		/// </summary>
		private void SetMaxWidth()
		{
			if (TrackMaxWidth)
			{
				List<FieldEditorViewModel> fields = AllFields.ToList();
				MaxWidth = fields.Any() ? fields.Max(field => field.Left + field.Width) : 0;
			}
		}

		/// <summary>
		/// Runs the action on a snapshot of both collections.
		/// </summary>
		private void ForEach(Action<FieldEditorViewModel> action)
		{
			foreach (FieldEditorViewModel field in AllFields)
			{
				action(field);
			}
		}

		private static void SetVisible(IEnumerable<FieldEditorViewModel> fields, bool visible)
		{
			foreach (FieldEditorViewModel field in fields)
			{
				field.IsVisible = visible;
			}
		}

		/// <summary>
		/// Sends the visible fields back-most first, the reverse of collection order.
		/// </summary>
		private void SetVisibleFieldsOrder()
		{
			Messenger.Send(new ChangeFieldsOrderMessage(VisibleFields.Reverse().ToList()), MessengerId);
		}

		#endregion
	}
}
