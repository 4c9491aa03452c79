namespace ContentManager.UI.ViewModels.Cloud.Apps
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;

	using CommunityToolkit.Mvvm.ComponentModel;
	using CommunityToolkit.Mvvm.Input;
	using Infragistics.Undo;

	using ZalvaTro.Base;

	using ContentManager.DataModel;
	using ContentManager.DataModel.Apps;
	using ContentManager.Util;
	using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
	using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;

	/// <summary>
	/// Represents a parameter type within an application instance.
	/// </summary>
	public class ParameterTypeViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterTypeViewModel"/> class.
		/// </summary>
		/// <param name="type">
		/// The type of the control related to the parameter type.
		/// </param>
		/// <param name="description">
		/// The description of the control that appears in the (content) user interface.
		/// </param>
		public ParameterTypeViewModel(PublishParameterType type, string description)
		{
			this.ParameterType = type;
			this.Description = description;
		}

		/// <summary>
		/// Gets the type of the control related to the parameter type.
		/// </summary>
		public PublishParameterType ParameterType { get; }

		/// <summary>
		/// Gets the description of the control that appears in the (content) user interface.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Creates a new instance of a parameter value according to the type of parameter the receiver represents.
		/// </summary>
		/// <param name="settings">
		/// The settings for the cloud application.
		/// </param>
		/// <returns>
		/// The new instance of the parameter value; a string parameter if the <see cref="ParameterType"/> has no specific parameter.
		/// </returns>
		public IAppParameter CreateParameter(CloudAppSettings settings)
		{
			// Every call returns a new instance, so parameters never share one. StringData and any
			// type without its own case produce a StringParameter. settings must not be null.
			return this.ParameterType switch
			{
				PublishParameterType.Bool => new BooleanParameter(settings.UndoManager),
				PublishParameterType.Color => new ColorParameter(settings.UndoManager),
				PublishParameterType.Date => new DateParameter(settings.UndoManager),
				PublishParameterType.Dropdown => new DropdownParameter(settings.UndoManager),
				PublishParameterType.FontUrl => new FontParameter(settings.UndoManager),
				PublishParameterType.Font => new TextFormatParameter(settings.UndoManager),
				PublishParameterType.ExternalFont => new ExternalFontUrlParameter(settings.UndoManager),
				PublishParameterType.General => new GeneralParameter(settings.UndoManager),
				PublishParameterType.Hidden => new HiddenParameter(settings.UndoManager),
				PublishParameterType.Integration => new IntegrationParameter(settings.UndoManager),
				PublishParameterType.MediaUrl => new MediaParameter(settings.UndoManager),
				PublishParameterType.Number => new NumberParameter(settings.UndoManager),
				PublishParameterType.RadioButton => new RadioButtonParameter(settings.UndoManager),
				PublishParameterType.Table => new TableParameter(settings.UndoManager),
				PublishParameterType.Thumbnail => new ThumbnailParameter(settings.UndoManager),
				PublishParameterType.TimeSpan => new TimespanParameter(settings.UndoManager),
				_ => new StringParameter(settings.UndoManager)
			};
		}
	}

	/// <summary>
	/// Represents a parameter value in an application instance.
	/// </summary>
	public class ParameterValueViewModel : CloudAppViewModelBase
	{
		/// <summary>
		/// True only after a second, different message replaced ShortMessage with the summary text.
		/// </summary>
		private bool _hasMultipleMessages;
		private bool _isFatal;
		private string? _longMessage;
		private string? _shortMessage;
		private string? _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterValueViewModel"/> class.
		/// </summary>
		/// <param name="settings">
		/// The settings for the cloud application.
		/// </param>
		/// <param name="updateCallback">
		/// The action used to handle an update from the receiver.
		/// </param>
		/// <param name="validateCallback">
		/// The action used to validate the receiver.
		/// </param>
		public ParameterValueViewModel(CloudAppSettings settings, Action updateCallback, Action<ParameterValueViewModel> validateCallback)
			: this(settings, null, updateCallback, validateCallback)
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value should be used as a JSON string or as a value.
		/// </summary>
		/// <value>
		/// <c>true</c> if the value should be treated as JSON; otherwise, <c>false</c>.
		/// The default value is <c>true</c>.
		/// </value>
		public bool IsJson { get; set; } = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterValueViewModel"/> class.
		/// </summary>
		/// <param name="settings">
		/// The settings for the cloud application.
		/// </param>
		/// <param name="value">
		/// The value of the parameter.
		/// </param>
		/// <param name="updateCallback">
		/// The action used to handle an update from the receiver.
		/// </param>
		/// <param name="validateCallback">
		/// The action used to validate the receiver.
		/// </param>
		public ParameterValueViewModel(CloudAppSettings settings, string? value, Action updateCallback, Action<ParameterValueViewModel> validateCallback)
			: base(settings)
		{
			this.Value = value;
			this.UpdateCallback = updateCallback;
			this.ValidateCallback = validateCallback;
			// The command rewrites Value through its setter, so pretty-printing is undoable and
			// triggers validation when the text changes.
			this.PrettyPrintCommand = new RelayCommand(this.PrettyPrint);
		}

		/// <summary>
		/// Gets or sets the value of the receiver.
		/// </summary>
		public string? Value
		{
			get { return this._value; }
			set
			{
				this.ExecuteUndoTransaction(
					() =>
					{
						// Whitespace-only input is stored as null. Set returns false when the
						// value is unchanged, so the callback and validation run only on a real
						// change.
						if (this.Set(ref this._value, value.AsNullIfWhiteSpace()))
						{
							this.UpdateCallback?.Invoke();
							this.Validate();
						}
					},
					"Set Parameter Value");
			}
		}

		private Action UpdateCallback { get; }

		private Action<ParameterValueViewModel> ValidateCallback { get; }

		/// <summary>
		/// Gets or sets the short validation message of the receiver.
		/// </summary>
		public string? ShortMessage
		{
			get { return this._shortMessage; }
			set { this.Set(ref this._shortMessage, value); }
		}

		/// <summary>
		/// Gets or sets the long validation message of the receiver.
		/// </summary>
		public string? LongMessage
		{
			get { return this._longMessage; }
			set { this.Set(ref this._longMessage, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value is fatally invalid.
		/// </summary>
		public bool IsFatal
		{
			get { return this._isFatal; }
			set { this.Set(ref this._isFatal, value); }
		}

		/// <summary>
		/// Gets a command used to execute a pretty-print operation on the <see cref="Value"/> property.
		/// </summary>
		public IRelayCommand PrettyPrintCommand { get; }

		/// <summary>
		/// Gets a value indicating whether the receiver is valid.
		/// </summary>
		public bool IsValid
		{
			// Validity depends only on ShortMessage. LongMessage and IsFatal do not affect it.
			get { return string.IsNullOrWhiteSpace(this.ShortMessage); }
		}

		private void PrettyPrint()
		{
			this.Value = JsonUtil.PrettyPrint(this.Value);
		}

		internal void ClearMessage()
		{
			this._hasMultipleMessages = false;
			this.ShortMessage = null;
			this.LongMessage = null;
		}

		/// <summary>
		/// Executes the <see cref="ValidateCallback"/> action.
		/// </summary>
		public void Validate()
		{
			// While an undo is being applied, messages are neither cleared nor recomputed.
			if (this.IsPerformingUndo)
			{
				return;
			}

			// Messages are cleared first, so the callback rebuilds them from scratch, including
			// the multiple-message state.
			this.ClearMessage();
			this.ValidateCallback?.Invoke(this);
		}

		/// <summary>
		/// Adds the specified <paramref name="message"/> to the validation message of the receiver.
		/// </summary>
		/// <param name="message">
		/// The message to add to the validation message of the receiver.
		/// </param>
		public void AddMessage(string? message)
		{
			if (string.IsNullOrWhiteSpace(message))
			{
				return;
			}

			// Once two different messages exist, ShortMessage stays "Multiple Errors." and later
			// messages are appended to LongMessage. For example, "A" then "B" gives ShortMessage
			// "Multiple Errors." and LongMessage "A B". A later "A" is skipped because LongMessage
			// already contains it. A message that occurs anywhere inside LongMessage, even as part
			// of a longer one, is skipped too.
			if (this._hasMultipleMessages)
			{
				// LongMessage is set in the same step that sets _hasMultipleMessages, and
				// ClearMessage resets both together.
				if (!this.LongMessage!.Contains(message))
				{
					this.LongMessage = this.LongMessage + " " + message;
				}
			}
			else if (string.IsNullOrWhiteSpace(this.ShortMessage))
			{
				this.ShortMessage = message;
			}
			else if (!message.Equals(this.ShortMessage))
			{
				this.LongMessage = this.ShortMessage + " " + message;
				this.ShortMessage = "Multiple Errors.";
				this._hasMultipleMessages = true;
			}
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			return this.Value!;
		}

		/// <summary>
		/// Copies the values from the receiver to the specified <paramref name="other" /> instance.
		/// </summary>
		/// <param name="other">
		/// The object to receive the values from the receiver.
		/// </param>
		public void CopyTo(ParameterValueViewModel other)
		{
			if (other is null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			// Backing fields are written directly, so the target runs no undo transaction, update
			// callback or validation. Its messages are taken over as they are.
			other._hasMultipleMessages = this._hasMultipleMessages;
			other._isFatal = this.IsFatal;
			other._longMessage = this.LongMessage;
			other._shortMessage = this.ShortMessage;
			other._value = this.Value;
		}
	}

	/// <summary>
	/// Represents a parameter in an application instance.
	/// </summary>
	public class ParameterViewModel : CloudAppViewModelBase, ISelectable
	{
		static ParameterViewModel()
		{
			// Created first because the same instance is placed in AllControlTypes. The
			// SelectedType lookup and the constructor therefore share one object.
			DefaultControlType = new ParameterTypeViewModel(PublishParameterType.String, "Text box");

			// Sorted by description for display. Each entry's type must also be handled in
			// CreateParameter, or it falls back to a string parameter.
			AllControlTypes = new List<ParameterTypeViewModel>()
			{
				new ParameterTypeViewModel(PublishParameterType.Color, "Color"),
				new ParameterTypeViewModel(PublishParameterType.Date, "Date"),
				new ParameterTypeViewModel(PublishParameterType.Dropdown, "Dropdown"),
				new ParameterTypeViewModel(PublishParameterType.FontUrl, "Embedded font selector"),
				new ParameterTypeViewModel(PublishParameterType.Font, "Text format"),
				new ParameterTypeViewModel(PublishParameterType.ExternalFont, "External font location"),
				new ParameterTypeViewModel(PublishParameterType.General, "General"),
				new ParameterTypeViewModel(PublishParameterType.Hidden, "Hidden"),
				new ParameterTypeViewModel(PublishParameterType.Integration, "IF connection"),
				new ParameterTypeViewModel(PublishParameterType.MediaUrl, "Media selector"),
				new ParameterTypeViewModel(PublishParameterType.Number, "Number"),
				new ParameterTypeViewModel(PublishParameterType.RadioButton, "Radio button"),
				new ParameterTypeViewModel(PublishParameterType.Bool, "Switch"),
				new ParameterTypeViewModel(PublishParameterType.Table, "Table"),
				DefaultControlType, // "Text box"
				new ParameterTypeViewModel(PublishParameterType.Thumbnail, "Thumbnail selector"),
				new ParameterTypeViewModel(PublishParameterType.TimeSpan, "Time span")
			};
		}

		private const string NameKeywordIntegrationFramework = "zalvatroIf";

		private string? _description;
		private bool _isRequired;
		private bool _isSelected;
		private ParameterTypeViewModel _selectedControlType;
		private string? _title;

		/// <summary>
		/// Gets the GUID of the parameter.
		/// </summary>
		public Guid Id { get; private set; } = Guid.NewGuid();

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterViewModel"/> class.
		/// </summary>
		/// <param name="settings">
		/// The settings for the cloud application.
		/// </param>
		public ParameterViewModel(CloudAppSettings settings)
			: base(settings)
		{
			// The four value view models must exist before SelectedControlType is assigned,
			// because its setter validates Definition, DefaultValue and VisibilityExpression.
			this.Name = new ParameterValueViewModel(
				settings,
				() => this.ValueUpdated(PropertyUpdateAction.NameChanged),
				this.ValidateName);
			this.Definition = new ParameterValueViewModel(
				settings,
				() => this.ValueUpdated(PropertyUpdateAction.DefinitionChanged),
				this.ValidateDefinition);
			this.DefaultValue = new ParameterValueViewModel(
				settings,
				() => this.ValueUpdated(PropertyUpdateAction.DefaultValueChanged),
				this.ValidateDefaultValue);
			this.VisibilityExpression = new ParameterValueViewModel(
				settings,
				() => this.ValueUpdated(PropertyUpdateAction.ValueChanged),
				this.ValidateVisibilityExpression);
			// Assigning through the property creates AppParameter. Without that, AppParameter
			// stays null and IsValid is false.
			this.SelectedControlType = ParameterViewModel.DefaultControlType;
		}

		/// <summary>
		/// Gets a list of parameter controls supported by the receiver.
		/// </summary>
		/// <value>
		/// The list of parameter controls.
		/// </value>
		public static IEnumerable<ParameterTypeViewModel> AllControlTypes { get; }

		private static ParameterTypeViewModel DefaultControlType { get; }

		/// <summary>
		/// Gets or sets the value indicating whether to expand the receiver in the UI.
		/// </summary>
		public bool IsExpanded { get; set; }

		internal bool IsTemporaryCopy { get; private set; }

		/// <summary>
		/// Gets the parameter name value.
		/// </summary>
		public ParameterValueViewModel Name { get; }

		internal bool IsNameValid
		{
			get
			{
				// Applies the same three rules as ValidateName, without adding messages. The
				// prefix test ignores case, so "ZALVATROIFColor" is rejected.
				return !string.IsNullOrWhiteSpace(this.Name.Value)
					&& IsValidNamePattern(this.Name.Value!)
					&& !this.Name.Value!.StartsWith(NameKeywordIntegrationFramework, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		/// <summary>
		/// Gets or sets the title of the parameter.
		/// </summary>
		public string? Title
		{
			get { return this._title; }
			set
			{
				this.ExecuteUndoTransaction(
					() =>
					{
						if (this.Set(ref this._title, value.AsNullIfWhiteSpace()))
						{
							this.ValueUpdated(PropertyUpdateAction.ValueChanged);
						}
					},
					"Set Parameter Title");
			}
		}

		/// <summary>
		/// Gets the parameter title including the control type in the format like <c>[TITLE] ([CONTROL])</c>.
		/// </summary>
		public string FullTitle
		{
			// A null Title still yields the suffix, for example " (Text box)". "Speed" with a
			// number control gives "Speed (Number)".
			get { return this.Title + " (" + this.SelectedControlType.Description + @")"; }
		}

		/// <summary>
		/// Gets the parameter definition.
		/// </summary>
		public ParameterValueViewModel Definition { get; }

		/// <summary>
		/// Gets or sets the parameter description.
		/// </summary>
		public string? Description
		{
			get { return this._description; }
			set
			{
				this.ExecuteUndoTransaction(
					() =>
					{
						if (this.Set(ref this._description, value.AsNullIfWhiteSpace()))
						{
							this.ValueUpdated(PropertyUpdateAction.ValueChanged);
						}
					},
					"Set Parameter Description");
			}
		}

		/// <summary>
		/// Gets the parameter default value.
		/// </summary>
		public ParameterValueViewModel DefaultValue { get; }

		/// <summary>
		/// Gets or sets the selected control type.
		/// </summary>
		public ParameterTypeViewModel SelectedControlType
		{
			get { return this._selectedControlType; }
			set
			{
				this.ExecuteUndoTransaction(
					() =>
					{
						// When the type changes, AppParameter is replaced before the revalidation
						// below, because the validators delegate to it. A null value leaves
						// AppParameter null, and SelectedType then reports the default type.
						if (this.Set(ref this._selectedControlType, value))
						{
							this.ValueUpdated(PropertyUpdateAction.TypeChanged);

							// Select the parameter control from the type.
							this.AppParameter = this._selectedControlType?.CreateParameter(this.Settings);

							// Switching to a type that cannot be required also clears IsRequired.
							this.SetIsRequiredEnabledType();

							// Definition validation also revalidates DefaultValue and
							// VisibilityExpression, so those two run twice here.
							this.Definition.Validate();
							this.DefaultValue.Validate();
							this.VisibilityExpression.Validate();
							this.OnPropertyChanged(nameof(this.SelectedType));
						}
					},
					"Set Parameter Control Type");
			}
		}

		/// <summary>
		/// Gets the parameter type.
		/// </summary>
		public PublishParameterType SelectedType
		{
			get
			{
				// Falls back to StringData ("Text box") while no control type is selected.
				return this.SelectedControlType?.ParameterType
					?? ParameterViewModel.DefaultControlType.ParameterType;
			}
			set
			{
				// A type missing from AllControlTypes is shown as a text box.
				this.SelectedControlType = ParameterViewModel.AllControlTypes.FirstOrDefault(c => c.ParameterType == value)
					?? ParameterViewModel.DefaultControlType;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the receiver is a required value.
		/// </summary>
		public bool IsRequired
		{
			get { return this._isRequired; }
			set
			{
				this.ExecuteUndoTransaction(
					() =>
					{
						if (this.Set(ref this._isRequired, value))
						{
							this.ValueUpdated(PropertyUpdateAction.RequiredChanged);
							this.DefaultValue.Validate();
						}
					},
					"Set Parameter Required");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the receiver is a required value is allowed to update.
		/// </summary>
		public bool IsRequiredEnabled
		{
			get
			{
				// Both conditions must hold. Each backing setter raises the change for this
				// property, since it has no setter of its own.
				return this.IsRequiredEnabledType && this.IsRequiredEnabledVisibility;
			}
		}

		private bool _isRequiredEnabledType = true;
		private bool IsRequiredEnabledType
		{
			get { return this._isRequiredEnabledType; }
			set
			{
				if (this.Set(ref this._isRequiredEnabledType, value))
				{
					this.OnPropertyChanged(nameof(this.IsRequiredEnabled));
				}
			}
		}

		private bool _isRequiredEnabledVisibility = true;
		private bool IsRequiredEnabledVisibility
		{
			get { return this._isRequiredEnabledVisibility; }
			set
			{
				if (this.Set(ref this._isRequiredEnabledVisibility, value))
				{
					this.OnPropertyChanged(nameof(this.IsRequiredEnabled));
				}
			}
		}

		private bool _isRequiredValid = true;
		/// <summary>
		/// Gets or sets a value indicating whether the receiver is valid.
		/// </summary>
		public bool IsRequiredValid
		{
			get { return this._isRequiredValid; }
			private set { this.Set(ref this._isRequiredValid, value); }
		}

		/// <summary>
		/// Gets the parameter visibility expression.
		/// </summary>
		public ParameterValueViewModel VisibilityExpression { get; }

		/// <summary>
		/// Gets a value indicating whether the receiver is valid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.Name.IsValid
					&& this.IsRequiredValid
					&& this.AppParameter is not null
					&& this.Definition.IsValid
					&& this.DefaultValue.IsValid
					&& this.VisibilityExpression.IsValid;
			}
		}

		/// <summary>
		/// Gets a value indicating whether to use the receiver definition when generating the JSON schema.
		/// </summary>
		/// <value>
		/// <c>true</c> to use the receiver definition when generating the JSON schema; otherwise, <c>false</c>.
		/// </value>
		public bool UseDefinitionForJsonSchema
		{
			// Requires AppParameter to be set.
			get { return this.AppParameter!.UseDefinitionForJsonSchema; }
		}

		public VisibilityExpression? VisibilityExpr
		{
			get { return this.AppParameter?.VisibilityExpr; }
		}

		internal IAppParameter? AppParameter { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the receiver supports the definition.
		/// </summary>
		public bool SupportsDefinition
		{
			get { return this.AppParameter?.SupportsDefinition ?? false; }
		}

		/// <summary>
		/// Gets a value indicating whether the receiver supports the visibility expression.
		/// </summary>
		public bool SupportsVisibilityExpression
		{
			get { return this.AppParameter?.SupportsVisibilityExpression ?? false; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the receiver is selected.
		/// </summary>
		[UndoIgnoreProperty]
		public bool IsSelected
		{
			get { return this._isSelected; }
			set
			{
				if (this.Set(ref this._isSelected, value))
				{
					OnIsSelectedChanged(EventArgs.Empty);
				}
			}
		}

		public ParameterViewModel CreateTemporaryCopy()
		{
			// Fields are set directly rather than through the setters. This opens no undo
			// transaction and raises no Updated event. The copy gets a new Id, and IsExpanded is
			// not copied. Only ValidateVisibilityTargetsRequested subscribers are carried over;
			// Updated, IsSelectedChanged and ValidateNameRequested are not.
			var copy = new ParameterViewModel(this.Settings)
			{
				IsTemporaryCopy = true,
				_title = this.Title,
				_description = this.Description,
				_selectedControlType = this.SelectedControlType,
				_isRequired = this.IsRequired,
				_isRequiredEnabledType = this.IsRequiredEnabledType,
				_isRequiredEnabledVisibility = this.IsRequiredEnabledVisibility,
				_isRequiredValid = this.IsRequiredValid,
				_isSelected = this.IsSelected,
				ValidateVisibilityTargetsRequested = this.ValidateVisibilityTargetsRequested
			};

			// CopyTo writes backing fields, so the copied values are not revalidated and do not
			// fire the copy's update callbacks.
			this.Name.CopyTo(copy.Name);
			this.Definition.CopyTo(copy.Definition);
			this.DefaultValue.CopyTo(copy.DefaultValue);
			this.VisibilityExpression.CopyTo(copy.VisibilityExpression);

			// copy.SelectedControlType must not be used because a new parameter instance must be created
			// for the SelectedControlType property.
			copy.AppParameter = this._selectedControlType?.CreateParameter(this.Settings);

			return copy;
		}

		/// <summary>
		/// Occurs when the value of the <see cref="IsSelected"/> property changes.
		/// </summary>
		public event EventHandler? IsSelectedChanged;

		/// <summary>
		/// Raises the <see cref="IsSelectedChanged"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnIsSelectedChanged(EventArgs e)
		{
			this.IsSelectedChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Occurs when a property is updated.
		/// </summary>
		public event EventHandler<PropertyUpdateEventArgs>? Updated;

		/// <summary>
		/// Raises the <see cref="Updated"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnUpdated(PropertyUpdateEventArgs e)
		{
			this.Updated?.Invoke(this, e);
		}

		private void ValueUpdated(PropertyUpdateAction action)
		{
			this.OnUpdated(new PropertyUpdateEventArgs(this, action));
		}

		/// <summary>
		/// Occurs when name validation is required by the receiver.
		/// </summary>
		public event EventHandler? ValidateNameRequested;

		/// <summary>
		/// Raises the <see cref="ValidateNameRequested"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		protected virtual void OnValidateNameRequested(EventArgs e)
		{
			this.ValidateNameRequested?.Invoke(this, e);
		}

		private static bool IsValidNamePattern(string name)
		{
			// Accepts one or more word characters or dots, so "font.size" and "font_1" pass, while
			// "font-size" and "a b" fail. \w also matches non-ASCII letters and digits.
			return Regex.IsMatch(name, @"^[\w.]+$", RegexOptions.Compiled);
		}

		private void ValidateName(ParameterValueViewModel value)
		{
			if (string.IsNullOrWhiteSpace(value.Value))
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.NameRequired));
			}
			else if (!IsValidNamePattern(value.Value))
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.NameInvalid));
			}
			else if (value.Value.StartsWith(NameKeywordIntegrationFramework, StringComparison.CurrentCultureIgnoreCase))
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.NameReservedKeyword, NameKeywordIntegrationFramework));
			}

			// Raised on every name validation, including when a message was just added.
			this.OnValidateNameRequested(EventArgs.Empty);
		}

		/// <summary>
		/// A definition change reruns default-value and visibility validation, and each of those
		/// clears its own messages first.
		/// </summary>
		private void ValidateDefinition(ParameterValueViewModel value)
		{
			this.AppParameter?.ValidateDefinition(value);
			this.DefaultValue.Validate();
			this.VisibilityExpression.Validate();
		}

		private void ValidateDefaultValue(ParameterValueViewModel value)
		{
			var continueValidation = true;

			// A required but blank default gets only the "required" message. The type-specific
			// check is skipped.
			if (this.IsRequired && string.IsNullOrWhiteSpace(value.Value))
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));

				continueValidation = false;
			}

			if (continueValidation)
			{
				this.AppParameter?.ValidateValue(value);
			}
		}

		private void SetIsRequiredEnabledType()
		{
			// A media selector can never be required. Clearing IsRequired goes through its setter,
			// so DefaultValue is revalidated.
			this.IsRequiredEnabledType = this.SelectedType != PublishParameterType.MediaUrl;
			if (!this.IsRequiredEnabledType)
			{
				this.IsRequired = false;
			}
		}

		/// <summary>
		/// Sets a value indicating whether the <see cref="IsRequired"/> property can be updated at this time,
		/// and updates the value if updates are not allowed.
		/// </summary>
		public void SetIsRequiredEnabledVisibility(bool enabled)
		{
			// Disabling also clears IsRequired through its setter. Re-enabling does not restore
			// the previous value.
			this.IsRequiredEnabledVisibility = enabled;
			if (!this.IsRequiredEnabledVisibility)
			{
				this.IsRequired = false;
			}
		}

		/// <summary>
		/// Validates the <see cref="IsRequired"/> property.
		/// </summary>
		/// <param name="groupToggle">
		/// The value determining whether the group toggle is checked.
		/// <c>true</c> means checked;
		/// <c>false</c> means unchecked;
		/// <c>null</c> means ambiguous.
		/// </param>
		public void ValidateIsRequired(bool? groupToggle)
		{
			// A required parameter is valid only when the group toggle is ambiguous (null).
			// Required with a toggle of true or false is invalid; not required is always valid.
			this.IsRequiredValid = !this.IsRequired || !groupToggle.HasValue;
		}

		/// <summary>
		/// Occurs when visibility target validation is required by the receiver.
		/// </summary>
		public event EventHandler? ValidateVisibilityTargetsRequested;

		/// <summary>
		/// Raises the <see cref="ValidateVisibilityTargetsRequested"/> event.
		/// </summary>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void OnValidateVisibilityTargetsRequested(EventArgs e)
		{
			this.ValidateVisibilityTargetsRequested?.Invoke(this, e);
		}

		private void ValidateVisibilityExpression(ParameterValueViewModel value)
		{
			this.AppParameter?.ValidateVisibilityExpression(value);
			// Any visibility message marks the expression as fatal.
			value.IsFatal = !value.IsValid;
			this.OnValidateVisibilityTargetsRequested(EventArgs.Empty);
		}

		/// <summary>
		/// Returns a dictionary of the JSON schema properties to use for the receiver.
		/// </summary>
		/// <returns>
		/// The dictionary of the properties to include in the JSON schema.
		/// </returns>
		public IDictionary<string, object> JsonSchemaProperties()
		{
			// The base keys are added first. Dictionary.Add throws on a duplicate key, so
			// AddJsonSchemaProperties must not add "title", "description" or "default" again.
			var properties = new Dictionary<string, object>();

			this.AddBaseProperties(properties);
			// Requires AppParameter to be set.
			this.AppParameter!.AddJsonSchemaProperties(properties);

			return properties;
		}

		private IParameterEditorViewModel CreateEditorViewModel()
		{
			// Throws when AppParameter is null as well as when it returns no editor.
			var viewModel = this.AppParameter?.CreateEditorViewModel(this);
			if (viewModel is null)
			{
				throw new InvalidOperationException("Invalid editor view model.");
			}

			return viewModel;
		}

		/// <summary>
		/// Creates a new instance of a parameter editor view model and performs the specified edit action.
		/// </summary>
		/// <param name="editAction">
		/// The edit action to execute with the new parameter editor view model.
		/// </param>
		public void EditDefinition(Action<IParameterEditorViewModel>? editAction)
		{
			// Throws before any editor is created. EditDefaultValue has no matching check.
			if (!this.SupportsDefinition)
			{
				throw new InvalidOperationException("Definition is not supported.");
			}

			IParameterEditorViewModel? viewModel = null;
			this.SuspendResume(() =>
			{
				viewModel = this.CreateEditorViewModel();
				viewModel.ViewModel.Definition.PrettyPrintCommand.Execute(null);
				editAction?.Invoke(viewModel);
				viewModel.Cleanup();
			});

			// The editor works on pretty-printed text. FlatPrint turns it back into flat form, or
			// keeps the previous text when the content is the same. The assignment runs after
			// SuspendResume returns, so the Definition setter runs outside that call.
			this.Definition.Value = FlatPrint(viewModel!.ViewModel.Definition.Value, true, this.Definition.Value);
		}

		/// <summary>
		/// Creates a new instance of a parameter editor view model and performs the specified edit action.
		/// </summary>
		/// <param name="editAction">
		/// The edit action to execute with the new parameter editor view model.
		/// </param>
		public void EditDefaultValue(Action<IParameterEditorViewModel>? editAction)
		{
			IParameterEditorViewModel? viewModel = null;
			this.SuspendResume(() =>
			{
				viewModel = this.CreateEditorViewModel();
				// The editor decides whether the default value is JSON. When it is not, the value
				// is not pretty-printed, and FlatPrint below compares it as plain text.
				viewModel.ViewModel.DefaultValue.IsJson = viewModel.HasJsonDefaultValue;
				if (viewModel.HasJsonDefaultValue)
				{
					viewModel.ViewModel.DefaultValue.PrettyPrintCommand.Execute(null);
				}

				editAction?.Invoke(viewModel);
				viewModel.Cleanup();
			});

			// The editor's IsJson flag is passed on, so a plain default value is made single-line
			// rather than JSON-flattened.
			this.DefaultValue.Value = FlatPrint(viewModel!.ViewModel.DefaultValue.Value, viewModel.ViewModel.DefaultValue.IsJson, this.DefaultValue.Value);
		}

		/// <summary>
		/// Creates a new instance of a parameter editor view model and performs the specified edit action.
		/// </summary>
		/// <param name="editAction">
		/// The edit action to execute with the new parameter editor view model.
		/// </param>
		public void EditVisibility(Action<IParameterEditorViewModel>? editAction)
		{
			if (!this.SupportsVisibilityExpression)
			{
				throw new InvalidOperationException("Visibility expression is not supported.");
			}

			IParameterEditorViewModel? viewModel = null;
			this.SuspendResume(() =>
			{
				viewModel = this.CreateEditorViewModel();
				viewModel.ViewModel.VisibilityExpression.PrettyPrintCommand.Execute(null);
				editAction?.Invoke(viewModel);
				viewModel.Cleanup();
			});

			this.VisibilityExpression.Value = FlatPrint(viewModel!.ViewModel.VisibilityExpression.Value, true, this.VisibilityExpression.Value);
		}

		/// <summary>
		/// Reads the values in the specified parameter and assigns the values to the receiver.
		/// </summary>
		/// <param name="parameter">The parameter to read.</param>
		public void Read(CloudAppParameterInfo parameter)
		{
			// The type is set first, so AppParameter exists before the values below are validated
			// against it.
			this.Id = parameter.UniqueId;
			this.SelectedType = parameter.ParameterType;
			this.Name.Value = parameter.Name;
			// The Name setter validates only on change. A blank name read into a fresh instance
			// stays null, raises no change and would show no "required" message without this call.
			if (string.IsNullOrWhiteSpace(parameter.Name!))
			{
				this.Name.Validate();
			}

			this.Title = parameter.Title;
			this.Description = parameter.Description;
			this.Definition.Value = parameter.Definition;
			this.DefaultValue.Value = parameter.DefaultValue;
			this.VisibilityExpression.Value = parameter.VisibilityExpression;
			// IsRequired is set after DefaultValue, so a change to it revalidates the default that
			// was just read.
			this.IsRequired = parameter.IsRequired;
		}

		/// <summary>
		/// Copies the values in the receiver to the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter that receives the copied values.</param>
		public void Write(CloudAppParameterInfo parameter)
		{
			parameter.UniqueId = this.Id;
			parameter.Name = this.Name.Value;
			parameter.Title = this.Title;
			parameter.Description = this.Description;
			parameter.Definition = this.Definition.Value;
			parameter.DefaultValue = this.DefaultValue.Value;
			parameter.VisibilityExpression = this.VisibilityExpression.Value;
			// The type comes from SelectedControlType, which must not be null here.
			parameter.ParameterType = this.SelectedControlType.ParameterType;
			parameter.IsRequired = this.IsRequired;
		}

		/// <summary>
		/// Copies the values in the receiver to the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter that receives the copied values.</param>
		/// <param name="group">The group.</param>
		public void Write(SignAppMetaParameter parameter, string group)
		{
			// Every meta parameter is written as a dynamic control. The definition is written as
			// Domain, and the title is not written.
			parameter.Control = SignAppMetaParameter.ControlType.Best;
			parameter.DefaultValue = this.DefaultValue.Value;
			parameter.Description = this.Description;
			parameter.Domain = this.Definition.Value;
			parameter.Group = group;
			parameter.IsRequired = this.IsRequired;
			parameter.Name = this.Name.Value;
			parameter.VisibilityExpression = this.VisibilityExpression.Value;
		}

		/// <summary>
		/// Each key is added only for non-blank values. The default is converted by AppParameter
		/// when one exists, and a null result leaves "default" out.
		/// </summary>
		private void AddBaseProperties(IDictionary<string, object> properties)
		{
			if (!string.IsNullOrWhiteSpace(this.Title))
			{
				properties.Add("title", this.Title);
			}

			if (!string.IsNullOrWhiteSpace(this.Description))
			{
				properties.Add("description", this.Description);
			}

			if (!string.IsNullOrWhiteSpace(this.DefaultValue.Value))
			{
				var defaultValue = this.AppParameter is null ? this.DefaultValue.Value : this.AppParameter.ValueFromValueViewModel(this.DefaultValue);
				if (defaultValue is not null)
				{
					properties.Add("default", defaultValue);
				}
			}
		}

		/// <summary>
		/// Keeps the stored text when only formatting differs, so the property setter's equality
		/// check sees no change and raises no update, undo entry or validation. Plain text is
		/// compared after EnsureSingleLine with spaces removed, so "a  b" and "a b" both become
		/// "ab" and the original is returned. JSON is compared structurally with
		/// JsonUtil.DeepEquals, and only a real change is flattened.
		/// </summary>
		private static string? FlatPrint(string? newValue, bool isJson, string? originalValue)
		{
			if (!isJson)
			{
				if (!string.Equals(RemoveWhitespace(newValue), RemoveWhitespace(originalValue), StringComparison.InvariantCulture))
				{
					return newValue.EnsureSingleLine();
				}

				return originalValue;
			}

			if (!JsonUtil.DeepEquals(newValue, originalValue))
			{
				return JsonUtil.FlatPrint(newValue);
			}

			return originalValue;
		}

		private static string? RemoveWhitespace(string? value)
		{
			// Only space characters are removed, after EnsureSingleLine.
			return value.EnsureSingleLine()?.Replace(" ", "");
		}
	}

	/// <summary>
	/// Provides data for events that involve the updating of a parameter.
	/// </summary>
	public class PropertyUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyUpdateEventArgs"/> class.
		/// </summary>
		/// <param name="parameter">
		/// The parameter being updated.
		/// </param>
		/// <param name="action">
		/// The update action.
		/// </param>
		public PropertyUpdateEventArgs(ParameterViewModel parameter, PropertyUpdateAction action)
		{
			this.Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
			this.Action = action;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyUpdateEventArgs"/> class.
		/// </summary>
		/// <param name="action">
		/// The update action.
		/// </param>
		public PropertyUpdateEventArgs(PropertyUpdateAction action)
		{
			// Parameter remains null with this constructor.
			this.Action = action;
		}

		/// <summary>
		/// Gets the parameter being updated.
		/// </summary>
		/// <value>
		/// The parameter being updated.
		/// </value>
		public ParameterViewModel? Parameter { get; }

		/// <summary>
		/// Gets the update action.
		/// </summary>
		/// <value>
		/// The update action.
		/// </value>
		public PropertyUpdateAction Action { get; }
	}

	/// <summary>
	/// Provides data for events that involve publishing an application.
	/// </summary>
	public class PublishCloudAppEventArgs : DialogEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PublishCloudAppEventArgs"/> class.
		/// </summary>
		/// <param name="viewModel">
		/// The view model providing data for the event.
		/// </param>
		public PublishCloudAppEventArgs(PublishCloudAppViewModel viewModel)
		{
			this.ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
		}

		/// <summary>
		/// Gets the view model for the application.
		/// </summary>
		/// <value>
		/// The view model.
		/// </value>
		public PublishCloudAppViewModel ViewModel { get; }
	}
}
