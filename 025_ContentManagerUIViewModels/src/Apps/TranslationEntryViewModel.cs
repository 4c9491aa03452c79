/*
 * Edits one translation entry: the key it was built from, a short Name taken from that key, and a
 * Label read from and written to a shared Translation.
 */
using System;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Apps;

public class TranslationEntryViewModel : MvvmViewModelBase
{
   #region Constructors

   private TranslationEntryViewModel()
   { }

   /// <summary>
   /// Translation must be set before Read, which looks the key up; Name goes from null to a string
   /// here, so a new instance is always dirty.
   /// </summary>
   public TranslationEntryViewModel(string key, DataModel.Translation translation)
   {
      Translation = translation;
      Key = key;
      Read(key);
   }

   #endregion

   public void Read(string key)
   {
      if (key == null) {
         throw new ArgumentNullException(nameof(key));
      }

      Name = key[(key.LastIndexOf('\u007F') + 1)..];
      string? label = null == key ? string.Empty : Translation.GetValue(key);
      // A null lookup result becomes an empty Label.
      if (label == null) {
         label = string.Empty;
      }

      Label = label;
   }

   public void Write(string key)
   {
      // Stores the Label, even empty or null, under the given key, which need not be Key.
      Translation.Entries[key] = Label;
   }

   private DataModel.Translation Translation { get; set; }

   #region Flip Flags

   public const string IsDirtyPropertyName = "IsDirty";
   private bool _isDirty;
   public bool IsDirty
   {
      get => _isDirty;
      private set => SetProperty(ref _isDirty, value, IsDirtyPropertyName);
   }

   public string Key { get; private set; }

   public const string IsValidPropertyName = "IsValid";
   internal void RaiseIsValidChanged()
   {
      OnPropertyChanged(IsValidPropertyName);
   }

   #endregion

   #region Token: Name

   private string? _name;
   public string? Name
   {
      get => _name;
      set {
         if (_name != value) {
            _name = value;
            OnPropertyChanged(nameof(Name));
            MarkDirty();
            RaiseIsValidChanged();
         }
      }
   }

   #endregion

   #region Token: Label

   private string? _label;
   public string? Label
   {
      get => _label;
      set
      {
         if (_label != value) {
            _label = value;
            OnPropertyChanged(nameof(Label));
            MarkDirty();
         }
      }
   }

   #endregion

   #region IsValid

   public virtual bool IsValid => true;

   public void MarkClean() => IsDirty = false;
   public void MarkDirty() => IsDirty = true;

   #endregion
}
