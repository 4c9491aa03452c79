/*
 * A flat, auto-sizing button that sets its own colours, border and padding in the constructor,
 * giving white fill, blue text and grey hover and press shades. Each styling property is
 * overridden or shadowed only to hide it from the designer's property grid and from serialization.
 * Releasing the left mouse button opens any attached ContextMenuStrip at the pointer, so the
 * button can act as a drop-down menu.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    class BlueMenuButton : Button
    {
        public BlueMenuButton()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.White;
            FlatAppearance.BorderColor = Color.FromArgb(214, 217, 220);
            FlatAppearance.MouseDownBackColor = Color.Gainsboro;
            FlatAppearance.MouseOverBackColor = Color.FromArgb(234, 236, 237);
            FlatStyle = FlatStyle.Flat;
            ForeColor = Color.FromArgb(2, 101, 196);
            Margin = Padding.Empty;
            Padding = new Padding(5, 2, 5, 2);
            // Must stay false, or the visual-style renderer paints the face and the BackColor
            // above is not shown.
            UseVisualStyleBackColor = false;
        }

        /// <summary>
        /// Hidden serialization keeps a form's designer code from writing these values. Designer
        /// code runs after this constructor, so a serialized value would replace the built-in
        /// style.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AutoSize { get { return base.AutoSize; } set { base.AutoSize = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoSizeMode AutoSizeMode { get { return base.AutoSizeMode; } set { base.AutoSizeMode = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color BackColor { get { return base.BackColor; } set { base.BackColor = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor { get { return base.ForeColor; } set { base.ForeColor = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FlatStyle FlatStyle { get { return base.FlatStyle; } set { base.FlatStyle = value; } }

        /// <summary>
        /// Only a getter is shadowed because FlatAppearance is a settable object, not a value. Its
        /// members were configured in the constructor.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new FlatButtonAppearance FlatAppearance { get { return base.FlatAppearance; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Padding { get { return base.Padding; } set { base.Padding = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool UseVisualStyleBackColor { get { return base.UseVisualStyleBackColor; } set { base.UseVisualStyleBackColor = value; } }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // Only the left button is handled here. Right-click keeps the standard Control
            // behaviour for a ContextMenuStrip.
            if (mevent.Button == MouseButtons.Left && null != ContextMenuStrip)
            {
                // mevent.Location is relative to this button, which is the coordinate space
                // Show(Control, Point) expects. The menu therefore opens where the pointer was
                // released.
                ContextMenuStrip.Show(this, mevent.Location);
            }
            // Called after the menu is shown so MouseUp subscribers and the button's normal
            // release handling still run.
            base.OnMouseUp(mevent);
        }
    }
}
