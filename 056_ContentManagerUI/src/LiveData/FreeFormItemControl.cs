using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using Signage.LiveData;
using ContentManager.Util;

namespace ContentManager.UI.LiveData
{
    /// <summary>
    /// Serves as the base class for controls representing free form LiveData items.
    /// </summary>
    public class FreeFormItemControl : FieldControl
    {
        private System.ComponentModel.IContainer components;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FreeFormItemControl class with the specified download context.
        /// </summary>
        /// <param name="context">The download context.</param>
        public FreeFormItemControl(IPlayerContext context)
            : base(context)
        {
            // Designer layout runs before the capability flags are set, so the flags below
            // override anything the designer size or margin might imply.
            InitializeComponent();

            CanDelete = true;

            CanConvertText = true;
            // Free-form items keep the size stored in their data; resizing is switched off in both
            // directions, and only moving and anchoring change the layout.
            CanResizeHorizontal = false;
            CanResizeVertical = false;
            CanSetInteractivity = true;
            CanSetBackgroundImage = true;
            CanSetHighlightedImage = true;
        }


        /// <summary>
        /// Initializes a new instance of the FreeFormItemControl class.
        /// </summary>
        public FreeFormItemControl()
            : this(null)
        {
        }

        #endregion

        #region FreeFormItemControl Implementation

        /// <summary>
        /// Initializes this control with the values contained in the specified <see cref="FreeFormItemData"/> instance.
        /// </summary>
        /// <param name="value">The <see cref="FreeFormItemData"/> instance that contains the initialization values.</param>
        protected virtual void AssignFromItemData(FreeFormItemData value)
        {
            // Anchors come from the constraint expressions, not from a stored anchor value, so an
            // item saved with no usable constraints loads as Left|Top.
            ReadConstraints(value);

            // Bounds are set after Anchor, so the anchor is already in place when the control
            // takes its saved position.
            this.Bounds = value.Bounds;
            this.SetTextFormat(value.Format);
            this.TextConverters = value.Converters;
            this.InteractiveBehaviors = value.ClickBehaviors;

            this.Label = value.Label;
            this.Pagination = value.Pagination;

            this.BackgroundImageUrl = value.BackgroundUrl;
            this.HighlightedImageUrl = value.HighlightedBackgroundUrl;

            this.OverlayImageUrl = value.OverlayUrl;
            this.HighlightedFilter = value.HighlightedFilter;
        }

        /// <summary>
        /// Builds Anchor from the row constraints; expressions that fail to parse, or that do not
        /// map to an anchor, are skipped without error. An empty list gives Left|Top.
        /// </summary>
        private void ReadConstraints(FreeFormItemData data)
        {
            AnchorStyles anchors = AnchorStyles.None;

            Constraint constraint;
            foreach (string expr in data.Constraints)
            {
                if (ConstraintParser.TryParse(expr, out constraint))
                {
                    anchors |= ConstraintAsRowAnchor(constraint);
                }
            }

            anchors = AnchorsOrDefault(anchors);

            this.Anchor = anchors;
        }

        /// <summary>
        /// Maps a constraint to one anchor edge only when it ties a property to the same property
        /// of the row, for example Left to the row's Left. Any other constraint gives None and adds
        /// nothing.
        /// </summary>
        private static AnchorStyles ConstraintAsRowAnchor(Constraint constraint)
        {
            // We're only interested in row references where we trigger off the same
            // property in the row as currently defined for our control.
            if(constraint.IsSourceRow && constraint.TargetProperty == constraint.SourceProperty)
            {
                switch(constraint.SourceProperty)
                {
                    case ConstraintProperty.Left:
                        return AnchorStyles.Left;
                    case ConstraintProperty.Top:
                        return AnchorStyles.Top;
                    case ConstraintProperty.Bottom:
                        return AnchorStyles.Bottom;
                    case ConstraintProperty.Right:
                        return AnchorStyles.Right;
                }
            }

            return AnchorStyles.None;
        }

