/*
 * Keeps the form's client area at a fixed width-to-height ratio while the user drags its border.
 * WndProc sends each sizing message to HandleSizing. HandleSizing reads the proposed window
 * rectangle, recomputes one side from the other using Constraint and the border size, and writes
 * the adjusted rectangle back into the message.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI.Controls
{
    public class ConstrainedSizeForm : Form
    {
        /// <summary>
        /// Ratio of client width to client height; the default 1:1 keeps the client area square.
        /// </summary>
        private Size _constraint = new Size(1, 1);

        public Size Constraint
        {
            get
            {
                return _constraint;
            }
            set
            {
                // A zero component is refused because HandleSizing divides by both Height and
                // Width.
                if ((value.Height == 0) || (value.Width == 0))
                    throw new ArgumentException("Invalid constraint: " + value);
                _constraint = value;
            }
        }

        protected override void WndProc(ref Message m)
        {
            bool processed;

            // Sizing messages never reach base.WndProc, so the rectangle written back by
            // HandleSizing is the one Windows applies.
            if (m.Msg == (int)PInvoke.WindowMessages.WMSizing)
            {
                processed = true;
                HandleSizing(ref m);
            }
            else
            {
                processed = false;
            }

            if (!processed)
                base.WndProc(ref m);
        }

        private void HandleSizing(ref Message m)
        {
            var position = (PInvoke.RECT)m.GetLParam(typeof(PInvoke.RECT));
            var edge = (PInvoke.WindowsMessageWParam)m.WParam.ToInt32();

            // Size of the border and title bar, taken from the current form, so the ratio applies
            // to the client area only.
            Size formOverhead = Size.Subtract(this.Size, this.ClientSize);

            int totalHeight = (position.Bottom - position.Top);
            int totalWidth = (position.Right - position.Left);

            int usedHeight = totalHeight - formOverhead.Height;
            int usedWidth = totalWidth - formOverhead.Width;

            // Width that fits the proposed height, and height that fits the proposed width. With
            // Constraint 4:3, overhead 16x39 and a proposed height of 439, usedHeight is 400, so
            // targetWidth is 16+1600/3 = 549 after integer division.
            int targetWidth =
                formOverhead.Width +
                ((usedHeight * this.Constraint.Width) / this.Constraint.Height);
            int targetHeight =
                formOverhead.Height +
                ((usedWidth * this.Constraint.Height) / this.Constraint.Width);

            switch (edge)
            {
                // Dragging a single edge changes the other dimension. Top and bottom drags set the
                // width; left and right drags set the height. Bottom and right drags keep Left or
                // Top fixed, while top and left drags keep Right or Bottom fixed.
                case PInvoke.WindowsMessageWParam.WmszBottom:
                    position.Right = position.Left + targetWidth;
                    break;

                case PInvoke.WindowsMessageWParam.WmszTop:
                    position.Left = position.Right - targetWidth;
                    break;

                case PInvoke.WindowsMessageWParam.WmszRight:
                    position.Bottom = position.Top + targetHeight;
                    break;

                case PInvoke.WindowsMessageWParam.WmszLeft:
                    position.Top = position.Bottom - targetHeight;
                    break;

                default:
                    // For corner drags, the two targets are compared with the current form size.
                    // If the width target grows more, the height is recomputed; otherwise the
                    // width is. Either way the side opposite the dragged corner stays put.
                    if (targetWidth - this.Width > targetHeight - this.Height)
                    {
                        switch (edge)
                        {
                            case PInvoke.WindowsMessageWParam.Wmsz_BottomLeft:
                            case PInvoke.WindowsMessageWParam.Wmsz_BottomRight:
                                position.Bottom = position.Top + targetHeight;
                                break;

                            case PInvoke.WindowsMessageWParam.Wmsz_TopLeft:
                            case PInvoke.WindowsMessageWParam.Wmsz_TopRight:
                                position.Top = position.Bottom - targetHeight;
                                break;
                        }
                    }
                    else
                    {
                        switch (edge)
                        {
                            case PInvoke.WindowsMessageWParam.Wmsz_TopLeft:
                            case PInvoke.WindowsMessageWParam.Wmsz_BottomLeft:
                                position.Left = position.Right - targetWidth;
                                break;

                            case PInvoke.WindowsMessageWParam.Wmsz_TopRight:
                            case PInvoke.WindowsMessageWParam.Wmsz_BottomRight:
                                position.Right = position.Left + targetWidth;
                                break;
                        }
                    }

                    break;
            }

            // Copies the adjusted rectangle back over the one Windows passed in lParam.
            Marshal.StructureToPtr(position, m.LParam, true);
        }
    }
}
