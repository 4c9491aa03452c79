/*
 * Handles visibility rules for an items parameter, whose possible values come from the definition
 * values provider. ValidateLocal parses the rule JSON into ItemsVisibilityItem entries, registers
 * them and validates each one. OutputVisibilityItems puts a catch-all item first for every
 * definition value that no rule mentions.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using Infragistics.Undo;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility;

public class ItemsVisibilityExpression : VisibilityExpression
{
    public ItemsVisibilityExpression(UndoManager undoManager, IDefinitionValuesProvider definitionValuesProvider) : base(undoManager)
    {
        DefinitionValuesProvider = definitionValuesProvider;
    }

    /// <summary>
    /// Builds a fresh list on each read, so the catch-all item is never stored or validated.
    /// </summary>
    public override IEnumerable<IVisibilityItem> OutputVisibilityItems
    {
        get
        {
            var items = new List<IVisibilityItem>(VisibilityItems);
            IVisibilityItem complementaryItem = GenerateComplementaryVisibilityItem();
            if (complementaryItem != null)
            {
                items.Insert(0, complementaryItem);
            }

            return items;
        }
    }

    private IDefinitionValuesProvider DefinitionValuesProvider { get; }

    /// <summary>
    /// For example, definition values a, b and c, with one rule naming a, give a catch-all item for
    /// b and c with no targets. Duplicate definition values collapse in the set.
    /// </summary>
    private IVisibilityItem GenerateComplementaryVisibilityItem()
    {
        IVisibilityItem item = null;
        // Values the items do not mention get a leading catch-all item with no targets; an item
        // with a null EnumValues mentions no values.
        var values = new HashSet<string>(DefinitionValuesProvider.DefinitionValues);
        foreach (IVisibilityItem visibilityItem in VisibilityItems)
        {
            if (visibilityItem is not ItemsVisibilityItem groupItem || groupItem.EnumValues == null)
                continue;

            foreach (string value in groupItem.EnumValues)
            {
                values.Remove(value);
            }
        }

        if (values.Any())
        {
            item = new ItemsVisibilityItem()
            {
                EnumValues = values.ToArray(),
                Targets = new string[] {}
            };
        }
        
        return item;
    }

    /// <summary>
    /// Deserializes with default options, unlike the boolean expression. Any exception during
    /// parsing or the per-item casts becomes a single invalid-JSON message.
    /// </summary>
    protected override void ValidateLocal(ParameterValueViewModel value)
    {
        try
        {
            IList<ItemsVisibilityItem> visibilityItems = JsonSerializer.Deserialize<List<ItemsVisibilityItem>>(value.Value);
            AddVisibilityItems(visibilityItems);

            foreach (IVisibilityItem visibilityItem in VisibilityItems)
            {
                ((ItemsVisibilityItem)visibilityItem).Validate(value);
            }
        }
        catch
        {
            value.AddMessage(ValidationMessages.Get(ValidationMessage.InvalidJson));
        }
    }
}
