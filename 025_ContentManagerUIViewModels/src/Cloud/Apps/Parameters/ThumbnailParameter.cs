/*
 * Thumbnail picker parameter whose definition is JSON holding an options array. ValidateDefinition
 * parses that array into the undo-aware Options collection and records messages for missing, empty
 * or malformed data. The resulting options then drive value validation, schema output and the
 * DefinitionValues set. CreateJson does the reverse and wraps options in a root object under the
 * same property name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;

using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;

using Infragistics.Undo;

using static ContentManager.Util.JsonUtil;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
	public class ThumbnailParameter : ParameterBase
	{
		public ThumbnailParameter(UndoManager undoManager)
			: base(undoManager)
		{
			Options = new ObservableCollectionExtendedWithUndo<ThumbnailOption>(undoManager);
		}

		private const string DomainOptions = "options";

		public override bool SupportsDefinition => true;

		internal ObservableCollectionExtendedWithUndo<ThumbnailOption> Options { get; }

		public override string Format => "cloud-thumbnail-picker";

		/// <summary>
		/// Each option counts as one extra definition property on top of the base count.
		/// </summary>
		public override int DefinitionPropertyCount => base.DefinitionPropertyCount + Options.Count;

		/// <summary>
		/// Options with duplicate values collapse to one entry in the set.
		/// </summary>
		public override ISet<string> DefinitionValues => Options.Select(x => x.Value).ToHashSet();

		public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel)
			=> new ThumbnailParameterEditorViewModel(viewModel);

		public override void ValidateDefinition(ParameterValueViewModel value)
		{
			if (value is null)
			{
				throw new ArgumentNullException(nameof(value));
			}
			// Clearing first means every failure path leaves no options alongside its message; for
			// example, an empty array yields EmptyArray and zero options.
			Options.Clear();

			if (!string.IsNullOrWhiteSpace(value.Value))
			{
				try
				{
					var json = GetPropertyValue(value.Value, DomainOptions);
					if (!string.IsNullOrWhiteSpace(json))
					{
						var jsonOptions = JsonSerializer.Deserialize<List<ThumbnailOption>>(json);
						if (jsonOptions?.Count > 0)
						{
							ProcessAndValidateDefinitions(value, jsonOptions);
						}
						else
						{
							value.AddMessage(ValidationMessages.Get(ValidationMessage.EmptyArray, DomainOptions));
						}
					}
					else
					{
						value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, DomainOptions));
					}
				}
				catch
				{
					// Any exception from reading or deserializing, such as a field of an
					// unexpected type, is reported as invalid JSON.
					value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
				}
			}
			else
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.DefinitionRequired));
			}
		}

		/// <summary>
		/// Faulty options are still added, so messages and options coexist, and a blank label is
		/// replaced by the option's value.
		/// </summary>
		private void ProcessAndValidateDefinitions(ParameterValueViewModel value, IReadOnlyCollection<ThumbnailOption> rawOptions)
		{
			foreach (var o in rawOptions)
			{
				if (string.IsNullOrWhiteSpace(o.Value))
				{
					value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, "value"));
				}
				// && binds tighter than ||, so this flags options where Icon and Url are both
				// blank or both set; exactly one must be present.
				if (string.IsNullOrWhiteSpace(o.Icon) && string.IsNullOrWhiteSpace(o.Url) || (!string.IsNullOrWhiteSpace(o.Icon) && !string.IsNullOrWhiteSpace(o.Url)))
				{
					value.AddMessage(ValidationMessages.Get(ValidationMessage.ValueRequiredForOneOfTwoFields, "icon", "thumbnailUrl"));
				}
				if (string.IsNullOrWhiteSpace(o.Label))
				{
					o.Label = o.Value;
				}
			}
			Options.AddRange(rawOptions);
		}

		public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
		{
			base.AddJsonSchemaProperties(properties);

			// Append the options array using the custom object type.
			var jsonOptions = new List<ThumbnailOption>(Options);
			properties.Add(DomainOptions, jsonOptions);
		}

		/// <summary>
		/// A blank value gets a required message and stops there. Otherwise the value must equal
		/// some option's Value, case-sensitive, so with no options every non-blank value is
		/// invalid.
		/// </summary>
		public override void ValidateValue(ParameterValueViewModel value)
		{
			if (string.IsNullOrWhiteSpace(value.Value))
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
				return;
			}
			if (Options.All(x => x.Value != value.Value))
			{
				value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
			}
		}

		protected override VisibilityExpression CreateVisibilityExpression() => new ItemsVisibilityExpression(UndoManager, this);

		internal static string CreateJson(List<ThumbnailOption> options)
		{
			// No options give an empty string rather than an empty options array.
			if (options is null || options.Count == 0)
			{
				return string.Empty;
			}

			foreach (var o in options)
			{
				// This changes the labels on the caller's option objects in place.
				o.Label = o.Label.AsNullIfWhiteSpace();
			}
			var container = new ThumbnailObject { Options = options };

			return PrettyPrint(container);
		}

		/// <summary>
		/// Root object for json
		/// </summary>
		private class ThumbnailObject
		{
			/// <summary>
			/// Uses the same key that ValidateDefinition reads, so written JSON parses back.
			/// </summary>
			[JsonPropertyName(DomainOptions)]
			public List<ThumbnailOption> Options { get; set; }
		}
	}
}
