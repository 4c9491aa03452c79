/*
 * Paints one scheduled template region inside its owning FormatTemplateViewer and finds which
 * content name lies under a point. The owning viewer sets Bounds through CheckBounds and calls
 * RetrieveBackgroundImage once its handle exists. It then calls DoPaint with a Graphics translated
 * so that the region's top-left corner is the origin. DoPaint clips to a non-rectangular border,
 * fills the background colour and image, then draws a centred box holding the region name and one
 * line per scheduled content. The background image arrives from an asynchronous downloader and is
 * swapped in on the viewer's UI thread, after which only this region's bounds are invalidated.
 */
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;

namespace ContentManager.UI.Templates
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class FormatTemplateRegionViewer : IDisposable
    {
        private readonly FormatTemplateViewer _templateViewer;
        private readonly ScheduledFormatTemplateRegion _scheduledRegion;
        /// <summary>
        /// Region rectangle in the owning viewer's client coordinates, already scaled from template
        /// space.
        /// </summary>
        private Rectangle _bounds;

        /// <summary>
        /// Vertical gap in pixels between the caption and the first content line. Painting and
        /// hit-testing both use it, so the two layouts match.
        /// </summary>
        private const int HeadContentSpacing = 8;

        private Image? _bgImage;

        /// <summary>
        /// Used by every measure and draw call here: centred and NoWrap, so each caption or name
        /// stays on one line.
        /// </summary>
        protected StringFormat _format = new StringFormat();

        public FormatTemplateRegionViewer(FormatTemplateViewer templateViewer, ScheduledFormatTemplateRegion scheduledRegion)
        {
            _format.Alignment = StringAlignment.Center;
            _format.FormatFlags |= StringFormatFlags.NoWrap;

            this._templateViewer = templateViewer;
            this._scheduledRegion = scheduledRegion;
        }

        public FormatTemplateViewer TemplateViewer
        {
            get { return _templateViewer; }
        }

        public ScheduledFormatTemplateRegion ScheduledRegion { get { return _scheduledRegion; } }

        public Rectangle Bounds
        {
            get { return _bounds; }
            // Only the new rectangle is invalidated by this setter; the previous area is not
            // repainted here.
            set
            {
                _bounds = value;
                HandleBoundsChanged();
            }
        }

        private void HandleBoundsChanged() 
        {
            _templateViewer.Invalidate(_bounds);
        }

        protected virtual string HeadCaption
        { 
            get
            {
                return _scheduledRegion.Region.Name;
            }
        }

        private SizeF HeadCaptionSize(Graphics g)
        {
            // The region width is passed as the layout width, so a name wider than the region is
            // measured at most that wide.
            return g.MeasureString(HeadCaption, SystemFonts.CaptionFont, Bounds.Width, _format);
        }

        private SizeF ScheduledContentItemSize(ScheduledContent sc, Graphics g)
        {
            return g.MeasureString(sc.Name, SystemFonts.DefaultFont, Bounds.Width, _format);            
        }

        private SizeF ItemBackgroundSize(Graphics g)
        {
            // Box width is the widest of the caption and all content names. Height is the caption
            // height plus the spacing plus every name's height, e.g. a 20-high caption and three
            // 15-high names give 20 + 8 + 45 = 73.
            SizeF size = HeadCaptionSize(g);

            float hgt = size.Height + HeadContentSpacing;

            foreach (ScheduledContent sc in _scheduledRegion.ScheduledContents)
            {
                SizeF scSize = ScheduledContentItemSize(sc, g);

                if (scSize.Width > size.Width)
                    size.Width = scSize.Width;

                hgt += scSize.Height;
            }

            size.Height = hgt;

            return size;
        }

        private RectangleF CenteredRect(SizeF size)
        {
            // Centres horizontally in region-local coordinates with Y at 0; callers set Y
            // afterwards. With a 200-wide region and 120-wide text, X is 40.
            return new RectangleF((Bounds.Width - size.Width)/2, 0f, size.Width, size.Height);
        }

        /// <summary>
        /// ratio is the viewer-to-template scale from PaintRegionViewer and only scales the border
        /// clip path; e.ClipRectangle is already in region-local coordinates.
        /// </summary>
        internal void DoPaint(PaintEventArgs e, float ratio = 1f)
        {
            GraphicsState? gsBeforeBorderClip = null;

            // show region background
            FormatTemplateRegion region = _scheduledRegion.Region;

            if (region != null)
            {
                FormatTemplateRegionBorder border = region.Border;

                // Rectangular borders need no extra clip because the caller already clips to the
                // region's bounds.
                if (border != null && !border.IsRectangular())
                {
                    // clip if border is non-trivial
                    gsBeforeBorderClip = e.Graphics.Save();

                    using (GraphicsPath borderPath = FormatTemplateUtils.CalcRegionBorderPath(
                        border,
                        new Rectangle(new Point(0, 0), Bounds.Size),
                        ratio))
                    using (Region borderClip = new Region(borderPath))
                    {
                        e.Graphics.IntersectClip(borderClip);
                    }
                }

                FormatTemplateUtils.PaintBackgroundColor(e, Signage.Regions.RegionPlayer.BackgroundColorFromRegion(region));
            }
            // Drawn over the colour and stretched to the whole region size, not just the clip
            // rectangle.
            if (_bgImage != null)
                FormatTemplateUtils.PaintBackgroundImage(e, _bgImage, Bounds.Size);

            SizeF size = ItemBackgroundSize(e.Graphics);
            RectangleF layoutRect = CenteredRect(size);
            // The opaque box behind the text is drawn after any background image, so the caption
            // and names sit on a plain fill.
            e.Graphics.FillRectangle(SystemBrushes.Control, layoutRect);
            
            SizeF captionSize = HeadCaptionSize(e.Graphics);
            RectangleF caption = CenteredRect(captionSize);
            e.Graphics.DrawString(HeadCaption, SystemFonts.CaptionFont, SystemBrushes.ControlText, caption, _format);

            // Content lines start below the caption at the same offset ItemBackgroundSize assumed.
            float y = captionSize.Height + HeadContentSpacing;

            DateTime now = Util.TimeSource.Current.Now;

            foreach (ScheduledContent sc in _scheduledRegion.ScheduledContents)
            {
                SizeF scSize = ScheduledContentItemSize(sc, e.Graphics);
                RectangleF scRect = CenteredRect(scSize);
                scRect.Y = y;

                // Names of content scheduled to occur at the current time use the normal text
                // colour; the rest are greyed.
                Brush brush = Recurrence.ScheduleOccursOn(sc, now)
                    ? SystemBrushes.ControlText
                    : SystemBrushes.GrayText;
                e.Graphics.DrawString(sc.Name, SystemFonts.DefaultFont, brush, scRect, _format);
                y += scSize.Height;
            }

            // Restored only when the border clip was applied; the caller restores its own saved
            // state afterwards.
            if (gsBeforeBorderClip != null)
                e.Graphics.Restore(gsBeforeBorderClip);
        }

        private void DisposeBackgroundImage()
        {
            if (_bgImage != null)
            {
                _bgImage.Dispose();
                _bgImage = null;
            }
        }

        internal void RetrieveBackgroundImage(IPlayerContext context)
        {
            // The previous image is dropped first, so a skipped or failed download leaves the
            // region with no background image.
            DisposeBackgroundImage();

            if (_scheduledRegion is null)
                return;

            FormatTemplateRegion? region = _scheduledRegion.Region;
            if (region is null)
                return;

            DynamicUrl o = region.BackgroundUrl.GetResolved(context);

            if (!o.CanDownload(context))
                return;

            // Flash files are not downloaded, so the region shows no background image for them.
            if (!Util.IO.IsFlashFile(o.Path))
            {
                DynamicUrlDownloader downloader = new DynamicUrlDownloader(o, context, Signage.Settings.DownloadService);
                downloader.Completed += BackgroundImageDownloader_Completed;
                downloader.FatalError += BackgroundImageDownloader_FatalError;
                downloader.PerformAsyncExecution();
            }
        }

        private void BackgroundImageDownloader_Completed(object? sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            // The stream is decoded before the downloader is unhooked and disposed; a decode error
            // is logged and handled as no image.
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender!;

            Image? image;
            try
            {
                image = e.Value.Stream.ImageFromStream();
            }
            catch (Exception ex)
            {
                Logger.Warn("FormatTemplateRegionViewer: error reading background image.", ex);
                image = null;
            }

            BackgroundImageRetrieved(image);
            DisposeDownloader(downloader);
        }

        private void BackgroundImageRetrieved(Image? image)
        {
            // A null image changes nothing, and the old image was already disposed by
            // RetrieveBackgroundImage.
            if (image is null)
                return;

            // Download events may arrive off the UI thread; the call is re-posted to the viewer's
            // thread so the image is swapped where painting reads it.
            if (_templateViewer.InvokeRequired)
                _templateViewer.BeginInvoke(BackgroundImageRetrieved, image);
            else
            {
                DisposeBackgroundImage();
                _bgImage = image;
                _templateViewer.Invalidate(Bounds);
            }
        }

        private void BackgroundImageDownloader_FatalError(object? sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            if (_templateViewer.IsDisposed)
                return;

            Exception ex = e.Value;
            Logger.Warn("FormatTemplateRegionViewer: Error downloading background image. " + ex.Message, ex);
            DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender!;
            DisposeDownloader(downloader);
            BackgroundImageRetrieved(null);
        }

        private void DisposeDownloader(DynamicUrlDownloader? downloader)
        {
            if (downloader is not null)
            {
                // Handlers are removed before disposal so the downloader no longer refers to this
                // viewer.
                downloader.Completed -= BackgroundImageDownloader_Completed;
                downloader.FatalError -= BackgroundImageDownloader_FatalError;
                downloader.Dispose();
            }
        }

        /// <summary>
        /// location is region-local. This repeats DoPaint's layout step by step, so any change to
        /// spacing, fonts or centring must be made in both. Returns the first content whose name
        /// rectangle holds the point, or null on the caption, the gap or outside every name.
        /// </summary>
        private ILevel? LevelFromLocation(Graphics g, Point location)
        {
            ILevel? found = null;

            SizeF captionSize = HeadCaptionSize(g);

            float y = captionSize.Height + HeadContentSpacing;

            foreach (ScheduledContent sc in _scheduledRegion.ScheduledContents)
            {
                SizeF scSize = ScheduledContentItemSize(sc, g);
                RectangleF scRect = CenteredRect(scSize);
                scRect.Y = y;

                if (scRect.Contains(location))
                {
                    found = sc;
                    break;
                }

                y += scSize.Height;
            }
            return found;
        }

        /// <summary>
        /// A temporary Graphics from the viewer is created only for text measurement and is
        /// disposed when the method returns.
        /// </summary>
        public ILevel? LevelFromLocation(Point location)
        {
            using Graphics g = _templateViewer.CreateGraphics();
            return LevelFromLocation(g, location);
        }

        /// <summary>
        /// Recomputes the scaled bounds from the template-space region bounds and the viewer's
        /// current size; setting Bounds also invalidates. A viewer without a region keeps empty
        /// bounds, so it is never painted or hit.
        /// </summary>
        internal void CheckBounds()
        {
            if (_scheduledRegion is null)
                return;

            Bounds = FormatTemplateUtils.ScaledRectangle(_scheduledRegion.Region.Bounds,
                _templateViewer.IsActualSize, _templateViewer.Size, _templateViewer.ScheduledTemplate.Template.Size);
        }

        #region IDisposable Members

        /// <summary>
        /// Passes false, so the managed background image is not touched during finalization.
        /// </summary>
        ~FormatTemplateRegionViewer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Perform tasks associated with disposing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of disposable members.
        /// </summary>
        /// <remarks>
        /// Subclasses should override, call the base class, and dispose of their own disposable members.
        /// </remarks>
        /// <param name="disposing">
        /// True is disposing as a result of a call to Dispose;
        /// false if disposing as a result of the garbage collector finalizing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the background image is owned here; the viewer and the scheduled region are
            // left alone.
            if (disposing)
            {
                DisposeBackgroundImage();
            }
        }

        #endregion
    }
}
