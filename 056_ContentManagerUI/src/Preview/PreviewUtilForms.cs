/*
 * Opens a modal preview window that plays a single content item through a preview controller, with
 * a zoom bar above the playback panel. The public entry builds a forms controller from the
 * playlist player service and passes it to the private overload. That overload lays out the
 * window, builds a one-item playlist and context, starts playback, wires zoom changes and Ctrl
 * shortcuts, and blocks in ShowDialog. The controller is disposed when the dialog closes or when
 * setup fails.
 */
using ContentManager.DataModel;
using ContentManager.UI.Controls;
using ContentManager.UI.ViewModels.Preview;
using Signage.Playlists;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Preview
{
    public static class PreviewUtilForms
    {
        /// <summary>
        /// Show preview windows form for <paramref name="content"/>.
        /// </summary>
        public static void PreviewContentItem(Content content, PlaylistPlayerService playlistPlayerService, Size contentSize, IDataLookupHelper dataHelper, ScheduledContent scheduledContent = null, Size? windowSize = null)
        {
            // A null content item opens nothing and creates no controller.
            if(content != null)
            {
                var previewController = PreviewControllerFactoryHost.HostedFactory.CreateForms(playlistPlayerService);
                PreviewContentItem(content, contentSize, dataHelper, scheduledContent, windowSize, previewController);
            }

        }

        private static void PreviewContentItem(Content content, Size contentSize, IDataLookupHelper cmDataHelper, ScheduledContent cmScheduledContent, Size? windowSize, IPreviewController previewController)
        {
            //NOTE: modeless seems to cause problems for preview-image editor poss due to race conditions with preview disposes & re-creates. Don't do this-
            ZoomControl zoom;
            // KeyPreview lets the form's KeyDown see key presses before the child controls, so the
            // zoom shortcuts work wherever focus is.
            using (Form frm = new Form
            {
                ControlBox = true,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                KeyPreview = true,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowIcon = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent,
                Text = "Preview"
            })
            {
                try
                {
                    zoom = new ZoomControl() { Location = new System.Drawing.Point(4, 4) };
                    zoom.HideLabel();
                    // The top strip holds the zoom control with a 4-pixel margin on each side,
                    // hence its height plus 8.
                    Panel panel2 = new Panel
                    {
                        Dock = DockStyle.Fill,
                        Height = zoom.Height + 8
                    };
                    panel2.Controls.Add(zoom);

                    Panel panel1 = new Panel { Size = contentSize, Dock = DockStyle.Fill };
                    // Panel1 is fixed and holds the zoom strip, so resizing the window only grows
                    // the playback panel; the container's initial size is the content size plus
                    // the strip height.
                    SplitContainer splitContainer1 = new SplitContainer
                    {
                        Dock = DockStyle.Fill,
                        FixedPanel = FixedPanel.Panel1,
                        IsSplitterFixed = true,
                        Orientation = Orientation.Horizontal,
                        Size = panel1.Size + new Size(0, panel2.Height),
                        SplitterDistance = panel2.Height,
                        SplitterWidth = 1
                    };
                    splitContainer1.Panel1.Controls.Add(panel2);
                    splitContainer1.Panel2.Controls.Add(panel1);
                    // An explicit window size wins; otherwise, if the strip were 38 pixels high, a
                    // 1920 by 1080 content item would give a client area of 1920 by 1118.
                    frm.ClientSize = windowSize ?? splitContainer1.Size;
                    frm.Controls.Add(splitContainer1);

                    var pwh = PreviewUtil.CreatePlaylistAndContextForContentPreview(content, contentSize, cmDataHelper, cmScheduledContent);

                    // Initialized with panel1 as its render target, then started.
                    previewController.Initialize(panel1, 0, null, pwh.PreviewPlaylist, pwh.Context, null, Guid.Empty);
                    previewController.IsActualSize = true;  // zoom control starts 'Fit' but image can start cut-off in (smaller) preview window
                    previewController.Start();

                    // Fit lets the controller scale the content to the panel; any other choice
                    // shows actual size at the chosen zoom level.
                    zoom.ZoomChanged += (sender, e) =>
                    {
                        if (zoom.IsFit)
                        {
                            previewController.IsActualSize = false;
                        }
                        else
                        {
                            previewController.IsActualSize = true;
                            previewController.Zoom = zoom.Zoom;
                        }
                    };

                    frm.KeyDown += (sender, e) => { HandleKeyDown(e, zoom); };

                    // Blocks until the window closes; the finally block then disposes the
                    // controller even if layout or setup threw.
                    frm.ShowDialog();
                }
                finally
                {
                    previewController.Dispose();
                }
            }
        }


        /// <summary>
        /// KeyData includes every modifier, so only exact Ctrl combinations match; Ctrl+Shift+1 or
        /// a plain plus does nothing.
        /// </summary>
        private static void HandleKeyDown(KeyEventArgs e, ZoomControl zoom)
        {
            // Ctrl with either the keypad key or the main-keyboard key maps to the same action.
            if (zoom != null)
            {
                // '+' for zoom in
                if ((e.KeyData == (Keys.Add | Keys.Control)) ||
                    (e.KeyData == (Keys.Oemplus | Keys.Control)))
                {
                    zoom.ZoomIn();
                    // Marks the key handled so it is not processed further, and skips the
                    // remaining checks.
                    e.Handled = true;
                    return;
                }
            }

            if (zoom != null)
            {
                // '-' for zoom out
                if ((e.KeyData == (Keys.Subtract | Keys.Control)) ||
                    (e.KeyData == (Keys.OemMinus | Keys.Control)))
                {
                    zoom.ZoomOut();
                    e.Handled = true;
                    return;
                }
            }

            if (zoom != null)
            {
                // '1' for zoom 100%
                if ((e.KeyData == (Keys.D1 | Keys.Control)) ||
                    (e.KeyData == (Keys.NumPad1 | Keys.Control)))
                {
                    zoom.ZoomActual();
                    e.Handled = true;
                    return;
                }
            }
        }
    }
}
