/*
 * Builds a modal preview window for one content item and plays it through a preview controller.
 * The public async method creates the controller from the current service host, passes it to the
 * private builder, and disposes it asynchronously once the modal window closes. The builder lays
 * out a zoom bar above a content panel in a split container. It then initializes the controller
 * against that panel with a playlist and context built for the content, and shows the window only
 * if initialization succeeded. Zoom-control changes and Ctrl key shortcuts then drive the
 * controller's scale.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Preview;
using Signage.Playlists;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI.Forms
{
    public static class PreviewUtilForms
    {
        public static async Task PreviewContentItem(Content content, PlaylistPlayerService playlistPlayerService, Size contentSize, IDataLookupHelper dataHelper,
            ScheduledContent scheduledContent = null, Size? windowSize = null)
        {
            // A null content returns without creating a controller or a window.
            if (content != null)
            {
                await using IPreviewController previewController = PreviewControllerServiceHost.Current.Create(playlistPlayerService);
                // This call blocks in ShowDialog, so the await using disposes the controller only
                // after the preview window closes.
                PreviewContentItem(content, contentSize, dataHelper, scheduledContent, windowSize, previewController);
            }
        }

        private static void PreviewContentItem(Content content, Size contentSize, IDataLookupHelper cmDataHelper, ScheduledContent cmScheduledContent, Size? windowSize, IPreviewController previewController)
        {
            using var f = new Form();
            f.ControlBox = true;
            f.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            f.KeyPreview = true;
            f.MaximizeBox = false;
            f.MinimizeBox = false;
            f.ShowIcon = false;
            f.ShowInTaskbar = false;
            f.StartPosition = FormStartPosition.CenterParent;
            f.Text = "Preview";

            var zoom = new Controls.ZoomControl { Location = new Point(4, 4) };
            zoom.HideLabel();

            // The height leaves a 4-pixel margin above and below the zoom control, which sits at
            // (4, 4).
            var panelZoom = new Panel { Dock = DockStyle.Fill, Height = zoom.Height + 8 };
            panelZoom.Controls.Add(zoom);

            var panelContent = new Panel { Size = contentSize, Dock = DockStyle.Fill };

            // Panel1 is fixed and the splitter sits at the zoom bar height, so resizing grows only
            // the content panel. Example: content 800x600 with a zoom control 24 high gives a zoom
            // panel of 32 and a container of 800x632.
            var sc = new SplitContainer
            {
                Dock = DockStyle.Fill,
                FixedPanel = FixedPanel.Panel1,
                IsSplitterFixed = true,
                Orientation = Orientation.Horizontal,
                Size = panelContent.Size + new Size(0, panelZoom.Height),
                SplitterDistance = panelZoom.Height,
                SplitterWidth = 1
            };

            sc.Panel1.Controls.Add(panelZoom);
            sc.Panel2.Controls.Add(panelContent);

            // An explicit windowSize overrides the size computed from content plus zoom bar.
            f.ClientSize = windowSize ?? sc.Size;
            f.Controls.Add(sc);

            PreviewData prevData = PreviewUtil.CreatePlaylistAndContextForContentPreview(content, contentSize, cmDataHelper, cmScheduledContent);
            previewController.Initialize(panelContent, 0, null, prevData.PreviewPlaylist, prevData.Context, null, Guid.Empty);
            // If initialization fails, no window is shown and the form is disposed at method exit.
            if (previewController.IsInitialized)
            {
                // The preview starts at actual size before any zoom change arrives.
                previewController.IsActualSize = true;
                previewController.Start();
                zoom.ZoomChanged += (sender, e) =>
                {
                    // Fit mode turns actual size off so the controller scales to the panel; any
                    // other mode applies the control's zoom value at actual size.
                    if (zoom.IsFit)
                        previewController.IsActualSize = false;
                    else
                    {
                        previewController.IsActualSize = true;
                        previewController.Zoom = zoom.Zoom;
                    }
                };

                // KeyPreview, set above, lets the form receive these keys before the focused child
                // control does.
                f.KeyDown += (sender, e) => HandleKeyDown(e, zoom);
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Maps Ctrl with plus, minus or 1, on the main keys or the numpad, to zoom in, zoom out
        /// and actual size. Only the first matching branch runs, and Handled stops further
        /// processing of that key.
        /// </summary>
        private static void HandleKeyDown(KeyEventArgs e, Controls.ZoomControl zoom)
        {
            // + or numpad +
            if (zoom != null && (e.KeyData == (Keys.Add | Keys.Control) || e.KeyData == (Keys.Oemplus | Keys.Control)))
            { zoom.ZoomIn(); e.Handled = true; return; }

            // - or numpad -
            if (zoom != null && (e.KeyData == (Keys.Subtract | Keys.Control) || e.KeyData == (Keys.OemMinus | Keys.Control)))
            { zoom.ZoomOut(); e.Handled = true; return; }

            // 1 or numpad 1
            if (zoom != null && (e.KeyData == (Keys.D1 | Keys.Control) || e.KeyData == (Keys.NumPad1 | Keys.Control)))
            { zoom.ZoomActual(); e.Handled = true; return; }
        }
    }
}
