/*
 * Shared drag logic for thumbs that move or resize the selected items of a MutableCanvas, with
 * snapping to peer elements. StartDrag must run first: it captures the selection, its bounding
 * rectangle in canvas and absolute coordinates, and each peer's absolute bounds. Subclasses then
 * pass candidate coordinates through CheckedX, CheckedY or CheckEdgeBounds. These return either
 * the input or the nearest peer edge within tolerance, and show a marker on the selection chrome
 * for the edge that snapped. StopDrag hides the markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalvaTro.Base;

namespace ContentManager.UI.Wpf.Controls
{
    public abstract class MoveResizeThumb : Thumb
    {
        protected MutableCanvas Canvas { get; private set; }
        protected IEnumerable<IDragElement> SelectedItems { get; private set; }
        /// <summary>
        /// Settable so subclasses can keep it in step with the moved selection during a drag.
        /// </summary>
        protected Rect AbsoluteBounds { get; set; }
        protected Rect RelativeBounds { get; private set; }
        protected TransferInfo TransferInfo { get; private set; }
        private IEnumerable<IDragElement> Peers { get; set; }
        /// <summary>
        /// Peer bounds in absolute coordinates, captured at drag start and not refreshed while
        /// dragging.
        /// </summary>
        private Dictionary<IDragElement, Rect> PeerBounds { get; } = new Dictionary<IDragElement, Rect>();

        protected void StartDrag()
        {
            // Both checks throw InvalidOperationException, so a drag cannot start without a canvas
            // DataContext and a transfer source.
            Canvas = DataContext as MutableCanvas;
            if (Canvas == null)
            {
                throw new InvalidOperationException("DataContext must be MutableCanvas.");
            }

            TransferInfo = Canvas.GetTransferInfo();

            if (TransferInfo?.Source == null)
            {
                throw new InvalidOperationException("TransferInfo or its Source cannot be null.");
            }

            SelectedItems = Canvas.SelectedItems;

            // RelativeBounds uses the canvas's coordinates; AbsoluteBounds is the same rect
            // translated by the source, so it can be compared with peer bounds.
            RelativeBounds = MutableCanvas.GetBoundingRectangle(SelectedItems);
            AbsoluteBounds = TransferInfo.Source.TranslateToAbsolute(RelativeBounds);

            // Peers are gathered only when snapping is on; CheckedX and CheckedY return early
            // otherwise, so Peers is read only after being set here.
            if (TransferInfo.CanAutoSnap)
            {
                Peers = TransferInfo.Peers ?? Enumerable.Empty<IDragElement>();
                PeerBounds.Clear();
                foreach (IDragElement peer in Peers)
                {
                    // Peers already in absolute coordinates are used as they are; others are
                    // translated by the source.
                    PeerBounds[peer] = peer.IsAbsolutePosition ? peer.Bounds : TransferInfo.Source.TranslateToAbsolute(peer.Bounds);
                }
            }

            Canvas.StartResizing();
        }

        protected void StopDrag()
        {
            Canvas.StopResizing();
        }

        protected double CheckEdgeBounds(double firstBound, double secondBound, bool checkX)
        {
            // Four checks run in order and stop at the first that moves the value: the first bound
            // against peers' same edge (left to left), the second bound likewise (right to right),
            // the first bound against peers' opposite edge (left to right), and the second bound
            // against peers' opposite edge (right to left). In the cross checks the marker is
            // drawn on the selection's own edge. A result of zero means nothing snapped.
            double offsetBy = (checkX ? CheckedX(firstBound, MoveResizeEdge.Left) : CheckedY(firstBound, MoveResizeEdge.Top)) - firstBound;
            if (DoubleUtil.IsZero(offsetBy))
            {
                offsetBy = (checkX ? CheckedX(secondBound, MoveResizeEdge.Right) : CheckedY(secondBound, MoveResizeEdge.Bottom)) - secondBound;
            }
            if (DoubleUtil.IsZero(offsetBy))
            {
                offsetBy = (checkX ? CheckedX(firstBound, MoveResizeEdge.Right, MoveResizeEdge.Left) : CheckedY(firstBound, MoveResizeEdge.Bottom, MoveResizeEdge.Top)) - firstBound;
            }
            if (DoubleUtil.IsZero(offsetBy))
            {
                offsetBy = (checkX ? CheckedX(secondBound, MoveResizeEdge.Left, MoveResizeEdge.Right) : CheckedY(secondBound, MoveResizeEdge.Top, MoveResizeEdge.Bottom)) - secondBound;
            }

            return offsetBy;
        }

        protected double CheckedX(double x, MoveResizeEdge edgeToCheck, MoveResizeEdge? edgeToShow = null)
        {
            // Without snapping the value comes back unchanged, which gives callers a zero offset.
            if (!TransferInfo.CanAutoSnap)
            {
                return x;
            }

            return SnappedToPeerEdgeX(x, edgeToCheck, edgeToShow ?? edgeToCheck);
        }

        protected double CheckedY(double y, MoveResizeEdge edgeToCheck, MoveResizeEdge? edgeToShow = null)
        {
            if (!TransferInfo.CanAutoSnap)
            {
                return y;
            }

            return SnappedToPeerEdgeY(y, edgeToCheck, edgeToShow ?? edgeToCheck);
        }

        private double SnappedToPeerEdgeX(double x, MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow)
        {
            // Vertical markers are hidden first, so a marker stays visible only if the latest
            // check on this axis snapped.
            Canvas.Selection.Selection.HideVerticalMarkers();

            var (snappedTo, peerDrawn) = SnappedToPeerEdge(x, edgeToCheck, edgeToShow);
            if (peerDrawn == null)
            {
                snappedTo = x;
            }
            else
            {
                SetV(edgeToShow, Canvas.Selection.Selection, true);
            }

            return snappedTo;
        }

        private double SnappedToPeerEdgeY(double y, MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow)
        {
            Canvas.Selection.Selection.HideHorizontalMarkers();

            var (snappedTo, peerDrawn) = SnappedToPeerEdge(y, edgeToCheck, edgeToShow);
            if (peerDrawn == null)
            {
                snappedTo = y;
            }
            else
            {
                SetV(edgeToShow, Canvas.Selection.Selection, true);
            }

            return snappedTo;
        }

        private (double snappedTo, object peerDrawn) SnappedToPeerEdge(double location, MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow)
        {
            // Starting one above the tolerance means a peer counts when its distance is below
            // SnapTolerance + 1. Example with tolerance 5, location 103 and peers at 100 and 104:
            // 100 is 3 away and is taken, then 104 is 1 away and replaces it, so 104 is returned.
            // With no peer in range, peerDrawn stays null and the caller ignores snappedTo.
            var edgeProximity = TransferInfo.SnapTolerance + 1;
            var snappedTo = 0.0;
            IDragElement peerDrawn = null;

            foreach (var peer in Peers)
            {
                if (peer.IsValidEdge(edgeToCheck, edgeToShow))
                {
                    var peerLocation = GetPeerDimensionToCheck(PeerBounds[peer], edgeToCheck);
                    var thisProximity = edgeProximity;
                    if (IsClosestPeer(location, peerLocation, ref edgeProximity))
                    {
                        snappedTo = peerLocation;
                    }

                    // Proximity drops only when IsClosestPeer has accepted this peer, so peerDrawn
                    // names the peer that snappedTo came from.
                    if (edgeProximity < thisProximity)
                    {
                        peerDrawn = peer;
                    }
                }
            }

            return (snappedTo, peerDrawn);
        }

        private static bool IsClosestPeer(double location, double peerLocation, ref double edgeProximity)
        {
            // The comparison is strict, so on an equal distance the earlier peer wins.
            if (Math.Abs(peerLocation - location) < edgeProximity)
            {
                edgeProximity = Math.Abs(peerLocation - location);
                return true;
            }
            return false;
        }

        private static double GetPeerDimensionToCheck(Rect peerBounds, MoveResizeEdge edge)
        {
            switch (edge)
            {
                case MoveResizeEdge.Left:
                    return peerBounds.Left;
                case MoveResizeEdge.Center:
                    return (peerBounds.Left + peerBounds.Right) / 2;
                case MoveResizeEdge.Right:
                    return peerBounds.Right;
                case MoveResizeEdge.Top:
                    return peerBounds.Top;
                case MoveResizeEdge.Middle:
                    return (peerBounds.Top + peerBounds.Bottom) / 2;
                case MoveResizeEdge.Bottom:
                    return peerBounds.Bottom;
            }
            // Any other edge value maps to 0.
            return 0;
        }

        /// <summary>
        /// This method only shows markers; hiding is done per axis by the snapping methods, and for
        /// all markers by StopResizing.
        /// </summary>
        private static void SetV(MoveResizeEdge edge, SelectionChrome selection, bool visible)
        {
            switch (edge)
            {
                case MoveResizeEdge.Left:
                    selection.LeftMarkerVisibility = SetV(visible);
                    break;
                case MoveResizeEdge.Center:
                    selection.CenterMarkerVisibility = SetV(visible);
                    break;
                case MoveResizeEdge.Right:
                    selection.RightMarkerVisibility = SetV(visible);
                    break;
                case MoveResizeEdge.Top:
                    selection.TopMarkerVisibility = SetV(visible);
                    break;
                case MoveResizeEdge.Middle:
                    selection.MiddleMarkerVisibility = SetV(visible);
                    break;
                case MoveResizeEdge.Bottom:
                    selection.BottomMarkerVisibility = SetV(visible);
                    break;
            }
        }

        private static Visibility SetV(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
