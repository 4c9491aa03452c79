/*
 * Splits a ContentAlignment into a horizontal and a vertical FieldAlignment, each with a flag
 * saying whether the whole selection agrees on that axis. Aggregate folds further elements in,
 * clearing an axis flag on any mismatch. The six bool properties read one axis value each and,
 * when set, make that axis agreed and call PartChanged to signal a model change. JoinForControl
 * then writes only the agreed axes back onto an element's own alignment.
 */
using System;
using System.Drawing;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
	public class AlignmentAggregator : BaseAggregator
	{
		private FieldAlignment _horizontalAlignment;
		private bool _allSelectedHaveEqualHorizontalPart;
		private FieldAlignment _verticalAlignment;
		private bool _allSelectedHaveEqualVerticalPart;

		public AlignmentAggregator(ContentAlignment align = ContentAlignment.TopLeft,
			bool allSelectedHaveEqualHorizontalParts = true,
			bool allSelectedHaveEqualVerticalParts = true)
		{
			// Example: TopLeft loses "Top" to leave "Left" for the horizontal part, and loses
			// "Left" to leave "Top" for the vertical part. Enum.Parse throws if a leftover string
			// is not a FieldAlignment name.
			var allAlign = align.ToString();
			var horizontalPart = allAlign.Replace(FieldAlignment.Top.ToString(), "").Replace(FieldAlignment.Middle.ToString(), "").Replace(FieldAlignment.Bottom.ToString(), "");
			_horizontalAlignment = (FieldAlignment)Enum.Parse(typeof(FieldAlignment), horizontalPart);
			_allSelectedHaveEqualHorizontalPart = allSelectedHaveEqualHorizontalParts;

			var verticalPart = allAlign.Replace(FieldAlignment.Left.ToString(), "").Replace(FieldAlignment.Center.ToString(), "").Replace(FieldAlignment.Right.ToString(), "");
			_verticalAlignment = (FieldAlignment)Enum.Parse(typeof(FieldAlignment), verticalPart);
			_allSelectedHaveEqualVerticalPart = allSelectedHaveEqualVerticalParts;
		}
		// different ones are updated
		// and same ones do nothing
		public override void Update(IPropertyAggregator newValue)
		{
			var alignmentAggregator = newValue as AlignmentAggregator;
			if (alignmentAggregator != null)
			{
				// Raised for the whole update, so any PartChanged call during it does not signal
				// ChangeModel.
				UpdatingFromSourceSoNoSignalViewChange = true;
				// ChangeView is signalled only when some field differs; an identical new value
				// causes no view refresh.
				if (_horizontalAlignment != alignmentAggregator._horizontalAlignment 
					|| _verticalAlignment != alignmentAggregator._verticalAlignment
					|| _allSelectedHaveEqualHorizontalPart != alignmentAggregator._allSelectedHaveEqualHorizontalPart
					|| _allSelectedHaveEqualVerticalPart != alignmentAggregator._allSelectedHaveEqualVerticalPart					)
				{
					_horizontalAlignment = alignmentAggregator._horizontalAlignment;
					_verticalAlignment = alignmentAggregator._verticalAlignment;
					_allSelectedHaveEqualHorizontalPart = alignmentAggregator._allSelectedHaveEqualHorizontalPart;
					_allSelectedHaveEqualVerticalPart = alignmentAggregator._allSelectedHaveEqualVerticalPart;
					ChangeView = true;
				}
				UpdatingFromSourceSoNoSignalViewChange = false;
			}
		}


		public override void Aggregate(IPropertyAggregator combineObject)
		{
			// Suppresses the model-change signal while another element's alignment is merged in.
			UpdatingFromSourceSoNoSignalViewChange = true;
			var alignObj = combineObject as AlignmentAggregator;
			if (alignObj != null)
				Aggregate(alignObj);
			UpdatingFromSourceSoNoSignalViewChange = false;
		}

		private void Aggregate(AlignmentAggregator agg)
		{
			// The getters include the agreement flag, so comparing all three catches any
			// difference. Example: this Left and other Right give LeftAlign true against false,
			// marking the horizontal axis mixed. Once cleared, the flag stays false here, and the
			// stored alignment values keep the first element's parts.
			if (!_allSelectedHaveEqualHorizontalPart || !agg._allSelectedHaveEqualHorizontalPart
				|| LeftAlign != agg.LeftAlign || CenterAlign != agg.CenterAlign || RightAlign != agg.RightAlign)
				_allSelectedHaveEqualHorizontalPart = false;

			if (!_allSelectedHaveEqualVerticalPart || !agg._allSelectedHaveEqualVerticalPart
				|| TopAlign != agg.TopAlign || MiddleAlign != agg.MiddleAlign || BottomAlign != agg.BottomAlign)
				_allSelectedHaveEqualVerticalPart = false;
		}
		public ContentAlignment JoinForControl(ContentAlignment joinObject)
		{
			// Starts from the element's own alignment and overrides only the axes the selection
			// agrees on, leaving mixed axes as the element had them.
			var agg = new AlignmentAggregator(joinObject);
			if (_allSelectedHaveEqualHorizontalPart)
			{
				// The else branch is reached when the agreed horizontal part is neither Left nor
				// Center.
				if (LeftAlign)
					agg.LeftAlign = true;
				else if (CenterAlign)
					agg.CenterAlign = true;
				else // right
					agg.RightAlign = true;
			}
			if (_allSelectedHaveEqualVerticalPart)
			{
				if (TopAlign)
					agg.TopAlign = true;
				else if (MiddleAlign)
					agg.MiddleAlign = true;
				else// Bottom
					agg.BottomAlign = true;
			}
			// Concatenates the vertical part before the horizontal part. Example: agreed Center,
			// mixed vertical, and joinObject TopLeft give "Top" + "Center", parsed as TopCenter.
			return (ContentAlignment)Enum.Parse(typeof(ContentAlignment), "" + agg._verticalAlignment + agg._horizontalAlignment);
		}
		public bool LeftAlign
		{
			get { return _allSelectedHaveEqualHorizontalPart && _horizontalAlignment == FieldAlignment.Left; }
			// Only true takes effect, and only if the value is not already in force; assigning
			// false does nothing. Setting true makes the axis agreed for the whole selection.
			set
			{
				if (!LeftAlign && value)
				{
					_allSelectedHaveEqualHorizontalPart = true;
					_horizontalAlignment = FieldAlignment.Left;
					PartChanged();
				}
			}
		}

		public bool CenterAlign
		{
			get { return _allSelectedHaveEqualHorizontalPart && _horizontalAlignment == FieldAlignment.Center; }
			set
			{
				if (!CenterAlign && value)
				{
					_allSelectedHaveEqualHorizontalPart = true;
					_horizontalAlignment = FieldAlignment.Center;
					PartChanged();
				}
			}
		}

		public bool RightAlign
		{
			get { return _allSelectedHaveEqualHorizontalPart && _horizontalAlignment == FieldAlignment.Right; }
			set
			{
				if (!RightAlign && value)
				{
					_allSelectedHaveEqualHorizontalPart = true;
					_horizontalAlignment = FieldAlignment.Right;
					PartChanged();
				}
			}
		}

		public bool TopAlign
		{
			get { return _allSelectedHaveEqualVerticalPart && _verticalAlignment == FieldAlignment.Top; }
			set
			{
				if (!TopAlign && value)
				{
					_allSelectedHaveEqualVerticalPart = true;
					_verticalAlignment = FieldAlignment.Top;
					PartChanged();
				}
			}
		}

		public bool MiddleAlign
		{
			get { return _allSelectedHaveEqualVerticalPart && _verticalAlignment == FieldAlignment.Middle; }
			set
			{
				if (!MiddleAlign && value)
				{
					_allSelectedHaveEqualVerticalPart = true;
					_verticalAlignment = FieldAlignment.Middle;
					PartChanged();
				}
			}
		}

		public bool BottomAlign
		{
			get { return _allSelectedHaveEqualVerticalPart && _verticalAlignment == FieldAlignment.Bottom; }
			set
			{
				if (!BottomAlign && value)
				{
					_allSelectedHaveEqualVerticalPart = true;
					_verticalAlignment = FieldAlignment.Bottom;
					PartChanged();
				}
			}
		}
	}
}
