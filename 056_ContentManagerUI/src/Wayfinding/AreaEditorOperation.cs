/*
 * Abstract base for one mouse gesture within an AreaEditor, such as creating an area or dragging
 * an arc point. Subclasses implement the down, move and up handlers. The base class gives them the
 * editor's area and path managers, Ctrl-key state, coordinate conversion and repaint. It also
 * keeps a Status string and raises PropertyChanged when it changes, which AreaEditor forwards to
 * its own Status.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    ///     A mouse action possibly interrupted by changes in the
    ///     editing environment, like mouse capture change.
    /// </summary>
    internal abstract class AreaEditorOperation : INotifyPropertyChanged
    {
        /// <summary>
        /// All of the helpers below forward to this editor, so an operation is tied to the editor
        /// that created it.
        /// </summary>
        private readonly AreaEditor _editor;

        #region Lifecycle

        public abstract bool HandleMouseDown(MouseEventArgs e);

        public abstract bool HandleMouseMove(MouseEventArgs e);

        public abstract bool HandleMouseUp(MouseEventArgs e);

        #endregion

        #region Properties

        public AreaEditorOperation(AreaEditor editor)
        {
            _editor = editor;
        }
        #endregion

        #region Functions

        protected bool IsControlKeyPressed => _editor.IsControlKeyPressed;

        protected AreaManager AreaManager => _editor.AreaManager;

        protected PathManager PathManager => _editor.PathManager;

        /// <summary>
        /// Converts the GDI point to the editor's point type, then maps it from device coordinates
        /// to floor-plan coordinates.
        /// </summary>
        protected PointD DeviceToActual(Point deviceP)
        {
            return _editor.DeviceToActual(ContentManager.Util.Forms.GdiPointToPointI(deviceP));
        }

        /// <summary>
        /// Scales a length rather than a point, for example to turn a hit tolerance into device
        /// pixels.
        /// </summary>
        protected double ActualToDevice(double actualDistance)
        {
            return _editor.ActualToDevice(actualDistance);
        }

        protected void Invalidate()
        {
            _editor.Invalidate();
        }

        

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public const string StatusPropertyName = nameof(Status);

        private string _status;

        public string Status
        {
            get { return _status; }
            protected set
            {
                // Null is stored as an empty string, so listeners never see null. Setting null
                // while the status is already empty raises nothing.
                if (value == null)
                {
                    value = string.Empty;
                }

                // The event is raised only on a real change, so repeating the same status does not
                // trigger another update in AreaEditor.
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged(StatusPropertyName);
                }
            }
        }

        /// <summary>
        /// By default, an operation adds nothing to the renderer setup done by the editor.
        /// </summary>
        public virtual void InitializeAreaRenderer(AreaRenderer renderer)
        {
        }
    }
}
