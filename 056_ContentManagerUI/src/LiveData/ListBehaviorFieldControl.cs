/*
 * Provides the sample field used by ListBehaviorControl. It replaces the base background drawing
 * with drawing that scales the image to fit the client area, keeps its aspect ratio, and anchors
 * it at the top-left.
 */
using System.Drawing;
using System.Windows.Forms;

using ContentManager.UI.Forms.LiveData;

namespace ContentManager.UI.LiveData
{
    internal class ListBehaviorFieldControl : FieldControl
    {
        /// <summary>
        /// There was no 'null' opton for ImageLayout (which was the default). We override to make sure the image fits the whole control.
        /// </summary>
        protected override void DrawBgImage(PaintEventArgs pevent)
        {
            if (base.BgImage != null)
            {
                Rectangle sourceRectangle = new Rectangle(0,0, base.BgImage.Width, base.BgImage.Height);
                Rectangle target;
                double targetRatio = (double)base.ClientRectangle.Width / base.ClientRectangle.Height;

                Size scaledImageSize;
                // For example, in a 200 by 100 client (ratio 2), a 400 by 100 image is wider than
                // the client, so it is drawn 200 by 50; a 100 by 100 image is not, so it is drawn
                // 100 by 100.
                if (sourceRectangle.Width / (double)sourceRectangle.Height > targetRatio)
                {
                    scaledImageSize = new Size(base.ClientRectangle.Width, (int)(sourceRectangle.Height * ((double)base.ClientRectangle.Width / sourceRectangle.Width)));
                }
                else
                {
                    scaledImageSize = new Size((int)(sourceRectangle.Width * ((double)base.ClientRectangle.Height / sourceRectangle.Height)), base.ClientRectangle.Height);
                }

                target = new Rectangle(base.ClientRectangle.Location, scaledImageSize);
                pevent.Graphics.DrawImage(base.BgImage, target, sourceRectangle, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Tells the base class not to resize this field when its background image is retrieved.
        /// </summary>
        protected override bool ResizeWhenBackgroundImageRetrieved { get { return false; } }

    }
}
