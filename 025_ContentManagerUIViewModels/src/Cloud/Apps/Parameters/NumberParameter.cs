/*
 * Models a numeric parameter with an optional minimum, maximum, step (multipleOf) and display
 * format, all read from a definition JSON object. ValidateDefinition resets these settings and
 * reads them again. It reports each bad field and each inconsistent combination without stopping.
 * The parsed settings drive DefinitionPropertyCount, the schema keys and ValidateValue's checks on
 * a default, so the definition must be validated first. CreateJson writes the same keys back and
 * leaves out unset ones; ValueFromValueViewModel turns the stored string into a decimal.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using Infragistics.Undo;
using ZalvaTro.Base;
using static Logging;
using Util = ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class NumberParameter : ParameterBase
    {
        /// <summary>
        /// JSON keys used both for reading the definition and for the schema and NumberObject
        /// output.
        /// </summary>
        private const string DomainMaximum = "maximum";
        private const string DomainMinimum = "minimum";
        private const string DomainMultipleOf = "multipleOf";
        private const string DomainFormat = "format";
        
        private decimal? _maxValue;
        private decimal? _minValue;
        private decimal? _multipleOf;
        /// <summary>
        /// textbox is the plain format; any other member is written out as the Format string.
        /// </summary>
        private NumberControlFormat _numberFormat;

        public NumberParameter(UndoManager undoManager) : base(undoManager)
        {
        }

        public override bool SupportsDefinition => true;

        public override int DefinitionPropertyCount
        {
            get
            {
                // Starts from the base count and adds one per set limit, e.g. a minimum and a
                // maximum with no step give 3.
                var i = base.DefinitionPropertyCount;
                if (MaxValue.HasValue)
                {
                    i++;
                }
                if (MinValue.HasValue)
                {
                    i++;
                }
                if (MultipleOf.HasValue)
                {
                    i++;
                }
                return i;
            }
        }

        /// <summary>
        /// Replaces the "string" type the base class would write into the schema.
        /// </summary>
        protected override string Type => "number";

        public decimal? MaxValue
        {
            get => _maxValue;
            private set => Set(ref _maxValue, value);
        }

        public decimal? MinValue
        {
            get => _minValue;
            private set => Set(ref _minValue, value);
        }

        public decimal? MultipleOf
        {
            get => _multipleOf;
            private set => Set(ref _multipleOf, value);
        }

        public NumberControlFormat NumberFormat
        {
            get => _numberFormat;
            private set => Set(ref _numberFormat, value);
        }

        /// <summary>
        /// textbox writes no format key; any other member writes its enum name.
        /// </summary>
        public override string Format => NumberFormat != NumberControlFormat.textbox ? NumberFormat.ToString() : null;

        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new NumberParameterEditorViewModel(viewModel);

        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // Every setting goes back to its default before parsing, so keys removed from the
            // definition stop applying.
            MaxValue = MinValue = MultipleOf = null;
            NumberFormat = NumberControlFormat.textbox;

            // Unlike dropdown and media parameters, an empty definition is valid and leaves the
            // number unconstrained.
            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                DeserializeAndApplyJson(value);
            }
        }

        public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            base.AddJsonSchemaProperties(properties);
            if (MaxValue.HasValue)
            {
                // Only limits that are set become schema keys; with none, only type and possibly
                // format are written.
                properties.Add(DomainMaximum, MaxValue.Value);
            }

            if (MinValue.HasValue)
            {
                properties.Add(DomainMinimum, MinValue.Value);
            }

            if (MultipleOf.HasValue)
            {
                properties.Add(DomainMultipleOf, MultipleOf.Value);
            }
        }

        public override void ValidateValue(ParameterValueViewModel value)
        {
            // assign to a decimal to check that this is a number
            if (NumberFormat == NumberControlFormat.textbox)
            {
                // In textbox format a default is optional, but a non-blank one must parse.
                if (!string.IsNullOrWhiteSpace(value.Value) && !TryParseDecimal(value.Value, out _))
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
                }
            }
            else if (string.IsNullOrWhiteSpace(value.Value))
            {
                // Every other format requires a default.
                value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultRequired));
            }
            else if (!TryParseDecimal(value.Value, out _))
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValue, value.Value));
            }

            // only check the limits if the value is Valid and it was successfully parsed
            if (value.IsValid && !string.IsNullOrWhiteSpace(value.Value) &&
                TryParseDecimal(value.Value, out var newValue))
            {
                // A missing limit falls back to the decimal extreme, so with only a maximum of 10,
                // "11" is out of range and "-1000000" passes.
                var minValue = MinValue.GetValueOrDefault(decimal.MinValue);
                var maxValue = MaxValue.GetValueOrDefault(decimal.MaxValue);
                // Bounds are inclusive: with minimum 1 and maximum 5, "5" passes and "7" fails.
                if (newValue > maxValue || newValue < minValue)
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultOutOfRange));
                }
            }

            // ensure value is a multipleOf
            if (MultipleOf.HasValue && MultipleOf.Value != decimal.Zero && TryParseDecimal(value.Value, out var number))
            {
                // Keeps the fractional part of value/step, e.g. 7.5/2.5 = 3 remainder 0 passes,
                // 7/2.5 = 2.8 fails. It is measured from zero, not from the minimum; a step of 0
                // is not checked.
                var multipleOfsFromMinimum = decimal.Divide(number, MultipleOf.Value) % decimal.One;
                if (multipleOfsFromMinimum != decimal.Zero)
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.DefaultInconsistentWithMultiplier));
                }
            }
        }

        public override object ValueFromValueViewModel(ParameterValueViewModel value)
        {
            if (value.Value == null)
            {
                throw new ArgumentException(nameof(value));
            }
            // Text that does not parse leaves number at 0, and that 0 is returned.
            TryParseDecimal(value.Value, out var number);
            return number;
        }

        protected override Visibility.VisibilityExpression CreateVisibilityExpression() => new NumberVisibilityExpression(UndoManager);

        private void DeserializeAndApplyJson(ParameterValueViewModel value)
        {
            try
            {
                // Each key below is optional. A present key that fails to parse adds a message
                // naming the key and its text, and its setting stays at the default set in
                // ValidateDefinition.
                var properties = Util.JsonUtil.DeserializeJson(value.Value);
                if (properties.TryGetValue(DomainFormat, out var formatString))
                {
                    // Enum.TryParse matches member names case-sensitively and also accepts numeric
                    // text.
                    if (Enum.TryParse<NumberControlFormat>(formatString, out var numberControlFormat))
                    {
                        NumberFormat = numberControlFormat;
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, DomainFormat, formatString));
                    }
                }

                if (properties.TryGetValue(DomainMinimum, out var minValueString))
                {
                    if (TryParseDecimal(minValueString, out var minValue))
                    {
                        MinValue = minValue;
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, DomainMinimum, minValueString));
                    }
                }

                if (properties.TryGetValue(DomainMaximum, out var maxValueString))
                {
                    if (TryParseDecimal(maxValueString, out var maxValue))
                    {
                        MaxValue = maxValue;
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, DomainMaximum, maxValueString));
                    }
                }

                if (properties.TryGetValue(DomainMultipleOf, out var multipleOfString))
                {
                    if (TryParseDecimal(multipleOfString, out var multipleOf))
                    {
                        MultipleOf = multipleOf;
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, DomainMultipleOf, multipleOfString));
                    }
                }

                // The cross-checks need both bounds, e.g. minimum 10 with maximum 2 reports
                // IncorrectMinMax.
                if (MinValue.HasValue && MaxValue.HasValue)
                {
                    if (MinValue > MaxValue)
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.IncorrectMinMax));
                    }

                    // A step larger than maximum minus minimum is rejected, e.g. minimum 0,
                    // maximum 10 and multipleOf 20 report IncorrectMultiplier.
                    if (MultipleOf.HasValue && MultipleOf > MaxValue - MinValue)
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.IncorrectMultiplier));
                    }
                }
            }
            catch (Exception ex)
            {
                // The raw definition text is logged at debug level before the generic InvalidJson
                // message is added.
                Logger.Debug($"Invalid definition JSON for number parameter: \"{value.Value}\"", ex);
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
            }
        }

        internal static string CreateJson(decimal? maxValue, decimal? minValue, decimal? multipleOf, NumberControlFormat numberFormat)
        {
            // With no limits and the plain textbox format there is nothing to store, so an empty
            // string is returned.
            if (!(maxValue.HasValue || minValue.HasValue || multipleOf.HasValue || (numberFormat != NumberControlFormat.textbox)))
            {
                return string.Empty;
            }
            // textbox is written as null so WhenWritingNull omits it, e.g. a maximum of 10 with
            // nothing else yields only a "maximum" key.
            var numberObject = new NumberObject
            {
                MaxValue = maxValue,
                MinValue = minValue,
                MultipleOf = multipleOf,
                NumberFormat = numberFormat != NumberControlFormat.textbox ? numberFormat : null,
            };

            return Util.JsonUtil.PrettyPrint(numberObject);
        }

        /// <summary>
        /// Serialization shape for definition JSON, written in the order format, minimum, maximum,
        /// multipleOf; null properties are left out.
        /// </summary>
        private class NumberObject
        {
            [JsonPropertyName(DomainFormat)]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public NumberControlFormat? NumberFormat { get; set; }

            [JsonPropertyName(DomainMinimum)]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public decimal? MinValue { get; set; }

            [JsonPropertyName(DomainMaximum)]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public decimal? MaxValue { get; set; }

            [JsonPropertyName(DomainMultipleOf)]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public decimal? MultipleOf { get; set; }
        }        
    }
}