        /// <summary>
        /// Ensures each axis has at least one anchor. For example, Bottom alone becomes
        /// Bottom|Left, and None becomes Left|Top. Edges that are already set are kept.
        /// </summary>
        private static AnchorStyles AnchorsOrDefault(AnchorStyles anchors)
        {
            // We must have at least one of left or right.
            if((anchors & (AnchorStyles.Left | AnchorStyles.Right)) == 0)
            {
                anchors |= AnchorStyles.Left;
            }

            // We must have at least one of top or bottom.
            if((anchors & (AnchorStyles.Top | AnchorStyles.Bottom)) == 0)
            {
                anchors |= AnchorStyles.Top;
            }

            return anchors;
        }

        /// <summary>
        /// Sets the properties contained in the specified <see cref="FreeFormItemData"/> instance with the values contained in this control.
        /// </summary>
        /// <param name="value">The <see cref="FreeFormItemData"/> instance to update.</param>
        protected virtual void AssignToItemData(FreeFormItemData value)
        {
            // Writes constraints first; the remaining assignments mirror AssignFromItemData, so a
            // round trip keeps every field it reads.
            WriteConstraints(value);

            // Check for an actual bounds first, which indicates whether
            // the size has been modified since the last Move or Resize
            // event. Otherwise fallback on the simple Bounds.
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

        /// <summary>
        /// Only writes constraints when the anchoring is not the Left|Top default. In the default
        /// case data.Constraints is left as it was.
        /// </summary>
        private void WriteConstraints(FreeFormItemData data)
        {
            // Must be at least left+top, but allow anchoring like Docking.
            AnchorStyles anchors = AnchorsOrDefault(Anchor);

            // By default, no constraints are required.
            if(anchors != (AnchorStyles.Left | AnchorStyles.Top))
            {
                // The sequence is lazy; the anchors are captured by value, so a later change to
                // Anchor does not alter it.
                data.Constraints = ConstraintsFromRowAnchors(anchors).Select(c => ConstraintParser.ConstraintAsExpr(c));
            }
        }

        /// <summary>
        /// Each anchored edge becomes a constraint from that property to the same property of
        /// "_row". This is the shape ConstraintAsRowAnchor accepts, so reading the constraints back
        /// restores the same anchors.
        /// </summary>
        private static IEnumerable<Constraint> ConstraintsFromRowAnchors(AnchorStyles anchors)
        {
            foreach(ConstraintProperty p in ConstraintPropertiesFromAnchors(anchors))
            {
                yield return new Constraint(p, "_row", p);
            }
        }

        /// <summary>
        /// Left|Right gives two constraints, Left and Right, one per set bit. A bit that is not an
        /// edge yields nothing.
        /// </summary>
        private static IEnumerable<ConstraintProperty> ConstraintPropertiesFromAnchors(AnchorStyles anchors)
        {
            foreach(AnchorStyles bit in CollectionsUtil.TrueBits(anchors))
            {
                // Check one bit at a time, because we don't need a constraint for both
                // left and right or top and bottom, as they are implied.
                switch(bit)
                {
                    case AnchorStyles.Left:
                        yield return ConstraintProperty.Left;
                        break;
                    case AnchorStyles.Top:
                        yield return ConstraintProperty.Top;
                        break;
                    case AnchorStyles.Bottom:
                        yield return ConstraintProperty.Bottom;
                        break;
                    case AnchorStyles.Right:
                        yield return ConstraintProperty.Right;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a <see cref="FreeFormItemData"/> instance that contains the initialization values.
        /// </summary>
        /// <remarks>
        /// This is a write-only property (for things like ShowDialog).
        /// To get the <see cref="FreeFormItemData"/> instance from this control, use
        /// the <see cref="AssignToItemData"/> method on <see cref="FreeFormTextControl"/>.
        /// </remarks>
        /// <value>The <see cref="FreeFormItemData"/> instance that contains the initialization values.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual FreeFormItemData ItemData
        {
            // Note that the control can't give you back a FreeFormItemData, because
            // the base type doesn't know which ("abstract") type to create. Instead, the user
            // should get the ItemData by calling AssignToItemData on a FreeFormTextControl.
            get { return null; }
            // The getter always returns null here; only derived controls that know the concrete
            // data type can produce data.
            set { AssignFromItemData(value); }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FreeFormItemControl));
            this.SuspendLayout();
            // 
            // FreeFormItemControl
            // 
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FreeFormItemControl";
            this.Size = new System.Drawing.Size(169, 147);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
