/*
 * Converts between a field's list of constraint expressions and AnchorStyles flags for anchoring
 * inside a row. Read parses each expression, keeps only those tying a side to the same side of the
 * source row, and ORs them into flags. Write turns flags back into one row constraint per set
 * side. Both pass through AnchorsOrDefault, so a result always holds at least one horizontal and
 * one vertical anchor, with Left and Top filling in when none is set.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.LiveData;
namespace ContentManager.UI.ViewModels.LiveData.Fields;
internal static class FieldEditorConstraints
{
    public static AnchorStyles Read(FreeFormItemData data)
    {
        AnchorStyles result = AnchorStyles.None;
        Constraint c;
        // Expressions that fail to parse are skipped. If only a right-side row constraint parses,
        // result is Right, and AnchorsOrDefault adds Top, giving Right | Top.
        foreach (string ex in data.Constraints)
        {
            if (ConstraintParser.TryParse(ex, out c))
            {
                result |= ConstraintAsRowAnchor(c);
            }
        }
        return AnchorsOrDefault(result);
    }

    private static AnchorStyles ConstraintAsRowAnchor(Constraint constraint)
    {
        // A constraint not sourced from the row, or one linking two different sides, contributes
        // None.
        if (constraint.IsSourceRow && constraint.TargetProperty == constraint.SourceProperty)
        {
            switch (constraint.SourceProperty)
            {
                case ConstraintProperty.Left: return AnchorStyles.Left;
                case ConstraintProperty.Top: return AnchorStyles.Top;
                case ConstraintProperty.Bottom: return AnchorStyles.Bottom;
                case ConstraintProperty.Right: return AnchorStyles.Right;
            }
        }
        return AnchorStyles.None;
    }

    private static AnchorStyles AnchorsOrDefault(AnchorStyles anchors)
    {
        // Example: Bottom alone lacks a horizontal side, so Left is added, giving Bottom | Left;
        // Left | Right already has one and is left unchanged.
        if ((anchors & (AnchorStyles.Left | AnchorStyles.Right)) == 0)
        {
            anchors |= AnchorStyles.Left;
        }
        if ((anchors & (AnchorStyles.Top | AnchorStyles.Bottom)) == 0)
        {
            anchors |= AnchorStyles.Top;
        }
        return anchors;
    }

    public static void Write(AnchorStyles anchor, FreeFormItemData data)
    {
        AnchorStyles tmp = AnchorsOrDefault(anchor);
        // The default Top | Left anchoring writes no anchor constraints and clears the existing
        // Constraints. Any other anchoring replaces them all, including constraints that are not
        // anchors.
        if (tmp != (AnchorStyles.Top | AnchorStyles.Left))
        {
            data.Constraints = ConstraintsFromRowAnchors(tmp).Select(
                c => ConstraintParser.ConstraintAsExpr(c));
        }
        else
        {
            data.Constraints = Enumerable.Empty<string>();
        }
    }

    private static IEnumerable<Constraint> ConstraintsFromRowAnchors(AnchorStyles anchors)
    {
        foreach (ConstraintProperty cp in ConstraintPropertiesFromAnchors(anchors))
        {
            // Each constraint links a side of the field to the same side of the source named _row.
            yield return new Constraint(cp, "_row", cp);
        }
    }

    private static IEnumerable<ConstraintProperty> ConstraintPropertiesFromAnchors(AnchorStyles anchors)
    {
        // TrueBits yields each set flag separately; flags other than the four sides produce no
        // property.
        foreach (AnchorStyles anchor in CollectionsUtil.TrueBits(anchors))
        {
            switch (anchor)
            {
                case AnchorStyles.Left: yield return ConstraintProperty.Left; break;
                case AnchorStyles.Top: yield return ConstraintProperty.Top; break;
                case AnchorStyles.Bottom: yield return ConstraintProperty.Bottom; break;
                case AnchorStyles.Right: yield return ConstraintProperty.Right; break;
            }
        }
    }
}
