using ContentManager.Util;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Borderless form whose whole look comes from the bitmap given to SetBackground.
    /// </summary>
    public class TransparentForm : Form
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public TransparentForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransparentForm));
            this.SuspendLayout();
            //
            // TransparentForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TransparentForm";
            this.Text = string.Empty;
            this.ResumeLayout(false);
            ShowInTaskbar = false;
            this.PerformLayout();
        }

        /// <summary>
        /// Adds an extended window style bit to every handle this form creates.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x80000;
                return cp;
            }
        }

        /// <summary>
        /// Bitmaps that are not 32-bit with alpha are ignored, and the current background is left
        /// as it is.
        /// </summary>
        public void SetBackground(System.Drawing.Bitmap bitmap)
        {
            // Check the bitmap has an per-pixel alpha channel
            if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb && bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
            {
                return;
            }
            // Step 1: Get the device context for the desktop
            IntPtr desktopDc = ContentManager.Util.PInvoke.GetDC(System.IntPtr.Zero);

            // Step 2: Create a memory device context compatible with the desktop.
            IntPtr memoryDc = PInvoke.CreateCompatibleDC(desktopDc);

            // Step 3: Handles for the bitmap to alpha blend.
            IntPtr hBitmap = IntPtr.Zero, hOldBitmap = IntPtr.Zero;

            // Cleanup runs in reverse order. The old bitmap is selected back into the memory
            // context before the bitmap is deleted, because GDI cannot delete a bitmap that is
            // still selected.
            try
            {
                // Step 4: Create a bitmap and copy to memory dc.
                hBitmap = bitmap.GetHbitmap(System.Drawing.Color.FromArgb(0));

                // Step 5: Copy this bitmap to the memory dc.
                hOldBitmap = PInvoke.SelectObject(memoryDc, hBitmap);

                // Step 6: Copy and size of image.
                PInvoke.SIZE size = new PInvoke.SIZE(bitmap.Width, bitmap.Height);

                // Step 7: Point to top-left of bitmap
                PInvoke.POINT pointSource = new PInvoke.POINT(0, 0);

                // Step 8: New location of form?
                PInvoke.POINT topPos = new PInvoke.POINT(this.Left, this.Top);

                //// Step 9: UpdateLayeredWindow wants a blend function.
                PInvoke.BLENDFUNCTION blend = new PInvoke.BLENDFUNCTION();
                blend.BlendOp = PInvoke.AC_SRC_OVER;
                blend.BlendFlags = 0;
                // Full constant alpha leaves transparency to the bitmap's own per-pixel alpha.
                blend.SourceConstantAlpha = 0xff;
                blend.AlphaFormat = PInvoke.AC_SRC_ALPHA;

                // Step 10: Apply Bitmap to the form.
                PInvoke.UpdateLayeredWindow(this.Handle,
                    desktopDc, ref topPos, ref size, memoryDc, ref pointSource, 0, ref blend, 2);
            }
            finally
            {
                // Clean up: release the desktop dc.
                ContentManager.Util.PInvoke.ReleaseDC(IntPtr.Zero, desktopDc);

                // Release bitmap and memory.
                if (hBitmap != IntPtr.Zero)
                {
                    PInvoke.SelectObject(memoryDc, hOldBitmap);
                    ContentManager.Util.PInvoke.DeleteObject(hBitmap);
                }
                PInvoke.DeleteDC(memoryDc);
            }
        }
    }
}
