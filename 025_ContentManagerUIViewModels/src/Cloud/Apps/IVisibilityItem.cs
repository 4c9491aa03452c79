using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
	/// <summary>
	/// This interface defines properties and methods for objects that are used to validate and manage
	/// the visibility targets of app parameters.
	/// </summary>
	public interface IVisibilityItem
	{
		/// <summary>
		/// Returns the targets the make up the visibility definition item. This includes a target of
		/// just a single value and targets that reference something outside of a single value (i.e. accessible column names).
		/// </summary>
		string[]? Targets { get; set; }

		/// <summary>
		/// Does this visibility item instance represent a negated item.
		/// </summary>
		bool IsNegationItem { get; }

		/// <summary>
		/// Validates with respect to a single value parameter and parameter values within a parameter with a 
		/// column table.
		/// </summary>
		/// <param name="value"></param>
		void Validate(ParameterValueViewModel value);

		/// <summary>
		/// Each visibility item has a single schema source property added to the given dictionary.
		/// </summary>
		/// <param name="properties"></param>
		void AddJsonSchemaSourceProperties(IDictionary<string, object?> properties);
	}
}
