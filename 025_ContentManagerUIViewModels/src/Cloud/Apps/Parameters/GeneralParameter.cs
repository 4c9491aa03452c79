/*
 * Parameter whose definition is free-form JSON that is also used for the schema itself. Validation
 * only checks that the definition is present and parses, and any definition change is reported as
 * major.
 */
using System;
using System.Text.Json;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class GeneralParameter : ParameterBase
    {
        public GeneralParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override bool SupportsDefinition => true;

        public override bool DefinitionChangeIsAlwaysMajor => true;

        public override bool UseDefinitionForJsonSchema => true;

        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                DeserializeAndApplyJson(value);
            }
            else
            {
                // A blank definition is an error, unlike number parameters, where it is allowed.
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefinitionRequired));
            }
        }

        private void DeserializeAndApplyJson(ParameterValueViewModel value)
        {
            try
            {
                // The parsed result is discarded; the call only serves to raise on malformed text,
                // which the catch turns into an InvalidJson message.
                JsonSerializer.Deserialize<object>(value.Value);
            }
            catch
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
            }
        }
    }
}
