/*
 * Pattern visibility expression, handled the same way as the number one but with regex patterns.
 * ValidateLocal reads a JSON array of string items, stores them and allows at most one.
 * OutputVisibilityItems places a negated copy of a single item, with the same pattern and no
 * targets, in front of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public class StringVisibilityExpression : VisibilityExpression
    {
        public StringVisibilityExpression(UndoManager undoManager) : base(undoManager)
        { }

        public override IEnumerable<IVisibilityItem> OutputVisibilityItems
        {
            get
            {
                // Copy of the stored items, so the insert below leaves them unchanged.
                var visibilityItems = new List<IVisibilityItem>(VisibilityItems);
                var complementaryVisibilityItem = GenerateComplementaryVisibilityItem();

                if (complementaryVisibilityItem != null) 
                    visibilityItems.Insert(0, complementaryVisibilityItem);

                return visibilityItems;
            }
        }
        
        private IVisibilityItem GenerateComplementaryVisibilityItem()
        {
            IVisibilityItem complementaryVisibilityItem = null;

            // Exactly one item is needed. Example: pattern "^a" with targets ["x"] gets a
            // complement with pattern "^a", an empty target list and IsNegationItem set, placed
            // first.
            if (VisibilityItems.Count() == 1)
            {
                var stringVisibilityItems = (StringVisibilityItem) VisibilityItems.First();

                complementaryVisibilityItem = new StringVisibilityItem
                {
                    Pattern = stringVisibilityItems.Pattern,
                    Targets = Array.Empty<string>(),
                    IsNegationItem = true
                };
            }

            return complementaryVisibilityItem;
        }

        protected override void ValidateLocal(ParameterValueViewModel value)
        {
            try
            {
                // A JSON text that is not an array of objects with "pattern" and "targets" throws
                // and ends in the catch below.
                var stringVisibilityItems = JsonSerializer.Deserialize<List<StringVisibilityItem>>(value.Value);
                AddVisibilityItems(stringVisibilityItems);

                // Items are added before this check. Two or more give only the count message, and
                // per-item checks run only for one item or none.
                if (stringVisibilityItems != null && stringVisibilityItems.Count > 1)
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.OnlyOneVisItemAllowed));
                else
                    foreach (var item in VisibilityItems)
                        ((StringVisibilityItem) item).Validate(value);
            }
            catch
            {
                // Every exception in the block, parse errors included, becomes one InvalidJson
                // message.
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
            }
        }
    }
}
