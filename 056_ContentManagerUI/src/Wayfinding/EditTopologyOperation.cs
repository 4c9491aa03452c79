/*
 * Drags one point of an existing area arc. Every mouse move writes the point through AreaManager
 * and rechecks it. On mouse-up the point returns to its starting position if its final spot
 * crosses its own arc or another area.
 */
using ContentManager.UI.Utilities;
using ZalvaTro.Base;
using ZalvaTro.ManagerContracts;
using ZalvaTro.Wayfinding;
using static Logging;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
    internal class EditTopologyOperation : AreaEditorOperation
    {
        public EditTopologyOperation(Arc arc, int capturedPointIndex, AreaEditor editor) : base(editor)
        {
            _arc = arc;
            _capturedPointIndex = capturedPointIndex;
            // Captured here so that mouse-up can restore the point after an invalid drag.
            _originalArcPointLocation = arc.PointAt(capturedPointIndex);
        }

        public override bool HandleMouseDown(MouseEventArgs e)
        {
            return true;
        }

        public override bool HandleMouseMove(MouseEventArgs e)
        {
            PointD actual = DeviceToActual(e.Location);
            AreaManager.SetArcPoint(_arc, _capturedPointIndex, actual);
            ComputeCapturedPointValidity();
            Invalidate();
            return true;
        }

        /// <summary>
        /// Valid only when the point neither makes its own arc self-intersect nor meets another
        /// area.
        /// </summary>
        void ComputeCapturedPointValidity()
        {
            _isCapturedPointValid = (!_arc.IsSelfIntersectingAt(_capturedPointIndex)) && (AreaManager.FindIntersectionWith(_arc, _capturedPointIndex) == null);
        }

        public override bool HandleMouseUp(MouseEventArgs e)
        {
            ComputeCapturedPointValidity();
            if (!_isCapturedPointValid)
            {
                AreaManager.SetArcPoint(_arc, _capturedPointIndex, _originalArcPointLocation);
                // An error is logged when even the original position fails the check, and the
                // point is left there.
                ComputeCapturedPointValidity();
                if (!_isCapturedPointValid)
                    Logger.Error("AreaEditorEditArea: invalid point on mouse up.");
            }
            Invalidate();
            return true;
        }

        public override void InitializeAreaRenderer(AreaRenderer renderer)
        {
            base.InitializeAreaRenderer(renderer);
            renderer.SetSelectedArc(_arc, _capturedPointIndex, _isCapturedPointValid);
        }

        readonly Arc _arc;
        readonly int _capturedPointIndex;
        /// <summary>
        /// Starts true so the renderer shows the point as valid before the first move.
        /// </summary>
        bool _isCapturedPointValid = true;
        readonly PointD _originalArcPointLocation;
    }
}
