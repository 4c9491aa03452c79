/*
 * Wraps a settings object so that its public, settable instance properties can be looked up, read,
 * written and listed by name through reflection. A separate set records which property names are
 * dirty. A property counts only if it has a public setter and lacks PropertySetIgnoreAttribute,
 * and both name lookups and the full listing apply that same filter. Names are marked dirty only
 * by SetDirty or AssignDirty, not by SetValue. DirtyState reports current values only for dirty
 * names that still resolve to an included property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ContentManager.DataModel;

/// <summary>
/// Marks a public property to be left out of name lookups and state snapshots.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PropertySetIgnoreAttribute : Attribute
{}


internal class PropertySet : IPropertySet
{
    private Type SettingsType => _settings.GetType();

    private readonly HashSet<string> _dirtyPropertyNames = new();
    private readonly object _settings;

    public PropertySet(object settings)
    {
        _settings = settings ?? throw new ArgumentNullException("settings");
    }

    public bool IsDirty()
    {
        return _dirtyPropertyNames.Any();
    }

    public bool IsDirty(string propertyName)
    {
        return _dirtyPropertyNames.Contains(propertyName);
    }

    public void SetDirty(string propertyName)
    {
        _dirtyPropertyNames.Add(propertyName);
    }

    public void Clean()
    {
        _dirtyPropertyNames.Clear();
    }

    private static BindingFlags PropertyBindingFlags => BindingFlags.Instance | BindingFlags.Public;

    public bool TryGetPropertyByName(string propertyName, out PropertyInfo result)
    {
        result = SettingsType.GetProperty(propertyName, PropertyBindingFlags);
        // A property that exists but is read-only or ignored is treated like a missing one, giving
        // false and a null result.
        if (result != null && !IsIncluded(result))
        {
            result = null;
        }
        return result != null;
    }

    public PropertyInfo PropertyByName(string propertyName)
    {
        var pi = SettingsType.GetProperty(propertyName, PropertyBindingFlags);
        if (pi == null)
        {
            throw new ArgumentException($"{SettingsType}: Unknown property name \"{propertyName}\".");
        }
        if (!IsIncluded(pi))
        {
            throw new ArgumentException($"{SettingsType}: Property \"{propertyName}\" is not accessible by name.");
        }
        return pi;
    }

    /// <summary>
    /// GetSetMethod() with no argument returns only a public setter, so properties with non-public
    /// setters are excluded.
    /// </summary>
    private static bool IsIncluded(PropertyInfo pi) =>
        pi.GetSetMethod() != null && !Attribute.IsDefined(pi, typeof(PropertySetIgnoreAttribute));

    public IEnumerable<string> DirtyPropertyNames()
    {
        // Returns a copy, so callers can enumerate it while the set keeps changing.
        return _dirtyPropertyNames.ToList();
    }

    private IEnumerable<PropertyInfo> AllProperties()
    {
        return SettingsType.GetProperties(PropertyBindingFlags).Where(pi => IsIncluded(pi)).ToList();
    }

    public IEnumerable<KeyValuePair<string, object>> State()
    {
        return AllProperties().Select((pi) => new KeyValuePair<string, object>(pi.Name, Value(pi))).ToList();
    }

    public IEnumerable<KeyValuePair<string, object>> DirtyState()
    {
        var result = new List<KeyValuePair<string, object>>();
        foreach (var dirtyPropName in _dirtyPropertyNames)
        {
            PropertyInfo pi;
            if (TryGetPropertyByName(dirtyPropName, out pi))
            {
                result.Add(new KeyValuePair<string, object>(dirtyPropName, Value(pi)));
            }
        }
        return result;
    }

    public object Value(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetValue(_settings);
    }

    public void SetValue(PropertyInfo propertyInfo, object value)
    {
        propertyInfo.SetValue(_settings, value);
    }

    public void AssignDirty(IEnumerable<string> sourceDirtyProps)
    {
        _dirtyPropertyNames.Clear();
        foreach (var p in sourceDirtyProps)
        {
            _dirtyPropertyNames.Add(p);
        }
    }
}
