/*
 * Property access by name through reflection, with dirty tracking. State yields name-value pairs
 * for all properties, DirtyState for dirty ones, and Clean resets the dirty flags.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ContentManager.DataModel {

	public interface IPropertySet {
		bool IsDirty();
		bool IsDirty(string propertyName);
		void Clean();
		bool TryGetPropertyByName(string propertyName, out PropertyInfo result);
		PropertyInfo PropertyByName(string propertyName);
		IEnumerable<KeyValuePair<string, object>> State();
		IEnumerable<KeyValuePair<string, object>> DirtyState();
		object Value(PropertyInfo propertyInfo);
		void SetValue(PropertyInfo propertyInfo, object value);
	}
}
