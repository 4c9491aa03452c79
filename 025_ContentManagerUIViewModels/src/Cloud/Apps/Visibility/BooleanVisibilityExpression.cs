/*
 * Handles visibility rules for a boolean parameter. ValidateLocal parses the rule JSON into
 * BooleanVisibilityItem entries, registers them with the base expression and validates each one.
 * OutputVisibilityItems returns those items with an extra item first that covers any boolean value
 * no rule mentions.
 */
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility;

public class BooleanVisibilityExpression : VisibilityExpression
{
    public BooleanVisibilityExpression(UndoManager undoManager) : base(undoManager)
    {
    }

    /// <summary>
    /// A new list is returned each time, so the generated item never enters VisibilityItems and is
    /// never validated by ValidateLocal.
    /// </summary>
    public override IEnumerable<IVisibilityItem> OutputVisibilityItems {
        get {
            var items = new List<IVisibilityItem>(VisibilityItems);
            IVisibilityItem complementaryItem = GenerateComplementaryVisibilityItem();
            if (complementaryItem != null)
            {
                items.Insert(0, complementaryItem);
            }

            return items;
        }
    }

    /// <summary>
    /// Starts from both true and false and removes every value named by a boolean item. For
    /// example, rules naming only true produce an item with values [false] and no targets; rules
    /// naming both produce none.
    /// </summary>
    private IVisibilityItem GenerateComplementaryVisibilityItem()
    {
        HashSet<bool> enumValues = new HashSet<bool>{ true, false };
        foreach (IVisibilityItem item in VisibilityItems)
        {
            if (item is not BooleanVisibilityItem visibilityItem)
                continue;

            foreach (bool value in visibilityItem.EnumValues ?? Array.Empty<bool>())
            {
                enumValues.Remove(value);
            }
        }

        if (!enumValues.Any())
            return null;

        /* The HTML app doesn't support exclusion so this specifies inclusion of value.
         */
        return new BooleanVisibilityItem
        {
            EnumValues = enumValues.ToArray(),
            Targets = Array.Empty<string>()
        };
    }

    /// <summary>
    /// Any exception is reported as one invalid-JSON message: a parse failure, which happens before
    /// anything is added, or a failed cast while validating. Messages from the item checks are
    /// added without throwing.
    /// </summary>
    protected override void ValidateLocal(ParameterValueViewModel value)
    {
        try
        {
            var options = new JsonSerializerOptions
            {
                Converters =
                {
                    new LenientBoolConverter()
                }
            };

            IList<BooleanVisibilityItem> visibilityItems = JsonSerializer.Deserialize<List<BooleanVisibilityItem>>(value.Value, options);
            AddVisibilityItems(visibilityItems);

            foreach (IVisibilityItem visibilityItem in VisibilityItems)
            {
                ((BooleanVisibilityItem)visibilityItem).Validate(value);
            }
        }
        catch
        {
            value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
        }
    }
}
