using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using ContentManager.Util;

using ZalvaTro.Base;

using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    /// <summary>
    /// Parameter that is rendered as a select list.
    /// </summary>
    public class RadioButtonParameter : ParameterBase, IPossibleValuesProvider
    {
        #region [Constructors]

        /// <summary>
        /// Creates a new instance of <see cref="RadioButtonParameter"/>.
        /// </summary>
        /// <param name="undoManager">UndoManager that is responsible for this parameter.</param>
        public RadioButtonParameter(UndoManager undoManager)
            : base(undoManager)
        {
            PossibleValues = new ObservableCollectionExtendedWithUndo<PossibleValue>(undoManager);
        }

        #endregion [Constructors]

        #region [Properties]

        /// <summary>
        /// Gets whether this parameter supports definitions.
        /// </summary>
        public override bool SupportsDefinition => true;

        /// <summary>
        /// Gets the number of properties that this parameter contains
        /// to be included in a backup.
        /// </summary>
        /// <returns>Number of properties.</returns>
        public override int DefinitionPropertyCount => base.DefinitionPropertyCount + PossibleValues.Count;

        /// <summary>
        /// Gets the format for this parameter.
        /// </summary>
        /// <remarks>
        /// Typically values include various multi-line text input formats.
        /// </remarks>
        public override string Format => "cloud-radio";

        /// <summary>
        /// Gets the set of definition values.
        /// </summary>
        /// <returns>Definition values.</returns>
        public override ISet<string> DefinitionValues => new HashSet<string>(PossibleValues.Select(x => x.Value));

        /// <summary>
        /// Gets the possible values of this parameter.
        /// </summary>
        public IList<PossibleValue> PossibleValues { get; }

        #endregion [Properties]

        #region [Methods]

        /// <summary>
        /// Creates an editor view model for the specified view model.
        /// </summary>
        /// <param name="viewModel">Parameter view model to create editor for.</param>
        /// <returns>Parameter editor view model.</returns>
        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel)
        {
            return new RadioButtonParameterEditorViewModel(viewModel);
        }

        /// <summary>
        /// Validates the definition, adding validation messages if validation fails.
        /// </summary>
        /// <param name="value">Definition value to validate.</param>
        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Cleared before parsing so a failed or empty definition leaves no options from the
            // previous definition behind; ValidateValue then rejects every value.
            PossibleValues.Clear();

            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                try
                {
                    // Only the "possibleValues" property is read; any other properties in the
                    // definition JSON are ignored here.
                    var possibleValuesJson = JsonUtil.GetPropertyValue(value.Value, "possibleValues");

                    if (!string.IsNullOrWhiteSpace(possibleValuesJson))
                    {
                        // An empty JSON array deserializes to an empty list rather than null, so
                        // both cases reach the EmptyArray message below.
                        var possibleValues = JsonSerializer.Deserialize<List<PossibleValue>>(possibleValuesJson);

                        if (possibleValues != null && possibleValues.Count > 0)
                        {
                            ProcessAndValidatePossibleValues(value, possibleValues);
                        }
                        else
                        {
                            value.AddMessage(ValidationMessages.Get(ValidationMessage.EmptyArray, "possibleValues"));
                        }
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, "possibleValues"));
                    }
                }
                catch
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
                }
            }
            else
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefinitionRequired));
            }
        }

        /// <summary>
        /// Adds JSON Schema properties.
        /// </summary>
        /// <param name="properties">Dictionary to add properties to.</param>
        public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            base.AddJsonSchemaProperties(properties);

            // Options without a usable label take their value as the label, e.g. { value: "red" }
            // is emitted with label "red". This writes back into the stored options, so it
            // persists after the call.
            foreach (var possibleValue in PossibleValues)
            {
                possibleValue.Label = (possibleValue.Label).AsNullIfWhiteSpace() ?? possibleValue.Value;
            }

            // A plain list copy is handed to the schema, so the undo-aware collection itself is
            // not placed in the dictionary.
            var possibleValuesList = new List<PossibleValue>(PossibleValues);
            properties.Add("options", possibleValuesList);
        }

        /// <summary>
        /// Validates the specified parameter value, adding a message if it does not contain a valid value.
        /// </summary>
        /// <param name="value">Parameter value to validate.</param>
        public override void ValidateValue(ParameterValueViewModel value)
        {
            if (string.IsNullOrWhiteSpace(value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
            }
            else if (PossibleValues.All(x => x.Value != value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
            }
        }

        /// <summary>
        /// Creates a visibility exception.
        /// </summary>
        /// <returns>Visibility expression.</returns>
        protected override VisibilityExpression CreateVisibilityExpression()
        {
            return new ItemsVisibilityExpression(UndoManager, this);
        }

        private void ProcessAndValidatePossibleValues(ParameterValueViewModel value, IEnumerable<PossibleValue> possibleValues)
        {
            // One-based so messages read as "item 1", "item 2" to the user.
            var possibleValueIndex = 1;

            foreach (var possibleValue in possibleValues)
            {
                if (string.IsNullOrWhiteSpace(possibleValue.Value))
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.ItemMissingJsonProperty, possibleValueIndex, "value"));
                }

                // Items missing a value are still added so the list keeps every entry and the
                // indexes in messages match the JSON order.
                PossibleValues.Add(possibleValue);
                possibleValueIndex++;
            }
        }

        #endregion [Methods]
    }
}
