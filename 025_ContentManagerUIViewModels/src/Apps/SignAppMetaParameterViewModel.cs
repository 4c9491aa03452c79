/*
 * Edits one SignAppMetaParameter: Read copies a model's fields into change-notifying properties,
 * and Write or ToMetaParameter copies them back. Every setter marks the object dirty on a real
 * change. The setters for Control, Domain, DefaultValue and VisibilityExpression also drop the
 * cached ParameterControlInfo, so it is rebuilt from current values on next access, and they raise
 * an IsValid change. IsValid needs a non-blank Name and a valid control definition. A static
 * overload checks a definition without an instance and returns a message.
 */
using System;
using ContentManager.DataModel.Apps;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public class SignAppMetaParameterViewModel : MvvmViewModelBase
{
   #region Constructors

   public SignAppMetaParameterViewModel() { }

   /// <summary>
   /// Read runs through the setters, so IsDirty becomes true whenever any copied value differs from
   /// its field's default; call MarkClean to start clean.
   /// </summary>
   public SignAppMetaParameterViewModel(SignAppMetaParameter mp)
   {
      Read(mp);
   }

   #endregion

   /// <summary>
   /// Returns a new model filled by Write; later edits to this instance need another call.
   /// </summary>
   public SignAppMetaParameter ToMetaParameter()
   {
      SignAppMetaParameter result = new();
      Write(result);
      return result;
   }

   /// <summary>
   /// Assigning through the setters raises each changed property's notification and, for the
   /// definition inputs, clears the cached ParameterControlInfo.
   /// </summary>
   public void Read(SignAppMetaParameter param)
   {
      Control = param.Control;
      DefaultValue = param.DefaultValue;
      Description = param.Description;
      Domain = param.Domain;
      Group = param.Group;
      IsRequired = param.IsRequired;
      Name = param.Name;
      VisibilityExpression = param.VisibilityExpression;
   }

   public void Write(SignAppMetaParameter param)
   {
      param.Control = Control;
      param.DefaultValue = DefaultValue;
      param.Description = Description;
      param.Domain = Domain;
      param.Group = Group;
      param.IsRequired = IsRequired;
      param.Name = Name;
      // Only this value is trimmed on the way out, e.g. " x > 1 " becomes "x > 1"; null stays
      // null.
      param.VisibilityExpression = VisibilityExpression?.Trim();
   }

   #region Flip Flags

   /// <summary>
   /// IsDirty changes only through MarkDirty and MarkClean; every setter calls MarkDirty on a real
   /// change.
   /// </summary>
   public const string IsDirtyPropertyName = "IsDirty";
   private bool _isDirty;
   public bool IsDirty
   {
      get => _isDirty;
      private set => SetProperty(ref _isDirty, value, IsDirtyPropertyName);
   }

   public void RaiseIsValidChanged()
   {
      OnPropertyChanged(IsValidPropertyName);
   }

   #endregion

   #region Token: Name

   public const string NamePropertyName = "Name";

   private string? _name;
   public string? Name
   {
      get => _name;
      // Equal values are ignored, so reassigning the same name neither notifies nor marks dirty;
      // Name feeds IsValid, hence the extra notification.
      set {
         if (_name != value) {
            _name = value;
            OnPropertyChanged(NamePropertyName);
            MarkDirty();
            RaiseIsValidChanged();
         }
      }
   }

   #endregion

   #region Token: Description

   private string? _description;
   public string? Description
   {
      get => _description;
      set
      {
         if (_description != value) {
            _description = value;
            OnPropertyChanged(nameof(Description));
            MarkDirty();
         }
      }
   }

   #endregion

   #region Token: Type

   public const string ControlPropertyName = "Control";

   private SignAppMetaParameter.ControlType _control;
   public SignAppMetaParameter.ControlType Control
   {
      get => _control;
      set
      {
         // Control is an input of ParameterControlInfo, so the cached instance is dropped; IsValid
         // is raised by the helper and again here.
         if (_control != value) {
            _control = value;
            OnPropertyChanged(ControlPropertyName);
            MarkDirtyAndClearCachedParameterInfo();
            RaiseIsValidChanged();
         }
      }
   }

   #endregion

   #region Token: Default Value

   private string? _defaultValue;
   public string? DefaultValue
   {
      get => _defaultValue;
      set
      {
         if (_defaultValue != value) {
            _defaultValue = value;
            OnPropertyChanged(nameof(DefaultValue));
            MarkDirtyAndClearCachedParameterInfo();
         }
      }
   }

   #endregion

   #region Token: Domain

   public const string DomainPropertyName = "Domain";

   private string? _domain;
   public string? Domain
   {
      get => _domain;
      set
      {
         if (_domain != value) {
            _domain = value;
            OnPropertyChanged(DomainPropertyName);
            MarkDirtyAndClearCachedParameterInfo();
         }
      }
   }

   #endregion

   #region Token: Do Not Publish If Missing

   private bool _isRequired;
   public bool IsRequired
   {
      get => _isRequired;
      set
      {
         if (_isRequired != value) {
            _isRequired = value;
            OnPropertyChanged(nameof(IsRequired));
            MarkDirty();
         }
      }
   }

   #endregion

   #region Token: Group

   private string? _group;
   public string? Group
   {
      get => _group;
      set
      {
         if (_group != value) {
            _group = value;
            OnPropertyChanged(nameof(Group));
            MarkDirty();
         }
      }
   }

   #endregion

   #region Token: Visibility Expression

   private string? _visibilityExpression;
   public string? VisibilityExpression
   {
      get => _visibilityExpression;
      set
      {
         if (_visibilityExpression != value) {
            _visibilityExpression = value;
            OnPropertyChanged(nameof(VisibilityExpression));
            MarkDirtyAndClearCachedParameterInfo();
         }
      }
   }

   #endregion

   #region IsValid

   public const string IsValidPropertyName = "IsValid";

   public static bool IsNameValid(string? name) => !string.IsNullOrWhiteSpace(name);

   /// <summary>
   /// Example: Name "  " is invalid whatever the definition; Name "Size" is valid only if the
   /// control definition is.
   /// </summary>
   public virtual bool IsValid => IsNameValid(Name) && IsControlDefinitionValid();

   public void MarkClean() => IsDirty = false;
   public void MarkDirty() => IsDirty = true;
   /// <summary>
   /// Clearing the cache before notifying ensures that a handler reading IsValid or
   /// ParamControlInfo rebuilds from the new values.
   /// </summary>
   public void MarkDirtyAndClearCachedParameterInfo() {
      _paramControlInfo = null;
      MarkDirty();
      RaiseIsValidChanged();
   }

   #endregion

   #region Control Definition (Type, Domain and Default Value) Related

   private ParameterControlInfo? _paramControlInfo = null; // For reuse

   /// <summary>
   /// Returns ParameterControlInfo for this Parameter Instance. If nothing is cached then construct
   /// a new instance from the information available.
   /// </summary>
   public ParameterControlInfo? ParamControlInfo
   {
      // Built on first access from the current Control, Domain, DefaultValue and
      // VisibilityExpression and reused until one of them changes.
      get {
         if (_paramControlInfo == null) {
            _paramControlInfo = new(Control, Domain, DefaultValue, VisibilityExpression);
         }
         return _paramControlInfo;
      }
   }

   /// <summary>
   /// A definition whose ParameterControlInfo constructor throws counts as not valid (nothing is
   /// cached then, so each call tries again).
   /// </summary>
   public bool IsControlDefinitionValid() {
      try {
         return ParamControlInfo!.IsValid;
      }
      catch (Exception) {
         return false;
      }
   }

   /// <summary>
   /// Needs no instance or cache: message is null when valid, the ParameterControlInfo validation
   /// message when not, and the exception text when construction throws.
   /// </summary>
   public static bool IsControlDefinitionValid(
      SignAppMetaParameter.ControlType controlType,
      string? domain,
      string? defaultValue,
      string? visibilityExpression,
      out string? message
   )
   {
      bool isValid;
      try {
         ParameterControlInfo pci = new(controlType, domain, defaultValue, visibilityExpression);
         isValid = pci.IsValid;
         message = isValid ? null : pci.ValidationMessage;
      }
      catch (Exception ex) {
         isValid = false;
         message = ex.Message;
      }
      return isValid;
   }

   #endregion
}
