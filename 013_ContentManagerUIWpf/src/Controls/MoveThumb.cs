/*
 * Thumb that moves the canvas selection as a group. It can snap the group's edges or centre to
 * peers and, when transfer is allowed, drop the group into another container. At drag start with
 * transfer allowed, it records each item's offset from the group's top-left and turns off clipping
 * so items stay visible outside the canvas. Each delta shifts every selected item and the absolute
 * bounds, then highlights the first container that accepts those bounds. On completion the items
 * move to that container and clipping is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using ZalvaTro.Base;
using Tuple = System.Tuple;

namespace ContentManager.UI.Wpf.Controls
{
	public class MoveThumb : MoveResizeThumb
	{
		private ITransferContainer _transferContainer;
		private readonly Dictionary<IDragElement, Vector> _transferOffsets = new Dictionary<IDragElement, Vector>();

		public MoveThumb()
		{
			DragStarted += This_DragStarted;
			DragDelta += This_DragDelta;
			DragCompleted += This_DragCompleted;
		}

		private void This_DragStarted(object sender, DragStartedEventArgs e)
		{
			StartDrag();

			if (TransferInfo.CanTransfer)
			{
				_transferOffsets.Clear();
				foreach (IDragElement selectedItem in SelectedItems)
				{
					_transferOffsets[selectedItem] = selectedItem.Bounds.Location - RelativeBounds.Location;
				}
				Canvas.Selection.IsClipEnabled = false;
				Canvas.ClipToBounds = false;
			}
		}

		private void This_DragDelta(object sender, DragDeltaEventArgs e)
		{
			double horizontalChange = e.HorizontalChange;
			double verticalChange = e.VerticalChange;

			if (TransferInfo.CanAutoSnap)
			{
				double newLeft = AbsoluteBounds.Left + horizontalChange;
				double newTop = AbsoluteBounds.Top + verticalChange;
				// Snapping adjusts the candidate left and top, then the deltas are recomputed from
				// the snapped edges so every item moves by the same snapped amount.
				Move(ref newLeft, ref newTop, AbsoluteBounds.Right + horizontalChange, AbsoluteBounds.Bottom + verticalChange);
				horizontalChange = newLeft - AbsoluteBounds.Left;
				verticalChange = newTop - AbsoluteBounds.Top;
			}

			foreach (IDragElement selectedItem in SelectedItems)
			{
				Rect layoutBounds = selectedItem.Bounds;
				selectedItem.Bounds = new Rect(layoutBounds.Left + horizontalChange, layoutBounds.Top + verticalChange, layoutBounds.Width, layoutBounds.Height);
			}

			// The absolute bounds are kept in step, because later deltas and container tests start
			// from them.
			AbsoluteBounds = Rect.Offset(AbsoluteBounds, horizontalChange, verticalChange);

			if (TransferInfo.CanTransfer)
			{
				bool isTransfering = false;
				foreach (ITransferContainer container in TransferInfo.Containers)
				{
					// Containers are tried in order, and the first whose Contains accepts the
					// bounds wins.
					if (container.Contains(AbsoluteBounds))
					{
						SetTransferContainer(container);
						isTransfering = true;
						break;
					}
				}

				if (isTransfering == false)
				{
					SetTransferContainer(null);
				}
			}
		}

		private void This_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			if (TransferInfo.CanTransfer)
			{
				Transfer();
				Canvas.ClipToBounds = true;
				Canvas.Selection.IsClipEnabled = true;
			}

			StopDrag();
		}

		private void SetTransferContainer(ITransferContainer container)
		{
			if (_transferContainer != null)
			{
				_transferContainer.IsHighlighted = false;
			}

			_transferContainer = container;

			if (_transferContainer != null)
			{
				_transferContainer.IsHighlighted = true;
			}
		}

		private void Transfer()
		{
			if (_transferContainer != null)
			{
				// Items leave the source in the order Reorder gives. They are then added at the
				// group's location, translated into the container's coordinates, with their saved
				// offsets.
				var itemsToTransfer = TransferInfo.Source.Reorder(SelectedItems).ToList();
				TransferInfo.Source.Remove(itemsToTransfer);

				var itemsAndOffsets = new List<Tuple<IDragElement, Vector>>(itemsToTransfer.Count);
				foreach (var item in itemsToTransfer)
				{
					itemsAndOffsets.Add(new Tuple<IDragElement, Vector>(item, _transferOffsets[item]));
				}

				var relativeBounds = _transferContainer.TranslateToRelative(AbsoluteBounds);
				_transferContainer.Add(itemsAndOffsets, relativeBounds.Location);
			}

			// This runs even without a target, so any highlight is cleared.
			SetTransferContainer(null);
		}

		private void Move(ref double newLeft, ref double newTop, double newRight, double newBottom)
		{
			// Example with tolerance 5: a group from 98 to 198 and a peer left edge at 100 give an
			// offset of 2, so newLeft becomes 100.
			newLeft += CheckBoundsAndCenters(newLeft, newRight, true);
			newTop += CheckBoundsAndCenters(newTop, newBottom, false);
		}

		private double CheckBoundsAndCenters(double firstBound, double secondBound, bool checkX)
		{
			double offsetBy = CheckEdgeBounds(firstBound, secondBound, checkX);
			if (DoubleUtil.IsZero(offsetBy))
			{
				// Centres are tried only when no edge snapped; a group from 100 to 200 has its
				// centre at 150, and a peer centre at 152 gives an offset of 2.
				offsetBy = CheckCenters(firstBound, secondBound, checkX);
			}
			return offsetBy;
		}

		private double CheckCenters(double firstBound, double secondBound, bool checkX)
		{
			double center = (secondBound + firstBound) / 2;
			return (checkX ? CheckedX(center, MoveResizeEdge.Center) : CheckedY(center, MoveResizeEdge.Middle)) - center;
		}
	}
}
