/*
 * Captures Text through ImageCapturer as a bitmap asynchronously when arranged, freezing it when
 * possible. The result is cached until Text changes and drawn stretched over RenderSize with the
 * component's opacity.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.PlayerViewChrome;
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class ChromeHtmlComponent : HtmlComponent
    {
        private ImageSource _image;

        protected override void HandleTextChanged()
        {
            _image = null;
            base.HandleTextChanged();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            EnsureImageCreated(finalSize);
            return finalSize;
        }

        /// <summary>
        /// Because this is async void, the arrange pass returns before the capture ends. The image
        /// is stored later and InvalidateVisual triggers a redraw, and failures are logged here
        /// since no caller can observe them. Sizes are truncated to whole pixels.
        /// </summary>
        private async void EnsureImageCreated(Size finalSize)
        {
            if (_image != null)
            {
                return;
            }

            try
            {
                var bitmapSource = await ImageCapturer.RunAsync(Text, (int) finalSize.Width, (int) finalSize.Height);
                // A null result is stored as is, and OnRender then draws nothing.
                if (bitmapSource?.CanFreeze == true)
                {
                    bitmapSource.Freeze();
                }

                _image = bitmapSource;
                InvalidateVisual();
            }
            catch (Exception caughtException)
            {
                Logger.Error("ChromeHtmlElement: Failed to capture image from browser.", caughtException);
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
