using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
	/// <summary>
	/// Editor for a single parameter's definition and default value, tied to the ParameterViewModel
	/// it edits.
	/// </summary>
	public interface IParameterEditorViewModel
	{
		ParameterViewModel ViewModel { get; }
		bool HasCustomDefinition { get; }
		bool HasCustomDefaultValue { get; }
		bool HasJsonDefaultValue { get; } // This indicates that the 'Default Value' property exists in the JSON schema, not whether the user has explicitly defined a default value.
		/// <summary>
		/// Default value editor sizes as doubles, as WPF layout uses.
		/// </summary>
		double DefaultValueWidth { get; }
		double DefaultValueHeight { get; }
		void Cleanup();
	}
}
