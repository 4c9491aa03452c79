/*
 * Builds and tracks the translation entries for one SignAppMetaParameter. SetTranslationEntries
 * collects the keys that parameter can show (its name, description, group, column names and
 * possible values). It wraps each key in a TranslationEntryViewModel backed by the Translation
 * given at construction. Write copies labels into a Translation and removes keys whose label is
 * empty. Added entries are watched so their IsDirty and IsValid changes surface here, and Cleanup
 * detaches the collection handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.Import.Apps;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Apps;

public class TranslationViewModel : MvvmViewModelBase
{
   #region Constructors

   public TranslationViewModel(DataModel.Translation translation, SignAppMetaParameter metaParameter)
   {
      MetaParameter = metaParameter;
      Translation = translation;
      TranslationEntries = [];
      // Attached before any entries exist, so every entry added later gets its PropertyChanged
      // handler.
      TranslationEntries.CollectionChanged += TranslationEntries_CollectionChanged;
   }
   #endregion

   public DataModel.Translation Translation { get; private set; }
   public SignAppMetaParameter MetaParameter { get; private set; }

   public override void Cleanup() {
      @TranslationEntries.CollectionChanged -= TranslationEntries_CollectionChanged;
      base.Cleanup();
   }


   #region Translation Entries

   public const string TranslationEntriesPropertyName = "TranslationEntries";
   public ObservableCollection<TranslationEntryViewModel> TranslationEntries { get; private set; }

   /// <summary>
   /// Rebuilds entries from the MetaParameter given at construction.
   /// </summary>
   public void Read(DataModel.Translation translation)
   {
      SetTranslationEntries(MetaParameter);
   }

   public void SetTranslationEntries(SignAppMetaParameter metaParameter)
   {
      // A set, so a shared key, e.g. a Description equal to the Name, yields a single entry.
      HashSet<string> translationKeys = [];

      if (metaParameter.Name is not null)
         translationKeys.Add(metaParameter.Name);
      if (metaParameter.Description is not null)
         translationKeys.Add(metaParameter.Description);
      if (metaParameter.Group is not null)
         translationKeys.Add(metaParameter.Group);


      ParameterControlInfo paramControlInfo = new(metaParameter);
      foreach (string columnName in paramControlInfo.ColumnNames)
         translationKeys.Add(columnName);

      // Boolean keys are the bool text with no name prefix. A possible value that fails to parse
      // gives false, so "yes" and "no" both map to the one key "False". With no possible values,
      // "True" and "False" are both added.
      if (paramControlInfo.DataType == ZALVATRO.Import.Apps.ParameterControlInfo.ParameterDataType.Boolean) {
         if (paramControlInfo.PossibleValues.Any()) {
            foreach (string possibleValue in paramControlInfo.PossibleValues) {
               _ = bool.TryParse(possibleValue, out bool boolValue);
               translationKeys.Add(boolValue.ToString());
            }
         }
         else {
            translationKeys.Add(true.ToString());
            translationKeys.Add(false.ToString());
         }
      }
      else {
         foreach (string possibleValue in paramControlInfo.PossibleValues) {
            string translationKey = metaParameter.Name + "\u007F" + possibleValue;
            translationKeys.Add(translationKey);
         }
      }

      List<TranslationEntryViewModel> translationEntries = new(translationKeys.Count);
      foreach (string tableKey in translationKeys) {
         translationEntries.Add(new(tableKey, Translation));
      }
      CollectionsUtil.SetItems(TranslationEntries, translationEntries);

      OnPropertyChanged(TranslationEntriesPropertyName);
   }

   public void Write(DataModel.Translation translation)
   {
      foreach (var translationEntry in TranslationEntries) {
         // An empty label deletes the key, so it is left absent rather than stored blank.
         if (string.IsNullOrEmpty(translationEntry.Label)) {
            translation.Entries.Remove(translationEntry.Key);
         }
         else {
            translation.Entries[translationEntry.Key] = translationEntry.Label;
         }
      }
   }

   #endregion
   #region Flip Flags

   public const string IsDirtyPropertyName = "IsDirty";
   private bool _isDirty;
   public bool IsDirty
   {
      // Also true while any entry is dirty; new entries always are, so this reads true after
      // SetTranslationEntries until MarkClean.
      get => _isDirty || TranslationEntries.Any(translationEntry => translationEntry.IsDirty);
      private set => SetProperty(ref _isDirty, value, IsDirtyPropertyName);
   }

   public const string IsValidPropertyName = "IsValid";
   private void RaiseIsValidChanged()
   {
      OnPropertyChanged(IsValidPropertyName);
   }

   #endregion

   #region IsValid

   public virtual bool IsValid => true;

   public void MarkClean()
   {
      // Entries are cleaned first, because the getter still reports dirty while any entry is.
      foreach (TranslationEntryViewModel translationEntry in TranslationEntries) {
         translationEntry.MarkClean();
      }
      IsDirty = false;
   }
   public void MarkDirty() => IsDirty = true;

   #endregion

   #region CollectionChanged and PropertyChanged Event Handlers

   private void TranslationEntries_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
   {
      // Only Add and Remove attach or detach entry handlers, and removed entries are cleaned up;
      // every change of any action marks dirty and raises IsValid.
      switch (e.Action) {
         case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
            foreach (TranslationEntryViewModel tableEntry in e.NewItems!)
               tableEntry.PropertyChanged += TranslationEntryViewModel_PropertyChanged;
            break;

         case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
            foreach (TranslationEntryViewModel tableEntry in e.OldItems!) {
               tableEntry.PropertyChanged -= TranslationEntryViewModel_PropertyChanged;
               tableEntry.Cleanup();
            }
            break;
      }
      MarkDirty();
      RaiseIsValidChanged();
   }

   private void TranslationEntryViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
   {
      // Bubble up some property changes from children.
      // Propagate IsDirty or IsValid changes to the collection object.
      switch (e.PropertyName) {
         case TranslationEntryViewModel.IsValidPropertyName:
            RaiseIsValidChanged();
            break;

         case TranslationEntryViewModel.IsDirtyPropertyName:
            // Raised without touching the own flag; listeners re-read the combined getter.
            OnPropertyChanged(IsDirtyPropertyName);
            break;
      }
   }

   #endregion
}
