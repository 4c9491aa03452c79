/*
 * Describes a band as a fixed drag element at the origin that reports which resize edges it
 * allows. Left and Top are always valid. The vertical flag adds Middle and Bottom, and the
 * horizontal flag adds Center and Right. The Bounds and IsSelected setters do nothing, so the
 * rectangle never moves or becomes selected.
 */
using System.Collections.Generic;
using System.Windows;
using ContentManager.UI.Wpf.Controls;

namespace ContentManager.UI.Wpf.LiveData
{
    public class BandRectangle : IDragElement
    {
        private readonly Rect _bounds;
        private readonly List<MoveResizeEdge> _validEdges;

        public BandRectangle(double width, double height, bool canResizeHorizontal, bool canResizeVertical)
        {
            _bounds = new Rect(0, 0, width, height);

            _validEdges = new List<MoveResizeEdge>
            {
                MoveResizeEdge.Left,
                MoveResizeEdge.Top
            };

            if (canResizeVertical)
            {
                _validEdges.Add(MoveResizeEdge.Middle);
                _validEdges.Add(MoveResizeEdge.Bottom);
            }

            if (canResizeHorizontal)
            {
                _validEdges.Add(MoveResizeEdge.Center);
                _validEdges.Add(MoveResizeEdge.Right);
            }
        }



        public Rect Bounds { get => _bounds; set { } }
        public bool IsSelected { get => false; set { } }
        public bool IsAbsolutePosition => false;

        /// <summary>
        /// True only when the edge being checked is also the edge being shown and was enabled at
        /// construction. For example, Right with canResizeHorizontal false gives false even when
        /// Right is shown.
        /// </summary>
        public bool IsValidEdge(MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow) => edgeToCheck == edgeToShow && _validEdges.Contains(edgeToCheck);
    }
}
