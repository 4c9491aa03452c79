/*
 * Classifies the differences between two serialized cloud app states as minor or major changes.
 * The public Compare needs PreviousState set first. It runs a chain of private Compare overloads:
 * app-level text fields, then groups matched by id, then parameters matched by id or by name, then
 * deletions. Each overload returns a set of PropertyUpdateAction flags that is merged into one
 * result set. The public method then reduces that set to null, true or false.
 */
using ZalvaTro.Contracts;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
  using System;
  using System.Collections.Generic;
  using ContentManager.DataModel;
  using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
  using ContentManager.UI.ViewModels.Cloud.Apps.Serialization;
  using ContentManager.Util;

  /// <summary>
  /// Compares a <see cref="CloudAppJson"/> against another to detect minor and major changes.
  /// </summary>
  public class CloudAppComparer
  {
    /// <summary>
    /// Every text comparison in this class uses this case-sensitive, culture-aware mode, except the
    /// group id check in the tuple overload.
    /// </summary>
    private const StringComparison TextComparison = StringComparison.CurrentCulture;

    /// <summary>
    /// Gets or sets the previous state serialized as a JSON object.
    /// </summary>
    public CloudAppJson? PreviousState { get; set; }

    /// <summary>
    /// Compares the current state with the <see cref="PreviousState"/> serialized
    /// from a previously known position.
    /// </summary>
    public bool? Compare(CloudAppJson currentState)
    {
      // Without a previous state nothing can be compared, so the result is false, the same value
      // returned for a major change.
      if (PreviousState == null) return false;

      var result = Compare(PreviousState, currentState);
      // Null means no difference was found. True means only minor actions appeared. False means at
      // least one of the four major actions listed below appeared.
      if (result.Count == 0) return null;

      return result.Contains(PropertyUpdateAction.NameChanged) == false &&
             result.Contains(PropertyUpdateAction.TypeChangedMajor) == false &&
             result.Contains(PropertyUpdateAction.RequiredChanged) == false &&
             result.Contains(PropertyUpdateAction.DefinitionChangedMajor) == false;
    }

    /// <summary>
    /// Builds the full change set. Because it is a HashSet, each action appears at most once
    /// however many items trigger it.
    /// </summary>
    private static HashSet<PropertyUpdateAction> Compare(CloudAppJson previous, CloudAppJson current)
    {
      var changes = new HashSet<PropertyUpdateAction>();

      if (
        string.Equals(previous.Name, current.Name, TextComparison) == false ||
        string.Equals(previous.Description, current.Description, TextComparison) == false ||
        string.Equals(previous.AuthorNotes, current.AuthorNotes, TextComparison) == false ||
        string.Equals(previous.ThumbnailUrl, current.ThumbnailUrl, TextComparison) == false ||
        string.Equals(previous.ConditionText, current.ConditionText, TextComparison) == false
      )
      {
        // Any edit to these five app-level texts counts as one ValueChanged.
        Add(changes, PropertyUpdateAction.ValueChanged);
      }

      // Groups
      foreach (var entry in current.GroupsCache.Values)
      {
        var group = entry.Item1;
        var groupIndex = entry.Item2;

        if (previous.GroupsCache.TryGetValue(group.Id, out var previousGroup))
        {
          // Item2 is the group's position. Moving group X from index 0 to index 2 adds
          // GroupReordered, and its Title and Description are still compared.
          if (groupIndex != previousGroup.Item2) Add(changes, PropertyUpdateAction.GroupReordered);
          AddRange(changes, Compare(previousGroup.Item1, group));
        }
        else
        {
          Add(changes, PropertyUpdateAction.GroupCreated);
        }
      }

      // Parameters
      foreach (var entry in current.ParametersCache.Values)
      {
        var parameter = entry.Item1;

        // A parameter is matched first by id. If the id is new but the name already existed, the
        // parameter counts as the same one with a new id, so it is compared rather than reported
        // as created.
        if (previous.ParametersCache.TryGetValue(parameter.Id, out var previousParameter))
        {
          AddRange(changes, Compare(previousParameter, entry));
        }
        else
        {
          if (
            string.IsNullOrWhiteSpace(parameter.Name) == false &&
            previous.ParametersNameCache.TryGetValue(parameter.Name, out var oldParameterId)
          )
          {
            var previousVal = previous.ParametersCache[oldParameterId];
            AddRange(changes, Compare(previousVal, entry));
          }
          else
          {
            Add(changes, PropertyUpdateAction.Created);
            // A brand-new required parameter is also reported as RequiredChanged, which makes the
            // overall result major.
            if (parameter.IsRequired) Add(changes, PropertyUpdateAction.RequiredChanged);
          }
        }
      }

      // Deletions
      foreach (var group in previous.Groups)
      {
        // Deletions are found by walking the previous groups. A parameter counts as deleted only
        // if it sat in one of the previous state's groups and its id is absent from the current
        // cache.
        if (current.GroupsCache.ContainsKey(group.Id) == false) Add(changes, PropertyUpdateAction.GroupDeleted);

        foreach (var parameter in group.Parameters)
        {
          if (current.ParametersCache.ContainsKey(parameter.Id) == false) Add(changes, PropertyUpdateAction.Deleted);
        }
      }

      return changes;
    }

    /// <summary>
    /// Only a group's Title, Description and OnOffToggle are checked. Any difference among them
    /// yields ValueChanged.
    /// </summary>
    private static HashSet<PropertyUpdateAction> Compare(GroupJson previous, GroupJson current)
    {
      var changes = new HashSet<PropertyUpdateAction>();

      if (
        string.Equals(previous.Title, current.Title, TextComparison) == false ||
        string.Equals(previous.Description, current.Description, TextComparison) == false ||
        previous.OnOffToggle != current.OnOffToggle
      )
      {
        Add(changes, PropertyUpdateAction.ValueChanged);
      }

      return changes;
    }

    /// <summary>
    /// Each tuple holds the parameter, its owning group and its index. Moving the parameter to
    /// another group or to another index adds Reordered, and then the parameter itself is compared.
    /// </summary>
    private static HashSet<PropertyUpdateAction> Compare(
      (ParameterJson, GroupJson, int) previous,
      (ParameterJson, GroupJson, int) current
    )
    {
      var changes = new HashSet<PropertyUpdateAction>();

      // This group id check uses the default string equality instead of TextComparison.
      if (
        string.Equals(current.Item2.Id, previous.Item2.Id) == false ||
        current.Item3 != previous.Item3
      )
      {
        Add(changes, PropertyUpdateAction.Reordered);
      }

      AddRange(changes, Compare(previous.Item1, current.Item1));
      return changes;
    }

    private static HashSet<PropertyUpdateAction> Compare(ParameterJson previous, ParameterJson current)
    {
      var changes = new HashSet<PropertyUpdateAction>();

      if (
        string.Equals(previous.Title, current.Title, TextComparison) == false ||
        string.Equals(previous.Description, current.Description, TextComparison) == false ||
        string.Equals(previous.VisibilityExpression, current.VisibilityExpression, TextComparison) == false
      )
      {
        Add(changes, PropertyUpdateAction.ValueChanged);
      }

      if (string.Equals(previous.Name, current.Name, TextComparison) == false)
      {
        Add(changes, PropertyUpdateAction.NameChanged);
      }

      if (previous.IsRequired != current.IsRequired)
      {
        // Turning IsRequired on gives RequiredChanged, which is major. Turning it off gives
        // RequiredRemoved, which is not major.
        Add(changes, current.IsRequired ? PropertyUpdateAction.RequiredChanged : PropertyUpdateAction.RequiredRemoved);
      }

      if (string.Equals(previous.DefaultValue, current.DefaultValue, TextComparison) == false)
      {
        Add(changes, PropertyUpdateAction.DefaultValueChanged);
      }

      // A type change is classified by the type overload, and the definition is then not compared.
      // With the same type, the definition is checked next.
      if (previous.ParameterType != current.ParameterType)
      {
        Add(changes, Compare(previous.ParameterType, current.ParameterType));
      }
      else if (
        string.Equals(previous.Definition, current.Definition, TextComparison) == false &&
        JsonUtil.DeepEquals(previous.Definition, current.Definition) == false
      )
      {
        Add(changes, Compare(previous.Parameter, current.Parameter));
      }

      return changes;
    }

    /// <summary>
    /// Maps a type transition to TypeChanged (minor) or TypeChangedMajor. The first matching rule
    /// decides the result.
    /// </summary>
    private static PropertyUpdateAction Compare(PublishParameterType previous, PublishParameterType current)
    {
      // Changing to Unknown is minor whatever the old type was.
      if (current == PublishParameterType.Unknown || current == PublishParameterType.Unknown)
        return PropertyUpdateAction.TypeChanged;

      if (
        previous == PublishParameterType.Unknown &&
        current == PublishParameterType.Unknown
      )
      {
        return PropertyUpdateAction.TypeChanged;
      }

      // Every pair not handled above is major.
      if (previous is PublishParameterType.Number or PublishParameterType.Number)
      {
        if (current is PublishParameterType.Number or PublishParameterType.Number)
          return PropertyUpdateAction.TypeChanged;
      }

      return PropertyUpdateAction.TypeChangedMajor;
    }

    /// <summary>
    /// Starts from minor DefinitionChanged. For parameters that flag every definition change as
    /// major, it is always major. Otherwise more definition properties stay minor (3 to 4) and
    /// fewer become major (3 to 2). Equal counts become major only when both value sets exist and
    /// hold different members.
    /// </summary>
    private static PropertyUpdateAction Compare(IAppParameter previous, IAppParameter current)
    {
      var action = PropertyUpdateAction.DefinitionChanged;

      if (current.DefinitionChangeIsAlwaysMajor)
      {
        action = PropertyUpdateAction.DefinitionChangedMajor;
      }
      else
      {
        var previousDefCount = previous.DefinitionPropertyCount;
        var newDefCount = current.DefinitionPropertyCount;

        if (newDefCount > previousDefCount)
        {
          action = PropertyUpdateAction.DefinitionChanged;
        }
        else if (newDefCount < previousDefCount)
        {
          action = PropertyUpdateAction.DefinitionChangedMajor;
        }
        else
        {
          var previousDefinitions = previous.DefinitionValues;
          var newDefinitions = current.DefinitionValues;


          if (newDefinitions != null && previousDefinitions != null)
          {
            var setsAreEqual = newDefinitions.SetEquals(previousDefinitions);
            if (setsAreEqual == false)
            {
              action = PropertyUpdateAction.DefinitionChangedMajor;
            }
          }
        }
      }

      // Regex checks can only upgrade a minor result. Adding a pattern where none existed, or
      // changing one non-blank pattern to another, is major. Removing a pattern leaves the result
      // minor.
      if (action != PropertyUpdateAction.DefinitionChangedMajor)
      {
        if (previous is StringParameter previousString)
        {
          if (current is StringParameter updatedString)
          {
            if (
              string.IsNullOrWhiteSpace(previousString.RegularExpression) &&
              string.IsNullOrWhiteSpace(updatedString.RegularExpression) == false
            )
            {
              action = PropertyUpdateAction.DefinitionChangedMajor;
            }
            else if (
              string.IsNullOrWhiteSpace(previousString.RegularExpression) == false &&
              string.IsNullOrWhiteSpace(updatedString.RegularExpression) == false &&
              string.Equals(previousString.RegularExpression, updatedString.RegularExpression, TextComparison) ==
              false
            )
            {
              action = PropertyUpdateAction.DefinitionChangedMajor;
            }
          }
        }
      }

      return action;
    }

    /// <summary>
    /// Duplicate actions are ignored by the set.
    /// </summary>
    private static void Add(ISet<PropertyUpdateAction> changes, PropertyUpdateAction action)
    {
      changes.Add(action);
    }

    /// <summary>
    /// Merges an overload's result into the caller's set. The set keeps one entry per action.
    /// </summary>
    private static void AddRange(ISet<PropertyUpdateAction> changes, IEnumerable<PropertyUpdateAction> range)
    {
      foreach (var action in range)
      {
        changes.Add(action);
      }
    }
  }
}
