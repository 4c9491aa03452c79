namespace ContentManager.UI.ViewModels.Cloud.Apps
{
   /// <summary>
   /// Used when the App Config Editor IsMinorVersionUpdateEnabled property is false to determine whether
   /// and app property update is cosidered minor or major. 
   /// </summary>
   public enum PropertyUpdateAction
   {
      /// <summary>
      /// The members come in plain and Major pairs, where Major forces a major version update.
      /// </summary>
      GroupCreated, GroupDeleted, GroupReordered,
      Created, Deleted, Reordered,
      NameChanged,
      TypeChanged, TypeChangedMajor,
      RequiredChanged, RequiredRemoved,
      DefinitionChanged, DefinitionChangedMajor,
      DefaultValueChanged,
      ValueChanged,
   }

   public enum ParameterGroupType
   {
      None,
      ToggleOn,
      ToggleOff,
   }

   /// <summary>
   /// Names of validation errors; the parameter editors map them to user-facing text.
   /// </summary>
   public enum ValidationMessage
   {
      EmptyArray,
      InvalidJson,
      MissingJsonProperty,
      DefinitionRequired,
      InvalidValueWithTarget,
      DuplicateValue,
      NonEmptyArrayRequired,
      InvalidDropdownIndex,
      ValueZeroOrGreaterRequired,
      ValueGreaterThanZeroRequired,
      DefaultRequired,
      InvalidValue,
      NotAllowedInMediaParameter,
      DefaultOutOfRange,
      DefaultInconsistentWithMultiplier,
      IncorrectMinMax,
      IncorrectMultiplier,
      LongerThanMaxLength,
      NotConformingToRegex,
      OnlyOneVisItemAllowed,
      VisibilityNotSupported,
      TitleRequired,
      NameRequired,
      NameInvalid,
      DuplicateName,
      TargetSameAsSource,
      TargetNotInGroup,
      TargetIsHidden,
      TableNameNotInDefinition,
      TableInvalidValueWithTarget,
      TableInvalidValue,
      ValueRequiredForOneOfTwoFields,
      ItemMissingJsonProperty,
      CycleFound,
      InvalidTimeSpanFormat,
      /// <summary>
      /// Kept apart from InvalidTimeSpanFormat so table values and table definitions give different
      /// messages.
      /// </summary>
      TableInvalidTime, // This is for table data, because of the use of ValidateTime or ValidateTimeOfDay in the context of tables, its necessary to separate validation messages used in the table value instance from the table definition instance
		NameReservedKeyword,
		DuplicateColumnName
   }
}
