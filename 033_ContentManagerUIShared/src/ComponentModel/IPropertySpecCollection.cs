/*
 * Lets the type description provider read property specs and get or set their values by name.
 */
using System.Collections.Generic;

namespace ContentManager.UI.Shared.ComponentModel;

public interface IPropertySpecCollection
{
    IEnumerable<PropertySpec> PropertySpecs { get; }

    PropertySpec? PropertySpecByName(string name);

	object? GetValue(string propertyName);

	void SetValue(string propertyName, object? value);
};
