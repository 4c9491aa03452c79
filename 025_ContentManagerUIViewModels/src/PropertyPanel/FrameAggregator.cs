/*
 * Combines the frame settings of several selected items into one frame type, a flag saying whether
 * all items share it, and two color aggregators for fill and border. A frame object seeds an
 * aggregator through the constructor. Aggregate folds in further items, Update copies another
 * aggregator's state, and JoinForControl turns the result back into a frame for one control.
 * ChangeFrame and the color setters record edits made in the view and mark the model for change.
 */
using System.Drawing;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public class FrameAggregator : BaseAggregator
    {
        public FieldFrameType FrameType
        {
            get;
            private set;
        }

        public bool AllSelectedHaveEqualFrame
        {
            get;
            private set;
        }

        /// <summary>
        /// Both color aggregators start with Transparent. Update and Aggregate later use Black as
        /// the border default.
        /// </summary>
        public ColorAggregator FillAggregator { get; } = new ColorAggregator(DefaultFillColor, false);
        public ColorAggregator BorderAggregator { get; } = new ColorAggregator(System.Drawing.Color.Transparent, false);

        #region Constructors and Update Functions

        private static readonly System.Drawing.Color DefaultFillColor = System.Drawing.Color.Transparent;
        private static readonly System.Drawing.Color DefaultBorderColor = System.Drawing.Color.Black;

        public FrameAggregator()
        {
            AllSelectedHaveEqualFrame = true;
            FrameType = FieldFrameType.None;
        }

        /// <summary>
        /// A null frame means no frame, with default colors marked as shared. A frame subclass
        /// other than circle, rectangle or square keeps FrameType at the enum's default value, but
        /// its colors are still read.
        /// </summary>
        public FrameAggregator(EventListLabelFrame frame)
        {
            AllSelectedHaveEqualFrame = true;
            if (frame == null)
            {
                FrameType = FieldFrameType.None;
                FillAggregator.Update(DefaultFillColor, true);
                BorderAggregator.Update(DefaultBorderColor, true);
            }
            else
            {
                if (frame is CircleLabelFrame)
                {
                    FrameType = FieldFrameType.Circle;
                }
                else if (frame is RectangleLabelFrame)
                {
                    FrameType = FieldFrameType.Rectangle;
                }
                else if (frame is SquareLabelFrame)
                {
                    FrameType = FieldFrameType.Square;
                }
                FillAggregator.Update(frame.BackColor, true);
                BorderAggregator.Update(frame.BorderColor, true);
            }
        }

        /// <summary>
        /// Copies another aggregator's state while UpdatingFromSourceSoNoSignalViewChange is held
        /// true, including while ChangeView is set. With no frame, the colors reset to the defaults
        /// marked as shared instead of being copied.
        /// </summary>
        public override void Update(IPropertyAggregator newValue)
        {
            FrameAggregator newAgg = newValue as FrameAggregator;
            if (newAgg != null)
            {
                UpdatingFromSourceSoNoSignalViewChange = true;

                FrameType = newAgg.FrameType;
                AllSelectedHaveEqualFrame = newAgg.AllSelectedHaveEqualFrame;
                if (newAgg.FrameType != FieldFrameType.None)
                {
                    FillAggregator.Update(newAgg.FillAggregator);
                    BorderAggregator.Update(newAgg.BorderAggregator);
                }
                else
                {
                    FillAggregator.Update(DefaultFillColor, true);
                    BorderAggregator.Update(DefaultBorderColor, true);
                }
                ChangeView = true;

                UpdatingFromSourceSoNoSignalViewChange = false;
            }
        }

        /// <summary>
        /// Once the shared flag is false it stays false, and it also turns false when the frame
        /// types differ. For example, combining a circle with a rectangle clears the flag. When
        /// there is no shared frame, the colors are reset to the defaults and marked as not shared,
        /// so the view shows them as mixed.
        /// </summary>
        public override void Aggregate(IPropertyAggregator combineObject)
        {
            FrameAggregator newAgg = combineObject as FrameAggregator;
            if (newAgg != null)
            {
                UpdatingFromSourceSoNoSignalViewChange = true;

                AllSelectedHaveEqualFrame = AllSelectedHaveEqualFrame && 
                                            newAgg.AllSelectedHaveEqualFrame &&
                                            FrameType == newAgg.FrameType;
                if ((FrameType != FieldFrameType.None) && AllSelectedHaveEqualFrame)
                {
                    FillAggregator.Aggregate(newAgg.FillAggregator);
                    BorderAggregator.Aggregate(newAgg.BorderAggregator);
                }
                else
                {
                    FillAggregator.Update(DefaultFillColor, false);
                    BorderAggregator.Update(DefaultBorderColor, false);
                }

                ChangeView = true;

                UpdatingFromSourceSoNoSignalViewChange = false;
            }
        }

        /// <summary>
        /// When the frames differ, the control keeps its own frame unchanged. Otherwise a new frame
        /// of the shared type is built, or null is returned for None, which removes the frame.
        /// Colors are joined against the control's current colors, or against Transparent when it
        /// has none.
        /// </summary>
        public EventListLabelFrame JoinForControl(EventListLabelFrame controlFrame)
        {
            EventListLabelFrame result = controlFrame;
            if (AllSelectedHaveEqualFrame)
            {
                result = null;
                if (FrameType == FieldFrameType.Circle)
                {
                    result = new CircleLabelFrame();
                }
                else if (FrameType == FieldFrameType.Rectangle)
                {
                    result = new RectangleLabelFrame();
                }
                else if (FrameType == FieldFrameType.Square)
                {
                    result = new SquareLabelFrame();
                }
                if (result != null)
                {
                    result.BackColor = FillAggregator.JoinForControl(controlFrame?.BackColor ?? System.Drawing.Color.Transparent);
                    result.BorderColor = BorderAggregator.JoinForControl(controlFrame?.BorderColor ?? System.Drawing.Color.Transparent);
                }
            }
            return result;
        }

        #endregion

        #region Components Only

        /// <summary>
        /// Picking a type in the view makes the selection uniform and flags both the model and the
        /// view for update.
        /// </summary>
        public void ChangeFrame(FieldFrameType type)
        {
            FrameType = type;
            AllSelectedHaveEqualFrame = true;
            ChangeModel = true;
            ChangeView = true;
        }

        /// <summary>
        /// Only the model is flagged. The caller refreshes its own color display.
        /// </summary>
        public void SetBorderColor(System.Windows.Media.Color cr)
        {
            BorderAggregator.ViewMediaColor = cr;
            ChangeModel = true;
        }

        public void SetFillColor(System.Windows.Media.Color cr)
        {
            FillAggregator.ViewMediaColor = cr;
            ChangeModel = true;
        }

        #endregion
    }
}
