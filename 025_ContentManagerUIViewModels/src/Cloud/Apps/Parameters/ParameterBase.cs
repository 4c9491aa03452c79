/*
 * Base for app parameter view models. It supplies the schema type and format, definition and value
 * validation hooks, the editor factory and the visibility expression. Derived types override only
 * what they need. Without overrides, a parameter is a "string" with no format, no definition and
 * no-op validation. It also gets a NullVisibilityExpression, which makes
 * SupportsVisibilityExpression false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;
using ContentManager.UI.ViewModels.Cloud.Apps.Visibility;
using Infragistics.Undo;
using Util = ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public abstract class ParameterBase : ViewModelUndoBase, IAppParameter, IDefinitionValuesProvider
    {
        protected ParameterBase(UndoManager undoManager) : base(undoManager)
        {
            // A virtual call from the constructor: overrides run before the derived constructor
            // body, so fields that body sets are still unset, e.g. DropdownParameter's
            // PossibleValues is still null at this point.
            VisibilityExpr = CreateVisibilityExpression();
        }

        protected virtual string Type => "string";

        public virtual string Format => null;

        public virtual bool SupportsDefinition => false;

        public bool SupportsVisibilityExpression => VisibilityExpr is not null and not NullVisibilityExpression;

        public virtual IParameterEditorViewModel CreateEditorViewModel(ParameterViewModel viewModel) => new GenericParameterEditorViewModel(viewModel);

        public virtual void AddJsonSchemaProperties(IDictionary<string, object> properties)
        {
            // The type key is always written; overrides call this first and then add their own
            // keys.
            properties.Add("type", Type);
            if (!string.IsNullOrWhiteSpace(Format))
            {
                properties.Add("format", Format);
            }
        }

        public virtual bool UseDefinitionForJsonSchema => false;

        /// <summary>
        /// Counts the type property; derived types add one per definition setting.
        /// </summary>
        public virtual int DefinitionPropertyCount => 1;
        
        public virtual bool DefinitionChangeIsAlwaysMajor => false;

        public virtual ISet<string> DefinitionValues => null;

        /// <summary>
        /// The default accepts any definition and adds no messages.
        /// </summary>
        public virtual void ValidateDefinition(ParameterValueViewModel value)
        {
        }

        public virtual void ValidateValue(ParameterValueViewModel value)
        {
        }
        
        /// <summary>
        /// Returns the raw string by default; numeric parameters convert it.
        /// </summary>
        public virtual object ValueFromValueViewModel(ParameterValueViewModel value) => value.Value;

        public virtual void ValidateVisibilityExpression(ParameterValueViewModel value)
        {
            VisibilityExpr.Validate(value);
        }

        public VisibilityExpression VisibilityExpr { get; }

        /// <summary>
        /// NumberStyles.Number allows signs, a decimal point, thousands separators and surrounding
        /// white space but no exponent, so "1e3" fails.
        /// </summary>
        protected static bool TryParseDecimal(string s, out decimal decimalValue) => decimal.TryParse(s, NumberStyles.Number, Util.I18n.InvariantCulture, out decimalValue);

        protected virtual VisibilityExpression CreateVisibilityExpression() => new NullVisibilityExpression(UndoManager);
    }
}
