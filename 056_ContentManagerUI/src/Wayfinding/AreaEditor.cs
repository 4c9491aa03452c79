/*
 * Mouse-driven editor for floor-plan areas that hands gestures to at most one current
 * AreaEditorOperation, either creating a new area or editing an arc's topology. On mouse down with
 * no operation, the editor first hit-tests arc points: Ctrl-click removes the point, and a plain
 * click starts an edit. If no point is hit, it tries arc segments and inserts a point to edit. A
 * topology edit ends on mouse up. A create operation stays active until a selection change or
 * CompleteCurrentOperation commits it, or a delete cancels it. SetOperation is the single place
 * that swaps operations, keeping the PropertyChanged subscription, CanCreateArea notifications and
 * Status in step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using PointI = System.Drawing.Point;

namespace ContentManager.UI.Wayfinding
{
    internal class AreaEditor : FeatureEditor
    {
        /// <summary>
        /// Null when idle. It is changed only through SetOperation, so the PropertyChanged handler
        /// is always attached to exactly the current operation.
        /// </summary>
        private AreaEditorOperation _operation;

        public const string CanCreateAreaPropertyName = nameof(CanCreateArea);

        #region Lifecycle

        public AreaEditor(LocationManager locationManager, PathManager pathManager, AreaManager areaManager,
            WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer)
            : base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        {
            // The editor starts with no area selected. The handler subscribed next is removed in
            // Dispose.
            AreaManager.ClearSelectedArea();
            AreaManager.SelectionChanged += AreaManager_SelectionChanged;
        }

        #endregion

        /// <summary>
        /// Any selection change commits an area still being created, so switching to another area
        /// finishes the one in progress.
        /// </summary>
        private void AreaManager_SelectionChanged(object sender, System.EventArgs e)
        {
            // Automatically create a new area when the user stops editing
            // and selects a different area, while in "add mode".
            TryCommitCreatedArea();
        }

        #region Add/Delete Area

        public bool CanCreateArea
        {
            // The pattern test is compared with false, so this is true when the current operation
            // is not a create operation (including when it is null or a topology edit), or when
            // the create operation reports CanComplete.
            get { return _operation is CreateAreaOperation operation == false || operation.CanComplete; }
        }

        public void CreateArea()
        {
            if (CanCreateArea)
            {
                // The selection is set before the new operation is installed, so a
                // SelectionChanged raised here reaches TryCommitCreatedArea while _operation still
                // holds any earlier create operation, not the new one.
                var index = AreaManager.CreateArea();
                AreaManager.SelectedAreaIndex = index;
                Invalidate();

                var operation = new CreateAreaOperation(this, index);
                SetOperation(operation);
            }
        }

        public void ConfirmAndDeleteSelectedArea()
        {
            // While an area is being created, delete discards it without a prompt. Clearing the
            // operation first unhooks the editor before Cancel runs.
            if (_operation is CreateAreaOperation operation)
            {
                // Discard the area that is still being created
                SetOperation(null);
                operation.Cancel();
                return;
            }

            var index = AreaManager.SelectedAreaIndex;
            // A negative index means nothing is selected, so no prompt is shown.
            if (index >= 0)
            {
                string message = "Delete area?";
                if (DialogResult.Yes == MessageBox.Show(message, "Confirm Delete",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    AreaManager.RemoveAreaAt(index);
            }
        }

        public bool IsCreatingArea
        {
            get { return _operation is CreateAreaOperation; }
        }

        public bool IsEditingTopology
        {
            get { return _operation is EditTopologyOperation; }
        }

        #endregion

        #region mouse & keyboard

        protected override bool HandleMouseDown(MouseEventArgs e)
        {
            // If the mouse is over a route attribute, let base class edit the attribute
            if (IsMouseEventForRouteAttribute(e))
                return base.HandleMouseDown(e);

            // A new operation is considered only when none is active. Either way, the current
            // operation then receives the same mouse-down event.
            var operation = _operation;
            if (operation == null)
            {
                // Maybe start an edit topology operation
                var actualP = DeviceToActual(e.Location);
                HandleMouseDownMaybeCreateOperation(actualP);
            }

            // Comparing with true makes a null operation return false, which means the event was
            // not handled here.
            return _operation?.HandleMouseDown(e) == true;
        }

        /// <summary>
        /// Point hits take priority over segment hits. A point is inserted only if no arc point was
        /// hit and no operation was started.
        /// </summary>
        private void HandleMouseDownMaybeCreateOperation(PointD actualPoint)
        {
            // Maybe delete or edit an arc point
            var pointHit = HandleMouseDownMaybeEditOrRemovePoint(actualPoint);

            // Maybe insert new point into existing arc
            if (_operation == null && !pointHit)
                HandleMouseDownMaybeInsertPoint(actualPoint);
        }

        /// <summary>
        /// Returns whether an arc point was hit.
        /// </summary>
        private bool HandleMouseDownMaybeEditOrRemovePoint(PointD actualPoint)
        {
            int pointIndex;
            var arc = AreaManager.HitTestArcPoint(actualPoint, out pointIndex);
            if (arc == null)
                return false;

            // A Ctrl-click removes the point only if the manager allows it, but still counts as a
            // hit, so no point is inserted on that click.
            if (IsControlKeyPressed)
            {
                if (AreaManager.CanRemoveArcPointAt(arc, pointIndex))
                    AreaManager.RemoveArcPoint(arc, pointIndex);
            }
            else
            {
                EditArc(arc, pointIndex);
            }

            Invalidate();
            return true;
        }

        private void EditArc(Arc arc, int pointIndex)
        {
            // Starting the edit also selects the area that owns the arc, so the renderer
            // highlights the area being reshaped.
            SetOperation(new EditTopologyOperation(arc, pointIndex, this));
            AreaManager.SelectAreaByArc(arc);
            Invalidate();
        }

        private void HandleMouseDownMaybeInsertPoint(PointD actualPoint)
        {
            int segmentIndex;
            var arc = AreaManager.HitTestArcSegment(actualPoint, out segmentIndex);
            if (arc != null)
            {
                // The new point is placed at the click position inside the hit segment, and its
                // returned index becomes the point being dragged.
                var pointIndex = AreaManager.InsertArcPoint(arc, segmentIndex, actualPoint);
                EditArc(arc, pointIndex);
            }
        }

        protected override bool HandleMouseMove(MouseEventArgs e)
        {
            // Moves are ignored while idle.
            return _operation != null && _operation.HandleMouseMove(e);
        }

        protected override bool HandleMouseUp(MouseEventArgs e)
        {
            if (_operation == null)
                return false;

            _operation.HandleMouseUp(e);

            // Topology edits last for one press-drag-release. A create operation persists across
            // clicks until it is committed or cancelled.
            if (IsEditingTopology)
                SetOperation(null);

            return true;
        }

        #endregion

        protected override void InitializeAreaRenderer(AreaRenderer renderer)
        {
            base.InitializeAreaRenderer(renderer);
            // An active operation takes over selection drawing. Otherwise the arc of the selected
            // area is highlighted, if there is one.
            if (_operation != null)
            {
                _operation.InitializeAreaRenderer(renderer);
            }
            else
            {
                // Select whatever is at SelectedAreaIndex.
                var selectedAreaIndex = AreaManager.SelectedAreaIndex;
                if (selectedAreaIndex >= 0)
                    renderer.SetSelectedArc(AreaManager.ArcAt(selectedAreaIndex), -1, false);
            }
        }

        /// <summary>
        /// The old operation is unhooked before the field changes so that its events stop reaching
        /// the editor. Listeners are then told CanCreateArea may have changed, and Status is copied
        /// from the new operation.
        /// </summary>
        private void SetOperation(AreaEditorOperation operation)
        {
            UnhookOperation();
            _operation = operation;
            HookOperation();
            RaisePropertyChanged(CanCreateAreaPropertyName);
            UpdateStatusFromOperation();
        }

        private void UnhookOperation()
        {
            if (_operation != null)
                _operation.PropertyChanged -= Operation_PropertyChanged;
        }

        private void HookOperation()
        {
            if (_operation != null)
                _operation.PropertyChanged += Operation_PropertyChanged;
        }

        private void Operation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case AreaEditorOperation.StatusPropertyName:
                    UpdateStatusFromOperation();
                    break;
                // When a create operation becomes able or unable to complete, CanCreateArea
                // changes, so its change is raised again.
                case nameof(CreateAreaOperation.CanComplete):
                    RaisePropertyChanged(CanCreateAreaPropertyName);
                    break;
            }
        }

        private void UpdateStatusFromOperation()
        {
            // When idle, the status is empty.
            Status = _operation == null ? string.Empty : _operation.Status;
        }

        #region FeatureEditor overrides

        public override void CompleteCurrentOperation()
        {
            TryCommitCreatedArea();
        }

        private void TryCommitCreatedArea()
        {
            // This does nothing unless an area is being created.
            if (_operation is CreateAreaOperation operation)
            {
                // Break our linkage to the operation before completing it.
                // Otherwise the memory can never be collected
                // because we hooked this.Operation_PropertyChanged.
                SetOperation(null);

                operation.Complete();
            }
        }

        public override bool CanCloseHostDialog()
        {
            // Closing is never blocked. An unfinished create operation is not committed here.
            return true;
        }

        public override string InstructionsTitle => "Add Area";

        public override string InstructionsBody =>
            @"* Click on the map to add points to the new area.
* Click and drag existing points to adjust their location.
* Hold Ctrl while clicking existing points to delete.
* Hold Ctrl and Shift while dragging to pan map.";

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the AreaManager event subscribed in the constructor.
                AreaManager.SelectionChanged -= AreaManager_SelectionChanged;
            }
            base.Dispose(disposing);
        }
    }
}
