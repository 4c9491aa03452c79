/*
 * A Windows Forms control that shows a scheduled format template and one
 * FormatTemplateRegionViewer per scheduled content. It either keeps the template's own size or
 * fits the template's aspect ratio to its parent, and then rescales every region's bounds.
 * Creating the handle sizes the control and starts asynchronous background downloads for the
 * template and each region. Painting fills the template colour and image, then paints regions in
 * ascending ZIndex order and draws their borders. Hit-testing walks regions in the opposite order.
 */
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Templates
{
    public class FormatTemplateViewer : Control
    {
        private readonly IPlayerContext _context;
        private readonly ScheduledFormatTemplate _scheduledTemplate;

        private Image? _bgImage;

        /// <summary>
        /// Starts true, so until changed the control takes the template's own size.
        /// </summary>
        private bool _isActualSize = true;

        /// <summary>
        /// Keyed by ContentUniqueId; holds every region viewer that this control owns and disposes.
        /// </summary>
        private readonly IDictionary<Guid, FormatTemplateRegionViewer> _regionViewers =
            new Dictionary<Guid, FormatTemplateRegionViewer>();

        public FormatTemplateViewer(ScheduledFormatTemplate scheduledTemplate, IPlayerContext context)
        {
            DoubleBuffered = true;
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _scheduledTemplate = scheduledTemplate ?? throw new ArgumentNullException(nameof(scheduledTemplate));
            // Every scheduled content gets a viewer. Content that is not a
            // ScheduledFormatTemplateRegion yields a viewer with a null region, and a repeated
            // ContentUniqueId replaces the earlier entry.
            foreach (ScheduledContent sc in _scheduledTemplate.ScheduledContents)
            {
                _regionViewers[sc.ContentUniqueId] =
                    new FormatTemplateRegionViewer(this, sc as ScheduledFormatTemplateRegion);
            }
        }

        public ScheduledFormatTemplate ScheduledTemplate
        {
            get { return _scheduledTemplate; }
        }

        public bool IsActualSize
        {
            get { return _isActualSize; }
            set
            {
                // Setting the current value again does nothing, so no resize or repaint happens.
                if (_isActualSize != value)
                {
                    _isActualSize = value;
                    CheckSize();
                }
            }
        }

        internal void CheckSize()
        {
            // Without a parent there is nothing to fit against, so sizes stay unchanged;
            // OnHandleCreated calls this again.
            if (Parent is null)
                return;

            // Parent size serves as both the trial size and the limit, fitted by width first.
            // Region bounds are recomputed after this because they scale from the new Size.
            Size = FormatTemplateUtils.CorrectSize(Parent.Size, Parent.Size, false, _scheduledTemplate.Template.Size,
                _isActualSize, FormatTemplateUtils.ScaleRounding);

            foreach (FormatTemplateRegionViewer regionViewer in _regionViewers.Values)
            {
                regionViewer.CheckBounds();
                Invalidate(regionViewer.Bounds);
            }

            Invalidate();
        }

        private IList<FormatTemplateRegionViewer> RegionViewersFrontToBack()
        {
            var regionViewers = new List<FormatTemplateRegionViewer>(_regionViewers.Values);
            // higher z index goes to front
            regionViewers.Sort((r1, r2) => (r2.ScheduledRegion?.Region.ZIndex ?? 0) - (r1.ScheduledRegion?.Region.ZIndex ?? 0));
            return regionViewers;
        }

        public FormatTemplateRegionViewer? RegionViewerAtLocation(Point locRelativeToViewer)
        {
            FormatTemplateRegionViewer? found = null;

            // Returns the topmost region whose rectangular Bounds contains the point, or null, so
            // a point in a rounded corner still hits the region.
            foreach (FormatTemplateRegionViewer v in RegionViewersFrontToBack())
            {
                if (v.Bounds.Contains(locRelativeToViewer))
                {
                    found = v;
                    break;
                }
            }

            return found;
        }

        protected override CreateParams CreateParams
        {
            get { return base.CreateParams; }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Sizing runs here because the parent is set by now. Downloads start here because
            // their results come back through BeginInvoke, which needs a handle.
            CheckSize();
            RetrieveBackgroundImage(_scheduledTemplate, _context);
            foreach (FormatTemplateRegionViewer regionViewer in _regionViewers.Values)
            {
                regionViewer.RetrieveBackgroundImage(_context);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            var t = _scheduledTemplate.Template;
            if (t is not null)
            {
                // The template colour fills only the clip rectangle.
                FormatTemplateUtils.PaintBackgroundColor(e, Signage.Templates.TemplatePlayer.ComputeBackgroundColor(t));
            }

            if (_bgImage is not null)
            {
                Rectangle bgSrcRect = new Rectangle(0, 0, _bgImage.Width, _bgImage.Height);
                // Stretched over the whole client area regardless of the image's aspect ratio.
                e.Graphics.DrawImage(_bgImage, ClientRectangle, bgSrcRect, GraphicsUnit.Pixel);
            }

            // Ascending ZIndex, so higher regions are painted later and cover lower ones.
            foreach (FormatTemplateRegionViewer regionViewer in _regionViewers.Values.OrderBy(v => v.ScheduledRegion?.Region.ZIndex ?? 0))
            {
                PaintRegionViewer(e, regionViewer);
            }
        }

        private void DisposeBackgroundImage()
        {
            if (_bgImage != null)
            {
                _bgImage.Dispose();
                _bgImage = null;
            }
        }

        private void RetrieveBackgroundImage(ScheduledFormatTemplate scheduledTemplate, IPlayerContext context)
        {
            // The old image is disposed first, so having no template, a URL that cannot be
            // downloaded, or a Flash file leaves the control without a background image.
            DisposeBackgroundImage();

            if (scheduledTemplate is null)
                return;

            FormatTemplate? t = scheduledTemplate.Template;
            if (t is null)
                return;

            DynamicUrl o = t.BackgroundUrl.GetResolved(context);

            if (!o.CanDownload(context))
                return;

            if (!Util.IO.IsFlashFile(o.Path))
            {
                DynamicUrlDownloader downloader = new DynamicUrlDownloader(o, _context, Signage.Settings.DownloadService);
                downloader.Completed += BackgroundImageDownloader_Completed;
                downloader.FatalError += BackgroundImageDownloader_FatalError;
                downloader.PerformAsyncExecution();
            }
        }

        private void BackgroundImageDownloader_Completed(object? sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender!;

            Image? image;
            try
            {
                image = e.Value.Stream.ImageFromStream();
            }
            catch (Exception ex)
            {
                Logger.Warn("FormatTemplateViewer: error reading background image.", ex);
                image = null;
            }

            BackgroundImageRetrieved(image);
            DisposeDownloader(downloader);
        }

        private void BackgroundImageRetrieved(Image? image)
        {
            // Unlike the region viewer, a null image is applied here, clearing the background and
            // repainting.
            if (IsDisposed)
                return;

            // Marshals to the UI thread when called from the downloader's thread.
            if (InvokeRequired)
                BeginInvoke(BackgroundImageRetrieved, image);
            else
            {
                DisposeBackgroundImage();
                _bgImage = image;
                Invalidate();
            }
        }

        private void BackgroundImageDownloader_FatalError(object? sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            if (IsDisposed)
                return;

            Exception ex = e.Value;
            Logger.Warn("FormatTemplateViewer: Error downloading background image. " + ex.Message, ex);
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender!;
            DisposeDownloader(downloader);
            BackgroundImageRetrieved(null);
        }

        private void DisposeDownloader(DynamicUrlDownloader? downloader)
        {
            if (downloader is not null)
            {
                downloader.Completed -= BackgroundImageDownloader_Completed;
                downloader.FatalError -= BackgroundImageDownloader_FatalError;
                downloader.Dispose();
            }
        }

        private void PaintRegionViewer(PaintEventArgs e, FormatTemplateRegionViewer regionViewer)
        {
            PaintRegionViewer(e, regionViewer, Point.Empty);
        }

        private void PaintRegionViewer(PaintEventArgs e, FormatTemplateRegionViewer regionViewer, Point relativeTo)
        {
            // Scale from template pixels to this control, taken from height; e.g. 540 high for a
            // 1080 template gives 0.5. A zero, negative or NaN result falls back to 1.
            float ratio = (float)Height / ScheduledTemplate.Template.Height;
            ratio = ratio > 0 ? ratio : 1f;

            Rectangle r = regionViewer.Bounds;

            r.Offset(-relativeTo.X, -relativeTo.Y);
            // Regions outside the area being repainted are skipped.
            Rectangle intersection = Rectangle.Intersect(e.ClipRectangle, r);
            // Don't render if empty
            if (!intersection.IsEmpty)
            {
                var gs = e.Graphics.Save();
                Rectangle relativeBounds = intersection;
                // Example: region bounds at (100,50) sized 200×100 with clip (0,0,150,80) give
                // intersection (100,50,50,30) and translation (100,50). The region therefore
                // paints with clip (0,0,50,30) in its own coordinates.
                var translation = new Point(regionViewer.Bounds.Left - relativeTo.X,
                    regionViewer.Bounds.Top - relativeTo.Y);
                e.Graphics.TranslateTransform(translation.X, translation.Y);
                relativeBounds.Offset(-translation.X, -translation.Y);
                e.Graphics.SetClip(relativeBounds);
                using (PaintEventArgs newE = new PaintEventArgs(e.Graphics, relativeBounds))
                {
                    regionViewer.DoPaint(newE, ratio);
                }

                // Restored before the border so it is drawn in viewer coordinates without the
                // region clip, letting it extend past the region's bounds.
                e.Graphics.Restore(gs);

                // draw the border
                ScheduledFormatTemplateRegion? scheduledRegion = regionViewer.ScheduledRegion;
                if (scheduledRegion != null)
                {
                    FormatTemplateRegionBorder? border = scheduledRegion.Region.Border;
                    if (border != null)
                    {
                        FormatTemplateUtils.DrawRegionBorder(border, regionViewer.Bounds, e.Graphics, relativeTo, ratio);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the control's image and every region viewer before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeBackgroundImage();

                foreach (FormatTemplateRegionViewer regionViewer in _regionViewers.Values)
                {
                    regionViewer.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
