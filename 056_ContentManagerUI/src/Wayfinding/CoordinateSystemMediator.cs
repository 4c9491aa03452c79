/*
 * Bridges the coordinate system editor and a property grid by translating between grid property
 * names and editor properties. When the grid asks for a value, the matching editor property is
 * read and converted for display. When the grid reports an edit, the value is converted back and
 * assigned to the editor, whose setters redraw and save. ReadFromSource loads a whole definition
 * into the editor and then refreshes the grid, and WriteToSource copies the editor's values into a
 * definition.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Provides communication between the coordinate system model <see cref="CoordinateSystemEditor"/> and
    /// the <see cref="PropertyGrid"/>.  Property grid updates the editor using descriptor and the editor tells
    /// the descriptor to update the property grid.
    /// </summary>
    internal class CoordinateSystemMediator : CustomDescriptorMediator
    {
        public CoordinateSystemMediator(CoordinateSystemDescriptor descriptor, CoordinateSystemEditor editor, PropertyGrid grid) : base(descriptor, editor, grid)
        {
        }

        public CoordinateSystemEditor Editor
        {
            // The cast holds because the editor passes itself as the source when it builds this
            // mediator.
            get { return (CoordinateSystemEditor)_source; }
        }

        /// <summary>
        /// Pixel points go out as System.Drawing.Point, and rotation, which the editor keeps in
        /// radians, goes out in degrees; an unknown name leaves value as it came in.
        /// </summary>
        protected override void HandleDescriptorValueRequested(string propertyName, ref object value)
        {
            switch (propertyName)
            {
                case "Pixel Origin":
                    value = Editor.OriginPixels.PointIToGdiPoint();
                    break;
                case "Real-World Origin":
                    value = Editor.OriginActual;
                    break;
                case "Pixel Scale Point":
                    value = Editor.ScalePointPixels.PointIToGdiPoint();
                    break;
                case "Real-World Scale Point":
                    value = Editor.ScalePointActual;
                    break;
                case "Rotation":
                    value = MathUtil.RadToDeg(Editor.Rotation);
                    break;
            }
        }

        /// <summary>
        /// Each case undoes the matching conversion in the request switch, so a grid entry of 90
        /// for Rotation sets about 1.5708 radians. Unknown names are ignored.
        /// </summary>
        protected override void HandleDescriptorValueChanged(string propertyName, object value)
        {
            switch (propertyName)
            {
                case "Pixel Origin":
                    Editor.OriginPixels = ContentManager.Util.Forms.GdiPointToPointI((System.Drawing.Point)value);
                    break;
                case "Real-World Origin":
                    Editor.OriginActual = (PointD)value;
                    break;
                case "Pixel Scale Point":
                    Editor.ScalePointPixels = ContentManager.Util.Forms.GdiPointToPointI((System.Drawing.Point)value);
                    break;
                case "Real-World Scale Point":
                    Editor.ScalePointActual = (PointD)value;
                    break;
                case "Rotation":
                    Editor.Rotation = MathUtil.DegToRad((double)value);
                    break;
            }
        }

        public void ReadFromSource(CoordinateSystemDefinition value)
        {
            using (BeginHandlingChangeFromSource())
            {
                Editor.Read(value);
            }
            InvalidateGrid();
            IsDirty = false;
        }

        public void WriteToSource(CoordinateSystemDefinition value)
        {
            Editor.Write(value);
        }
    }
}
