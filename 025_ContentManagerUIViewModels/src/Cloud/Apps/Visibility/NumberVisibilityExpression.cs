/*
 * Number-range visibility expression. The base Validate clears the items and calls ValidateLocal,
 * which reads the text as a JSON array of number items, stores them and allows at most one. For
 * output, when exactly one item exists, a negated copy with the same bounds and no targets is
 * placed ahead of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public class NumberVisibilityExpression : VisibilityExpression
    {
        public NumberVisibilityExpression(UndoManager undoManager) : base(undoManager)
        { }

        public override IEnumerable<IVisibilityItem> OutputVisibilityItems
        {
            get
            {
                // Works on a copy, so inserting the complement never changes the stored items.
                var visibilityItems = new List<IVisibilityItem>(VisibilityItems);
                var complementaryVisibilityItem = GenerateComplementaryVisibilityItem();
                
                if(complementaryVisibilityItem != null)
                    visibilityItems.Insert(0, complementaryVisibilityItem);

                return visibilityItems;
            }
        }
        
        protected override void ValidateLocal(ParameterValueViewModel value)
        {
            try
            {
                // Example: [{"minimum":1,"maximum":5,"targets":["b"]}] yields one item with those
                // bounds and target "b".
                var numberVisibilityItems = JsonSerializer.Deserialize<List<NumberVisibilityItem>>(value.Value);
                // Items are stored before the count check, so several entries remain in
                // VisibilityItems even though they are reported.
                AddVisibilityItems(numberVisibilityItems);
                
                // With more than one item, only the count message appears; the per-item checks run
                // only when there is a single item or none.
                if (numberVisibilityItems != null && numberVisibilityItems.Count > 1)
                    value.AddMessage(ValidationMessages.Get(ValidationMessage.OnlyOneVisItemAllowed));
                else
                    foreach (var item in VisibilityItems)
                        ((NumberVisibilityItem) item).Validate(value);
            }
            catch
            {
                // Any exception, such as malformed JSON or a non-numeric bound, becomes a single
                // InvalidJson message.
                value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
            }
        }

        private IVisibilityItem GenerateComplementaryVisibilityItem()
        {
            IVisibilityItem complementaryVisibilityItem = null;

            // Exactly one item is required. For the example above, the complement has minimum 1,
            // maximum 5, no targets and IsNegationItem set; zero or several items get no
            // complement.
            if (VisibilityItems.Count() == 1)
            {
                var numberVisibilityItem = (NumberVisibilityItem)VisibilityItems.First();

                complementaryVisibilityItem = new NumberVisibilityItem
                {
                    Minimum = numberVisibilityItem.Minimum,
                    Maximum = numberVisibilityItem.Maximum,
                    Targets = Array.Empty<string>(),
                    IsNegationItem = true
                };
            }

            return complementaryVisibilityItem;
        }
    }
}
