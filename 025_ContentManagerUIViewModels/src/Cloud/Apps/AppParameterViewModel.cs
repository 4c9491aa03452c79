using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
	/// <summary>
	/// JSON Schema keywords
	/// </summary>
	public static class JsonConstants
	{
		/// <summary>
		/// These strings are keys in the JSON schema the cloud reads, so changing one breaks
		/// compatibility with schemas already saved.
		/// </summary>
		public const string SchemaAuthorNotes = "authorNotes";
        public const string SchemaCustomTableName = "customTableName";
        /// <summary>
        /// Both the schema default and the column default use the key "default".
        /// </summary>
        public const string SchemaDefaultValue = "default";
		public const string SchemaDependencies = "dependencies";
		public const string SchemaDescription = "description";
		public const string SchemaDomain = "domain";
		public const string SchemaEnum = "enum";
		public const string SchemaFormat = "format";
		public const string SchemaFormatDate = "cloud-date";
		public const string SchemaFormatEmbeddedFont = "cloud-font";
		public const string SchemaFormatFontFormat = "cloud-font-format";
		public const string SchemaFormatExternalFontUrl = "cloud-font-external-url";
		public const string SchemaFormatIntegration = "cloud-if-connection-alias";
		public const string SchemaFormatMediaObject = "cloud-media-drive-object";
		public const string SchemaFormatPlaylist = "cloud-media-playlist";
		public const string SchemaFormatRadio = "cloud-radio";
		public const string SchemaFormatSelect = "cloud-select";
		public const string SchemaFormatTable = "cloud-data-table";
		public const string SchemaFormatTextArea = "cloud-textarea";
		public const string SchemaFormatThumbnail = "cloud-thumbnail-picker";
		public const string SchemaFormatTimespan = "timespan";
		public const string SchemaGroup = "group";
		public const string SchemaGroupOrder = "groupOrder";
		public const string SchemaGroups = "groups";
		public const string SchemaGroupToggle = "isGroupToggledOn";
		public const string SchemaHiddenProperties = "hiddenProperties";
		public const string SchemaId = "id";
		public const string SchemaMaximum = "maximum";
		public const string SchemaMaxLength = "maxLength";
		public const string SchemaMediaTypes = "cloudMediaTypes";
		public const string SchemaMinimum = "minimum";
		public const string SchemaMultipleOf = "multipleOf";
		public const string SchemaNot = "not";
		public const string SchemaOneOf = "oneOf";
		public const string SchemaOptions = "options";
		public const string SchemaOptionsIcon = "icon";
		public const string SchemaOptionsLabel = "label";
		/// <summary>
		/// Option thumbnails and the app thumbnail share the key "thumbnailUrl".
		/// </summary>
		public const string SchemaOptionsUrl = "thumbnailUrl";
		public const string SchemaOptionsValue = "value";
		public const string SchemaPattern = "pattern";
		public const string SchemaPlaceholder = "placeholder";
		public const string SchemaProperties = "properties";
		public const string SchemaRequired = "required";
		public const string SchemaSampleData = "sampleData";
		public const string SchemaThumbnailUrl = "thumbnailUrl";
		public const string SchemaTitle = "title";
		public const string SchemaType = "type";
		public const string SchemaTypeBoolean = "boolean";
		public const string SchemaTypeNumber = "number";
		public const string SchemaTypeObject = "object";
		public const string SchemaTypeString = "string";
		public const string SchemaUserId = "userId";
		public const string SchemaVersion = "version";

		/// <summary>
		/// Col constants name the properties of table column definitions, not schema properties.
		/// </summary>
		public const string ColDecimalPlaces = "decimalPlaces";
		public const string ColDefaultValue = "default";
		public const string ColDropdownIndex = "dropdownDefaultOptionIndex";
		public const string ColDropdownList = "values";
		public const string ColMaxCharLimit = "maxCharacterLimit";
		public const string ColMediaTypes = "mediaSupportedTypes";
		public const string ColName = "name";
		public const string ColType = "type";

		/// <summary>
		/// Vis constants are used inside visibility expressions; most repeat the schema keyword
		/// with the same text.
		/// </summary>
		public const string VisEnum = "enum";
		public const string VisMaximum = "maximum";
		public const string VisMinimum = "minimum";
		public const string VisPattern = "pattern";
		public const string VisTargets = "targets";
	}

	/// <summary>
	/// This interface defines the required properties and methods that an app parameter is required
	/// to implement. This abstracts the core information from the details of a parameter. Using this
	/// interface allows the App Config Editor with a loose coupling to the details of specific
	/// types of Parameters (which are constantly being added to).
	/// </summary>
	public interface IAppParameter
	{
		/// <summary>
		/// Does this parameter support a parameter definition.
		/// </summary>
		bool SupportsDefinition { get; }

		/// <summary>
		/// Does this parameter support visibility expressions.
		/// </summary>
		bool SupportsVisibilityExpression { get; }

		/// <summary>
		/// This parameter has either a definition that should be used to create the JSON Schema or
		/// uses a supporting typs that generages a custom JSON schema snippet.
		/// </summary>
		bool UseDefinitionForJsonSchema { get; }

		/// <summary>
		/// The validated visibility expression when the expression is valid.
		/// </summary>
		VisibilityExpression VisibilityExpr { get; }

		/// <summary>
		/// Used to determine if changing the definition is considered a major or minor change.
		/// </summary>
		bool DefinitionChangeIsAlwaysMajor { get; }

		/// <summary>
		/// A simple property that is used by the PropertyUpdateMessage to determine if the update
		/// is considered minor or major.
		/// </summary>
		int DefinitionPropertyCount { get; }

		/// <summary>
		/// Returns a set of all values for the items managed by the definition.
		/// </summary>
		ISet<string> DefinitionValues { get; }

		/// <summary>
		/// Create an editor view model for this parameter appropriate to the current underlying
		/// parameter control type.
		/// </summary>
		/// <param name="viewModel"></param>
		/// <returns></returns>
		IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel);

		/// <summary>
		/// Adds the schema for the parameter value to the given object, where the object's values
		/// will serve as the parameter's JSON schema
		/// </summary>
		/// <param name="properties">The object instance to contain the parameter schema</param>
		void AddJsonSchemaProperties(IDictionary<string, object> properties);

		/// <summary>
		/// Validate the parameter value to ensure that it is not null or empty, well formatted, falls
		/// within any min or max specifications, and that it is an allowed value when enumerated.
		/// </summary>
		/// <param name="value">The value that is being validated</param>
		void ValidateDefinition(ParameterValueViewModel value);

		/// <summary>
		/// Validates that the given parameter value's definition is correctly defintiied
		/// </summary>
		/// <param name="value">The generic parameter value to verify</param>
		void ValidateValue(ParameterValueViewModel value);

		/// <summary>
		/// Given a <see cref="ParameterValueViewModel"/>, retrieve the
		/// actual value of that view model.
		/// </summary>
		/// <param name="value">However, unfortunately, we must type-check the value, with the 'value.Type' property, to determine which property of
		/// the 'value' to retrieve. For example, this method could be retrieving a stright string value from 'StringValue' or a media object from
		/// 'MediaObjectValue'; the designated value is what is returned as a generic 'object?'.</param>
		/// <returns>A generic 'object?'. In actuality, this might be anything from a linear string to a complex custom class containing additional
		/// information, depending on the nature of the 'value'.</returns>
		object? ValueFromValueViewModel(ParameterValueViewModel value);

		/// <summary>
		/// Validate the parameter value to ensure that it conforms to the visibility expression
		/// and targets specifications.
		/// </summary>
		/// <param name="value">The value that is being validated</param>
		void ValidateVisibilityExpression(ParameterValueViewModel value);
	}
}
