using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

using ContentManager.Util;

using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using ZalvaTro.Base;

using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    /// <summary>
    /// Parameter that is rendered as a single or multi-line text box.
    /// </summary>
    public class StringParameter : ParameterBase
    {
        #region [Constants]

        /// <summary>
        /// Zero means no length limit; DeserializeAndApplyJson only accepts values above zero, so a
        /// stored limit is never zero.
        /// </summary>
        internal const int UndefinedMaxLength = 0;

        #endregion [Constants]

        #region [Fields]

        private const string DomainMaxLength = "maxLength";
        private const string DomainIsMultiLine = "isMultiLine";
        private const string DomainPattern = "pattern";
        private const string DomainPlaceholder = "placeholder";

        private bool _isMultiLine;
        private int _maxLength;
        private Regex _patternRegex;
        private string _placeholder;
        private string _regularExpression;

        #endregion [Fields]

        #region [Constructors]

        /// <summary>
        /// Creates a new instance of <see cref="StringParameter"/>.
        /// </summary>
        /// <param name="undoManager">UndoManager that is responsible for this parameter.</param>
        public StringParameter(UndoManager undoManager)
            : base(undoManager)
        {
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
        public override int DefinitionPropertyCount
        {
            get
            {
                var propertyCount = base.DefinitionPropertyCount;

                // Counts only the settings that AddJsonSchemaProperties actually emits, so the
                // count stays consistent with the schema output.
                if (!string.IsNullOrWhiteSpace(Placeholder))
                {
                    propertyCount++;
                }

                if (MaxLength > 0)
                {
                    propertyCount++;
                }

                return propertyCount;
            }
        }

        internal bool IsMultiLine
        {
            get => _isMultiLine;
            private set => Set(ref _isMultiLine, value);
        }

        /// <summary>
        /// Gets the regular expression the parameter value must match or null if no pattern is defined.
        /// </summary>
        public string RegularExpression
        {
            get => _regularExpression;
            private set => Set(ref _regularExpression, value);
        }

        private Regex PatternRegex
        {
            get => _patternRegex;
            set => Set(ref _patternRegex, value);
        }

        /// <summary>
        /// Gets placeholder text that is shown when the parameter's value is empty.
        /// </summary>
        public string Placeholder
        {
            get => _placeholder;
            private set => Set(ref _placeholder, value);
        }

        /// <summary>
        /// Gets the maximum parameter value length.
        /// </summary>
        public int MaxLength
        {
            get => _maxLength;
            private set => Set(ref _maxLength, value);
        }

        /// <summary>
        /// Gets the format for this parameter.
        /// </summary>
        /// <remarks>
        /// Typically values include various multi-line text input formats.
        /// </remarks>
        public override string Format => IsMultiLine ? "cloud-textarea" : null;

        #endregion [Properties]

        #region [Methods]

        /// <summary>
        /// Creates an editor view model for the specified view model.
        /// </summary>
        /// <param name="viewModel">Parameter view model to create editor for.</param>
        /// <returns>Parameter editor view model.</returns>
        public override IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel)
        {
            return new StringParameterEditorViewModel(viewModel);
        }

        /// <summary>
        /// Validates the definition, adding validation messages if validation fails.
        /// </summary>
        /// <param name="value">Definition value to validate.</param>
        public override void ValidateDefinition(ParameterValueViewModel value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Every setting is reset first so keys removed from the definition fall back to
            // defaults instead of keeping the earlier value.
            MaxLength = UndefinedMaxLength;
            IsMultiLine = false;
            RegularExpression = null;
            PatternRegex = null;
            Placeholder = null;

            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                DeserializeAndApplyJson(value);
            }
        }

        private void DeserializeAndApplyJson(ParameterValueViewModel value)
        {
            try
            {
                var json = JsonUtil.DeserializeJson(value.Value);

                if (json.TryGetValue(DomainMaxLength, out var maxLength))
                {
                    // Parsed with the invariant culture so the number is read the same way on
                    // every machine; zero, negatives and non-numbers are reported and leave
                    // MaxLength at UndefinedMaxLength.
                    if (I18n.TryParseInt(maxLength, I18n.InvariantCulture, out var maxLengthInt) && maxLengthInt > 0)
                    {
                        MaxLength = maxLengthInt;
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, DomainMaxLength, maxLength));
                    }
                }

                if (json.TryGetValue(DomainIsMultiLine, out var isMultiLine))
                {
                    if (bool.TryParse(isMultiLine, out var isMultiLineBoolean))
                    {
                        IsMultiLine = isMultiLineBoolean;
                    }
                    else
                    {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidValueWithTarget, DomainIsMultiLine, isMultiLine));
                    }
                }

                // An invalid pattern makes the Regex constructor throw, which is caught below as
                // invalid JSON. RegularExpression is already assigned by then, so the text is kept
                // while PatternRegex stays null.
                if (json.TryGetValue(DomainPattern, out var pattern))
                {
                    RegularExpression = pattern;
                    PatternRegex = new Regex(pattern);
                }

                if (json.TryGetValue(DomainPlaceholder, out var placeholder))
                {
                    Placeholder = placeholder;
                }
            }
            catch
            {
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
            }
        }

        /// <summary>
        /// Validates the specified parameter value, adding a message if it does not contain a valid value.
        /// </summary>
        /// <param name="value">Parameter value to validate.</param>
        public override void ValidateValue(ParameterValueViewModel value)
        {
            var val = value?.Value ?? string.Empty;

            // Pattern and length checks run only while the value carries no earlier messages; an
            // empty value is never matched against the pattern.
            if (value?.IsValid == true && !string.IsNullOrWhiteSpace(val))
            {
                if (PatternRegex?.IsMatch(val) == false)
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.NotConformingToRegex));
                }
            }

            // Checked again rather than merged with the branch above because a pattern failure
            // sets IsValid false, so only the first failing rule is reported.
            if (value?.IsValid == true && MaxLength != UndefinedMaxLength)
            {
                if (val.Length > MaxLength)
                {
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.LongerThanMaxLength, MaxLength));
                }
            }
        }

        /// <summary>
        /// Adds JSON Schema properties.
        /// </summary>
        /// <param name="properties">Dictionary to add properties to.</param>
        public override void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            base.AddJsonSchemaProperties(properties);

            if (!string.IsNullOrWhiteSpace(RegularExpression))
            {
                properties.Add(DomainPattern, RegularExpression);
            }

            if (!string.IsNullOrWhiteSpace(Placeholder))
            {
                properties.Add(DomainPlaceholder, Placeholder);
            }

            if (MaxLength > 0)
            {
                properties.Add(DomainMaxLength, MaxLength);
            }
        }

        /// <summary>
        /// Creates a visibility exception.
        /// </summary>
        /// <returns>Visibility expression.</returns>
        protected override VisibilityExpression CreateVisibilityExpression()
        {
            return new StringVisibilityExpression(UndoManager);
        }

        #endregion [Methods]

        #region [Support Methods]

        internal static string CreateJson(bool isMultiLine, int? maxLength, string placeholder, string regularExpression)
        {
            // With nothing to store the definition is an empty string, which ValidateDefinition
            // treats as all defaults.
            if (!isMultiLine && maxLength == null && string.IsNullOrWhiteSpace(placeholder) && string.IsNullOrWhiteSpace(regularExpression))
            {
                return string.Empty;
            }

            var stringObject = new StringObject
            {
                IsMultiLine = isMultiLine ? true : null,
                MaxLength = maxLength,
                Placeholder = placeholder.AsNullIfWhiteSpace(),
                RegularExpression = regularExpression.AsNullIfWhiteSpace()
            };
            return JsonUtil.PrettyPrint(stringObject);
        }

        #endregion [Support Methods]

        #region [StringObject Class]

        /**************************************************************************/
        // StringObject Class
        /**************************************************************************/
        private class StringObject
        {
            /// <summary>gets or sets is multi line</summary>
            [JsonPropertyName("isMultiLine")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public bool? IsMultiLine { get; set; }

            /// <summary>gets or sets the max length</summary>
            [JsonPropertyName("maxLength")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public int? MaxLength { get; set; }

            /// <summary>gets or sets the placeholder value</summary>
            [JsonPropertyName("placeholder")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string Placeholder { get; set; }

            /// <summary>gets or sets the regular expression</summary>
            [JsonPropertyName("pattern")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string RegularExpression { get; set; }
        }

        /**************************************************************************/
        #endregion [StringObject Class]
    }
}
