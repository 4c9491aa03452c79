/*
 * Renders the HTML in Text once into a GDI+ bitmap at the arranged size, converts it to a WPF
 * image and freezes it when possible, then draws it stretched over RenderSize with the component's
 * opacity. The image is cached until Text changes, and later size changes reuse it. Nothing is
 * drawn while creation is skipped, which happens for sizes under one pixel or when the HTML
 * container can't be built.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.UtilWpf;
using static Logging;
using Size = System.Windows.Size;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class BuiltinHtmlComponent : HtmlComponent
    {
        private ImageSource _image;

        protected override void HandleTextChanged()
        {
            // Drops the cached image so the next arrange renders the new text.
            _image = null;
            base.HandleTextChanged();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            EnsureImageCreated(finalSize);
            return finalSize;
        }

        private void EnsureImageCreated(Size finalSize)
        {
            if (_image != null)
            {
                return;
            }

            // Sizes are truncated to whole pixels, so a width of 0.9 becomes 0 and is skipped; a
            // later arrange tries again.
            if ((int) finalSize.Width < 1 || (int) finalSize.Height < 1)
            {
                return;
            }

            var initialContainer = CreateInitialContainer();
            if (initialContainer == null)
            {
                return;
            }

            initialContainer.SetBounds(new RectangleF(0f, 0f, (float) finalSize.Width, (float) finalSize.Height));
            using (var bitmap = new Bitmap((int) finalSize.Width, (int) finalSize.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    UiUtil.SetHighQualityRendering(graphics);
                    try
                    {
                        // A failure while measuring is logged, and painting still goes ahead with
                        // the bounds already set.
                        initialContainer.MeasureBounds(graphics);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unexpected error while measuring HTML bounds for HTML \"" + initialContainer.DocumentSource +
                                     "\"", ex);
                    }

                    initialContainer.Paint(graphics);
                }

                _image = Presentation.GdiBitmapToWpf(bitmap);
                if (_image.CanFreeze)
                {
                    _image.Freeze();
                }
            }
        }

        /// <summary>
        /// Returns null, after logging, when the HTML can't be turned into a container.
        /// </summary>
        private System.Drawing.Html.InitialContainer CreateInitialContainer()
        {
            try
            {
                return new System.Drawing.Html.InitialContainer(Text);
            }
            catch (Exception caughtException)
            {
                Logger.Error("BuiltinTextElement: Failed to create HTML container.", caughtException);
                return null;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var image = _image;
            if (image == null)
            {
                return;
            }

            BeginApplyOpacity(dc);
            dc.DrawImage(image, new Rect(RenderSize));
            EndApplyOpacity(dc);
        }
    }
}
