/*
 * Models a dropdown parameter whose allowed choices come from a definition JSON object holding a
 * "possibleValues" array of value/label items. ValidateDefinition parses that array and rebuilds
 * PossibleValues through the undo manager. It also records whether any item carries a label. That
 * flag then sets Format and decides whether AddJsonSchemaProperties writes a labelled "options"
 * list or a plain "enum" of values. ValidateValue checks a default against the parsed values, so
 * the definition must be validated first; CreateJson turns an edited list back into definition
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using ZalvaTro.Base;
using Infragistics.Undo;
using Util = ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class DropdownParameter : ParameterBase, IPossibleValuesProvider
    {
        /// <summary>
        /// Key shared by parsing in ValidateDefinition and by the serialized DropdownObject, so
        /// reading and writing use the same property name.
        /// </summary>
        internal const string DomainPossibleValues = "possibleValues";
        
        /// <summary>
        /// Becomes true during ValidateDefinition when at least one item has a non-blank label; it
        /// drives Format and the schema shape.
        /// </summary>
        private bool _possibleValuesHasDescriptions;

        public DropdownParameter(UndoManager undoManager) : base(undoManager)
        {
            // The collection is assigned once and afterwards only cleared and refilled, with
            // changes going through the undo manager.
            PossibleValues = new ObservableCollectionExtendedWithUndo<PossibleValue>(undoManager);
        }

        public override bool SupportsDefinition => true;

        /// <summary>
        /// One for the base property plus one per choice, e.g. three possible values give 4.
        /// </summary>
        public override int DefinitionPropertyCount => base.DefinitionPropertyCount + PossibleValues.Count;

        /// <summary>
        /// Null when no item has a label, so the base class writes no format key.
        /// </summary>
        public override string Format => PossibleValuesHasDescriptions ? "cloud-select" : null;

        /// <summary>
        /// A new set on every read; duplicate values collapse, so two items with value "a" give one
        /// entry.
        /// </summary>
        public override ISet<string> DefinitionValues => new HashSet<string>(PossibleValues.Select(x => x.Value));

        private bool PossibleValuesHasDescriptions
        {
            get => _possibleValuesHasDescriptions;
            set => Set(ref _possibleValuesHasDescriptions, value);
        }

        public IList<PossibleValue> PossibleValues { get; }

        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new DropdownParameterEditorViewModel(viewModel);

        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // State is reset before parsing so that any failure below leaves no choices and no
            // label flag from an earlier definition.
            PossibleValues.Clear();
            PossibleValuesHasDescriptions = false;

            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                try
                {
                    var possibleValuesJson = Util.JsonUtil.GetPropertyValue(value.Value, DomainPossibleValues);
                    if (!string.IsNullOrWhiteSpace(possibleValuesJson))
                    {
                        var possibleValues = JsonSerializer.Deserialize<List<PossibleValue>>(possibleValuesJson);
                        // A JSON null and an empty array both end up reporting EmptyArray.
                        if (possibleValues?.Count > 0)
                        {
                            ProcessAndValidatePossibleValues(value, possibleValues);
                        }
                        else
                        {
                            value.AddMessage(ValidationMessages.Get(ValidationMessage.EmptyArray, DomainPossibleValues));
                        }
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.MissingJsonProperty, DomainPossibleValues));
                    }
                }
                catch
                {
                    // Any exception from reading the property or deserializing becomes an
                    // InvalidJson message instead of propagating.
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
                }
            }
            else
            {
                // A blank definition is an error here, since there would be nothing to choose
                // from.
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefinitionRequired));
            }
        }

        public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            base.AddJsonSchemaProperties(properties);
            if (PossibleValuesHasDescriptions)
            {
                foreach (var value in PossibleValues)
                {
                    // Blank labels fall back to the value so every option has display text, e.g.
                    // an item with value "a" and no label gets label "a". This changes the stored
                    // items themselves.
                    value.Label = value.Label.AsNullIfWhiteSpace() ?? value.Value;
                }
                // A snapshot list holding the same item objects, taken at the time of the call.
                properties.Add("options", new List<PossibleValue>(PossibleValues));
            }
            else
            {
                // Without labels only the raw values are written; the Select is deferred and reads
                // PossibleValues when it is enumerated.
                properties.Add("enum", PossibleValues.Select(x => x.Value));
            }
        }

        public override void ValidateValue(ParameterValueViewModel value)
        {
            if (string.IsNullOrWhiteSpace(value.Value))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
            }
            else if (PossibleValues.All(x => x.Value != value.Value))
            {
                // Matching is exact, case-sensitive string equality. When there are no possible
                // values, every non-blank default fails.
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
            }
        }

        protected override Visibility.VisibilityExpression CreateVisibilityExpression() => new ItemsVisibilityExpression(UndoManager, this);

        private void ProcessAndValidatePossibleValues(ParameterValueViewModel value, IEnumerable<PossibleValue> possibleValues)
        {
            // One-based item position for messages, e.g. a blank value in the second array entry
            // reports item 2.
            var cntr = 1;
            foreach (var possibleValue in possibleValues)
            {
                // The OR accumulates, so a single labelled item is enough to switch the whole
                // parameter to labelled options.
                PossibleValuesHasDescriptions |= !string.IsNullOrWhiteSpace(possibleValue.Label);

                if (string.IsNullOrWhiteSpace(possibleValue.Value))
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.ItemMissingJsonProperty, cntr, "value"));
                }
                // Items with a blank value are still added after the message, so the list mirrors
                // the parsed array.
                PossibleValues.Add(possibleValue);
                ++cntr;
            }
        }

        internal static string CreateJson(List<PossibleValue> possibleValues)
        {
            if (possibleValues == null || possibleValues.Count == 0)
            {
                // An empty list yields no definition text rather than an empty array.
                return string.Empty;
            }
            foreach (var value in possibleValues)
            {
                // Blank labels become null so the WhenWritingNull rule on Label drops them from
                // the output; this mutates the caller's items.
                value.Label = value.Label.AsNullIfWhiteSpace();
            }
            return Util.JsonUtil.PrettyPrint(new DropdownObject { PossibleValues = possibleValues });

        }

        /// <summary>
        /// Wrapper that gives the serialized JSON its single "possibleValues" property.
        /// </summary>
        private class DropdownObject
        {
            [JsonPropertyName(DomainPossibleValues)]
            public List<PossibleValue> PossibleValues { get; set; }
        }
    }
}
