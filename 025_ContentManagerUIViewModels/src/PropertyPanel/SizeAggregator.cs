/*
 * Holds a Size plus width and height part aggregators that read and write its fields, to combine
 * one size across several selections. Update copies a source aggregator, and Aggregate folds in
 * another item's. Both set ChangeView when either part reports a change, and both hold
 * UpdatingFromSourceSoNoSignalViewChange true while they run. JoinForControl merges the shared
 * parts onto a control's own size.
 */
using System.Drawing;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class SizeAggregator : BaseAggregator
{
    /// <summary>
    /// This is a public field and not a property, so the parts can assign Width and Height in
    /// place. A property would hand back a copy of the struct.
    /// </summary>
    public Size Size;

    public SizePartAggregator WidthPart { get; }

    public SizePartAggregator HeightPart { get; }

    /// <summary>
    /// Both flags are false, so this starts as mixed in both dimensions.
    /// </summary>
    public static new object Empty => new SizeAggregator(new Size(0, 0), false, false);

    public SizeAggregator() : this(new Size(0, 0))
    {
    }

    public SizeAggregator(int width, int height) : this(new Size(width, height))
    {
    }

    public SizeAggregator(Size size, bool allSelectedAreEqualW = true, bool allSelectedAreEqualH = true)
    {
        Size = size;
        WidthPart = new SizePartAggregator(this, SizePartAggregator.PartEnum.Width, allSelectedAreEqualW);
        HeightPart = new SizePartAggregator(this, SizePartAggregator.PartEnum.Height, allSelectedAreEqualH);
    }

    /// <summary>
    /// Assumes newValue is a SizeAggregator.
    /// If they differ, sets us to newValue.
    /// </summary>
    /// <param name="newValue"></param>
    public override void Update(IPropertyAggregator newValue)
    {
        UpdatingFromSourceSoNoSignalViewChange = true;
        if (newValue is SizeAggregator obj)
        {
            var counter = WidthPart.Update(obj.WidthPart);
            // The part update sits on the left of the OR, so HeightPart.Update runs even when the
            // width already changed. Writing it the other way round would short-circuit.
            counter = HeightPart.Update(obj.HeightPart) || counter;
            if (counter)
            {
                ChangeView = true;
            }
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    public override void Aggregate(IPropertyAggregator combineObject)
    {
        UpdatingFromSourceSoNoSignalViewChange = true;
        if (combineObject is SizeAggregator obj)
        {
            var counter = WidthPart.Aggregate(obj.WidthPart);
            counter = HeightPart.Aggregate(obj.HeightPart) || counter;
            if (counter)
            {
                ChangeView = true;
            }
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /**
     * Given a Size from a control, keep the unselected elements and set the selected ones
     * If this is an empty selection, we return the control postion unchanged.
     */
    public Size JoinForControl(Size pt)
    {
        // Example: width shared at 100, height mixed, control at 80x40. The result is 100x40.
        return new Size
        {
            Width = WidthPart.AllSelectedHaveEqualValue ? WidthPart.Value : pt.Width,
            Height = HeightPart.AllSelectedHaveEqualValue ? HeightPart.Value : pt.Height
        };
    }
}
