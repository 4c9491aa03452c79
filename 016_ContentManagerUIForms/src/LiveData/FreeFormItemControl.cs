/*
 * Field control for a free-form item that copies its settings to and from FreeFormItemData, and
 * translates the data's constraint strings into the control's Anchor and back. Reading parses each
 * constraint, keeps only row constraints that tie an edge to the same edge, ORs their anchors
 * together, and adds Left or Top where an axis has none. Writing applies the same defaults and
 * emits constraint expressions only when the result differs from Left|Top. Setting ItemData runs
 * the virtual AssignFromItemData, so a subclass override adds its own fields after the base ones.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;

namespace ContentManager.UI.Forms.LiveData
{
    public partial class FreeFormItemControl : FieldControl
    {
        public FreeFormItemControl()
        {
            InitializeComponent();

            // Sets the editing capabilities exposed through the base field control. Delete, text
            // conversion, interactivity and both background images are allowed, but resizing in
            // either direction is not.
            CanDelete = true;
            CanConvertText = true;
            CanResizeHorizontal = false;
            CanResizeVertical = false;
            CanSetInteractivity = true;
            CanSetBackgroundImage = true;
            CanSetHighlightedImage = true;
        }

        protected virtual void AssignFromItemData(FreeFormItemData value)
        {
            ReadConstraints(value);

            Bounds = value.Bounds;
            SetTextFormat(value.Format);
            TextConverters = value.Converters;
            InteractiveBehaviors = value.ClickBehaviors;
            Label = value.Label;
            Pagination = value.Pagination;
            BackgroundImageUrl = value.BackgroundUrl;
            HighlightedImageUrl = value.HighlightedBackgroundUrl;
            OverlayImageUrl = value.OverlayUrl;
            HighlightedFilter = value.HighlightedFilter;
        }

        private void ReadConstraints(FreeFormItemData data)
        {
            AnchorStyles anchors = AnchorStyles.None;

            Signage.LiveData.Constraint constraint = default;
            // The foreach needs data.Constraints to be non-null. Strings that fail to parse are
            // skipped, and duplicates are harmless because anchors are ORed together.
            foreach (var c in data.Constraints)
            {
                if (Signage.LiveData.ConstraintParser.TryParse(c, out constraint))
                {
                    anchors |= ConstraintAsRowAnchor(constraint);
                }
            }

            // Example: Right and Bottom row constraints give Right|Bottom, which the defaults
            // leave unchanged. A lone Top constraint gives Top|Left.
            anchors = AnchorsOrDefault(anchors);
            Anchor = anchors;
        }

        private static AnchorStyles ConstraintAsRowAnchor(Signage.LiveData.Constraint constraint)
        {
            // A row constraint maps each edge to the anchor of the same edge, so anchoring to the
            // far edge means following the row's size.
            if (constraint.IsSourceRow && constraint.TargetProperty == constraint.SourceProperty)
            {
                switch (constraint.SourceProperty)
                {
                    case Signage.LiveData.ConstraintProperty.Top:
                        return AnchorStyles.Top;

                    case Signage.LiveData.ConstraintProperty.Left:
                        return AnchorStyles.Left;

                    case Signage.LiveData.ConstraintProperty.Bottom:
                        return AnchorStyles.Bottom;

                    case Signage.LiveData.ConstraintProperty.Right:
                        return AnchorStyles.Right;
                }
            }

            // A constraint against anything other than the row, or one linking two different
            // edges, adds no anchor.
            return AnchorStyles.None;
        }

        private static AnchorStyles AnchorsOrDefault(AnchorStyles anchors)
        {
            // Each axis without an anchor falls back to its near edge, so the result always has at
            // least one horizontal and one vertical anchor. None becomes Left|Top.
            if ((anchors & (AnchorStyles.Right | AnchorStyles.Left)) == AnchorStyles.None)
            {
                anchors |= AnchorStyles.Left;
            }

            if ((anchors & (AnchorStyles.Bottom | AnchorStyles.Top)) == AnchorStyles.None)
            {
                anchors |= AnchorStyles.Top;
            }

            return anchors;
        }

        protected virtual void AssignToItemData(FreeFormItemData value)
        {
            WriteConstraints(value);

            value.Bounds = ActualBounds.IsEmpty ? Bounds : ActualBounds;
            value.Format = CreateTextFormat();
            value.Converters = TextConverters;
            value.ClickBehaviors = InteractiveBehaviors;
            value.Label = Label;
            value.Pagination = Pagination;
            value.BackgroundUrl = BackgroundImageUrl;
            value.HighlightedBackgroundUrl = HighlightedImageUrl;
            value.OverlayUrl = OverlayImageUrl;
            value.HighlightedFilter = HighlightedFilter;
        }

        private void WriteConstraints(FreeFormItemData data)
        {
            // With the default Left|Top, nothing is written and data.Constraints keeps whatever it
            // already held. For example, Top|Left|Right emits expressions for Left, Top and Right,
            // while an Anchor of None becomes Left|Top and emits none.
            AnchorStyles anchors =  AnchorsOrDefault(this.Anchor);
            if (anchors != (AnchorStyles.Left | AnchorStyles.Top))
            {
                // Both the Select and the iterator it wraps are deferred, so the expressions are
                // built only when data.Constraints is enumerated.
                data.Constraints =
                    ConstraintsFromRowAnchors(anchors).Select(c => Signage.LiveData.ConstraintParser.ConstraintAsExpr(c));
            }
        }

        private static IEnumerable<Signage.LiveData.Constraint> ConstraintsFromRowAnchors(AnchorStyles anchors)
        {
            foreach (var prop in ConstraintPropertiesFromAnchors(anchors))
            {
                // Each constraint uses the same edge twice together with "_row".
                yield return new Signage.LiveData.Constraint(prop, "_row", prop);
            }
        }

        private static IEnumerable<Signage.LiveData.ConstraintProperty> ConstraintPropertiesFromAnchors(AnchorStyles anchors)
        {
            // Each set anchor flag yields the constraint property of the same edge.
            foreach (AnchorStyles anchor in CollectionsUtil.TrueBits(anchors))
            {
                switch (anchor)
                {
                    case AnchorStyles.Left:
                        yield return Signage.LiveData.ConstraintProperty.Left;

                        break;

                    case AnchorStyles.Right:
                        yield return Signage.LiveData.ConstraintProperty.Right;

                        break;

                    case AnchorStyles.Top:
                        yield return Signage.LiveData.ConstraintProperty.Top;

                        break;

                    case AnchorStyles.Bottom:
                        yield return Signage.LiveData.ConstraintProperty.Bottom;

                        break;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual FreeFormItemData ItemData
        {
            // The base getter returns null, and FreeFormTextControl overrides it to build a fresh
            // data object. The attributes hide the property from the designer's property grid and
            // from designer code serialization.
            get { return null; }
            set
            {
                AssignFromItemData(value);
            }
        }
    }
}
