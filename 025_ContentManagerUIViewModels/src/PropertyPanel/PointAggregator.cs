using System.Drawing;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// Combines the X and Y of a Point across several selected items. Each axis tracks whether all
/// items share one value.
/// </summary>
public class PointAggregator : BaseAggregator
{
    /// <summary>
    /// A public field rather than a property, so the parts can assign Point.X and Point.Y in place
    /// on the struct.
    /// </summary>
    public Point Point;

    public PointPartAggregator XPart { get; }

    public PointPartAggregator YPart { get; }

    public static new object Empty => new PointAggregator(new Point(0,0), false, false);

    public PointAggregator() : this(new Point(0,0))
    {
    }

    public PointAggregator(Point pt, bool allSelectedAreEqualX = true, bool allSelectedAreEqualY = true)
    {
        Point = pt;
        XPart = new PointPartAggregator(this, PointPartAggregator.PartEnum.X, allSelectedAreEqualX);
        YPart = new PointPartAggregator(this, PointPartAggregator.PartEnum.Y, allSelectedAreEqualY);
    }

    /// <summary>
    /// Assumes newValue is a PointAggregator.
    /// If they differ, sets us to newValue.
    /// </summary>
    /// <param name="newValue"></param>
    public override void Update(IPropertyAggregator newValue)
    {
        // The flag is held during the merge so part changes coming from the source are not
        // signalled as user edits.
        UpdatingFromSourceSoNoSignalViewChange = true;
        PointAggregator obj = newValue as PointAggregator;
        if (obj != null)
        {
            var counter = XPart.Update(obj.XPart);
            // The part is evaluated before the || operator, so YPart always updates even when
            // XPart already reported a change.
            counter = YPart.Update(obj.YPart) || counter;
            if (counter)
            {
                ChangeView = true;
            }
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /// <summary>
    /// Folds another item's point into this one. Any differing axis stops counting as all-equal.
    /// </summary>
    public override void Aggregate(IPropertyAggregator combineObject)
    {
        UpdatingFromSourceSoNoSignalViewChange = true;
        PointAggregator obj = combineObject as PointAggregator;
        if (obj != null)
        {
            var counter = XPart.Aggregate(obj.XPart);
            counter = YPart.Aggregate(obj.YPart) || counter;
            if (counter)
            {
                ChangeView = true;
            }
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /**
     * Given a Point from a  control, keep the unselected elements and set the selected ones
     * If this is an empty selection, we return the control postion unchanged.
     */
    public Point JoinForControl(Point pt)
    {
        // Only axes that share one value override the control's point. Mixed axes keep the
        // control's own coordinate.
        return new Point
        {
            X = XPart.AllSelectedHaveEqualValue ? XPart.Value : pt.X,
            Y = YPart.AllSelectedHaveEqualValue ? YPart.Value : pt.Y,
        };
    }
}
