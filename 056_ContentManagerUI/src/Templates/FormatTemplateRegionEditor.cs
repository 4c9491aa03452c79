/*
 * Represents one template region as an element drawn on a template editor, not as a control of its
 * own. It keeps scaled bounds and paints onto the editor's Graphics: a fill, an optional clip, a
 * background image, a caption and a border. The background image is downloaded asynchronously, and
 * the results are marshalled back to the editor's thread before the image is swapped. Location and
 * size changes raise Move and Resize, and Invalidate asks the editor to repaint only this region's
 * area.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.Templates {
  public class FormatTemplateRegionEditor : ITrackable {
    private readonly FormatTemplateEditor _templateEditor;
    private readonly FormatTemplateRegion _region;
    private readonly IPlayerContext _context;

    #region renderer

    private FormatTemplateRegionEditor() : this(null, null, null) {
    }

    /// <summary>
    /// Used by DoPaint to centre the caption on each line; NoWrap keeps each caption line from
    /// wrapping.
    /// </summary>
    private readonly StringFormat _format = new StringFormat();
    private Image _backgroundImage;
    /// <summary>
    /// Guards the swap of _backgroundImage between the BackgroundImage setter and Dispose.
    /// </summary>
    private readonly object _lock = new object();

    public FormatTemplateRegionEditor(FormatTemplateEditor templateEditor, FormatTemplateRegion region, IPlayerContext context) {
      _format.Alignment = StringAlignment.Center;
      _format.FormatFlags |= StringFormatFlags.NoWrap;

      _templateEditor = templateEditor;
      _region = region;
      _context = context;
    }

    public FormatTemplateRegion Region => _region;

    public void UpdateFromRegionProperties() {
      if (_region != default(FormatTemplateRegion)) {
        // TemplateScale converts template units to editor pixels, and the int casts truncate. For
        // example, with scale 0.5 a region at X 301 lands at pixel 150.
        var scale = _templateEditor.TemplateScale;
        Bounds = new Rectangle((int)(scale * (decimal)_region.X), (int)(scale * (decimal)_region.Y), (int)(scale * (decimal)_region.Width), (int)(scale * (decimal)_region.Height));

        // When the URL has been removed, this is the only step that drops the old image, because
        // UpdateBackgroundImage starts no download for an empty URL. The setter disposes the
        // previous image.
        if (DynamicUrl.IsNullOrEmpty(_region.BackgroundUrl) && BackgroundImage != null) {
          BackgroundImage = null;
        }

        UpdateBackgroundImage(_context);
      }

      // Runs even when there is no region, so the current Bounds are still repainted.
      Invalidate();
    }

    /// <summary>
    /// Shows the region's unscaled template values on three lines, for example "Main\n(10, 20)\n640
    /// x 480".
    /// </summary>
    protected virtual string HeadCaption => string.Format("{0}\n({1}, {2})\n{3} x {4}", _region.Name, _region.X, _region.Y, _region.Width, _region.Height);

    public virtual void DoPaintBackground(PaintEventArgs e) {
      GraphicsState gs = null;
      if (_region != default(FormatTemplateRegion)) {
        var border = _region.Border;
        if (border != default(FormatTemplateRegionBorder) && !border.IsRectangular()) {
          // The saved state is restored at the end of the method, so the border clip does not
          // spill into painting done after this call.
          gs = e.Graphics.Save();
          using (var path = FormatTemplateUtils.CalcRegionBorderPath(border, Bounds, (float)_templateEditor.TemplateScale))
          using (var region = new Region(path)) {
            e.Graphics.IntersectClip(region);
          }
        }
        // Opacity is applied only when it is below 255 and the colour is not Transparent. Opacity
        // 128 on red gives half-transparent red, while Transparent stays fully transparent.
        using (var brush = new SolidBrush(_region.Opacity < 255 && _region.BackColor != Color.Transparent
                                            ? Color.FromArgb(_region.Opacity, _region.BackColor)
                                            : _region.BackColor)) {
          e.Graphics.FillRectangle(brush, Bounds);
        }
      }

      if (BackgroundImage != null) {
        var rect = new Rectangle(0, 0, BackgroundImage.Width, BackgroundImage.Height);
        // Stretches the whole source image into Bounds. When a clip was set above, the image is
        // also cut to the border shape.
        e.Graphics.DrawImage(BackgroundImage, Bounds, rect, GraphicsUnit.Pixel);
      }
      if (gs != null) {
        e.Graphics.Restore(gs);
      }
    }

    public virtual void DoPaint(PaintEventArgs e) {
      using (var font = new Font(SystemFonts.CaptionFont, FontStyle.Bold)) {
        e.Graphics.MeasureString(HeadCaption, font, Bounds.Width, _format);
        var textSizeF = e.Graphics.MeasureString(HeadCaption, font);
        // Centres the caption box at the top of the region, then pads it 2px on each side and 2px
        // at the bottom. With Bounds left 100 and width 200 and text width 80, X goes from 160 to
        // 158 and width from 80 to 84.
        var textLayoutRectF = new RectangleF(Bounds.Left + (Bounds.Width - textSizeF.Width) / 2f, Bounds.Top, textSizeF.Width, textSizeF.Height);
        textLayoutRectF.X -= 2;
        textLayoutRectF.Width += 4;
        textLayoutRectF.Height += 2;
        using (var bgBrush = new SolidBrush(Color.FromArgb(128, SystemColors.ActiveCaption))) {
          e.Graphics.FillRectangle(bgBrush, textLayoutRectF);
        }
        e.Graphics.DrawString(HeadCaption, font, SystemBrushes.ActiveCaptionText, textLayoutRectF, _format);
      }

      var scale = (float)_templateEditor.TemplateScale;
      var region = Region;

      var border = region.Border;
      // A border with thickness is drawn as is. A zero-thickness non-rectangular border gets a
      // focus outline along its path. Otherwise a plain focus rectangle marks the bounds.
      if (border != default(FormatTemplateRegionBorder) && border.Thickness > 0) {
        FormatTemplateUtils.DrawRegionBorder(border, Bounds, e.Graphics, new Point(0, 0), scale);

      } else if (border != default(FormatTemplateRegionBorder) && !border.IsRectangular()) {
        using (var path = FormatTemplateUtils.CalcRegionBorderPath(border, Bounds, scale)) {
          UiUtil.DrawFocusPath(e.Graphics, path, Region.BackColor);
        }

      } else {
        ControlPaint.DrawFocusRectangle(e.Graphics, Bounds, Color.Black, Region.BackColor);
      }
    }

    /// <summary>
    /// Each call starts a new downloader, and the Completed and FatalError handlers dispose it when
    /// they finish. The URL is resolved against the given context first.
    /// </summary>
    public void UpdateBackgroundImage(IPlayerContext context)
    {
      var backgroundUrl = _region.BackgroundUrl;
      if (!DynamicUrl.IsNullOrEmpty(backgroundUrl))
      {
        var imageDownloader = new DynamicUrlDownloader(DynamicUrlUtil.GetResolved(backgroundUrl, context), context, Signage.Settings.DownloadService);
        imageDownloader.Completed += EditorEventRowImageDownloader_Completed;
        imageDownloader.FatalError += EditorEventRowImageDownloader_FatalError;
        imageDownloader.PerformAsyncExecution();
      }
    }

    private void EditorEventRowImageDownloader_FatalError(object sender, Util.FieldEventArgs<DynamicUrlDownloadException> e)
    {
      // The downloader may raise this on another thread. The handler re-posts itself to the
      // editor's thread and returns, so the image and the repaint are only touched there.
      if (_templateEditor.InvokeRequired)
      {
        _templateEditor.BeginInvoke((Action<object, Util.FieldEventArgs<DynamicUrlDownloadException>>)
          EditorEventRowImageDownloader_FatalError, sender, e);
        return;
      }
      var imageDownloader = (DynamicUrlDownloader)sender;
      // Just log it. Image might have been corrupted or might come from an unsupported source.
      Logging.Logger.Warn("Error while setting background image. Image may be corrupted or unsupported.", e.Value);
      // The setter disposes whatever image was shown before.
      BackgroundImage = null;
      Invalidate();
      imageDownloader.Dispose();
    }

    private void EditorEventRowImageDownloader_Completed(object sender, Util.FieldEventArgs<DynamicUrlDownloadResult> e)
    {
      if (_templateEditor.InvokeRequired)
      {
        _templateEditor.BeginInvoke((Action<object, Util.FieldEventArgs<DynamicUrlDownloadResult>>)
          EditorEventRowImageDownloader_Completed, sender, e);
      }
      else
      {
        var imageDownloader = (DynamicUrlDownloader)sender;
        var image = UiUtil.ImageFromStream(e.Value.Stream);

        // Reassigning the same instance is skipped. Otherwise the old image is cleared and
        // disposed before the new one is set. If decoding yields null, the region is left with no
        // image.
        if (image != this.BackgroundImage)
        {
          if (this.BackgroundImage != null)
          {
            var oldImage = this.BackgroundImage;
            this.BackgroundImage = null;
            oldImage.Dispose();
          }

          if (image != null)
          {
            this.BackgroundImage = image;
            this.Invalidate();
          }
        }

        imageDownloader.Dispose();
      }
    }

    #region cw.EventImplement.cs

    #region Actual Events

    #region Event Move

    #region Event Move Handling

    public event EventHandler Move;

    #endregion

    #region Dispatcher

    /// <summary>
    /// Raised by the Location setter only when the value actually changes.
    /// </summary>
    protected virtual void OnMove(EventArgs e) {
      Move?.Invoke(this, e);
    }

    #endregion

    #endregion

    #region Event Resize

    public event EventHandler Resize;

    /// <summary>
    /// Raised by the Size setter only when the value actually changes.
    /// </summary>
    protected virtual void OnResize(EventArgs e) {
      Resize?.Invoke(this, e);
    }

    #endregion

    #endregion

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Standard dispose pattern: the finalizer calls Dispose(false), and both paths release the
    /// background image.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~FormatTemplateRegionEditor() {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing) {
      Image backgroundImage2Dispose;
      // The field is taken and cleared under the lock, and the image is disposed outside it, so a
      // concurrent setter cannot hand out an image that is being disposed.
      lock (_lock) {
        backgroundImage2Dispose = _backgroundImage;
        _backgroundImage = null;
      }

      if (backgroundImage2Dispose != null) {
        backgroundImage2Dispose.Dispose();
      }
    }

    #endregion

    /// <summary>
    /// Assigning an image hands it over to this editor. The previous image is disposed unless the
    /// same instance is assigned again.
    /// </summary>
    public Image BackgroundImage {
      get {
        return _backgroundImage;
      }
      set {
        Image backgroundImageToDispose = null;
        lock (_lock) {
          backgroundImageToDispose = _backgroundImage;
          _backgroundImage = value;
        }
        if (backgroundImageToDispose != null && value != backgroundImageToDispose) {
          backgroundImageToDispose.Dispose();
        }
      }
    }
    #endregion

    #region ITrackable Members

    private object _tag;

    public object Tag {
      get {
        return _tag;
      }
      set {
        _tag = value;
      }
    }

    #region Location

    private Point _location;

    public Rectangle Bounds {
      get {
        return new Rectangle(Location, Size);
      }
      // Location is set before Size, so Move can fire before Resize, and each fires only when its
      // own part changed.
      set {
        Location = value.Location;
        Size = value.Size;
      }
    }

    public Point Location {
      get {
        return _location;
      }
      set {
        if (_location != value) {
          _location = value;
          OnMove(EventArgs.Empty);
        }
      }
    }

    #endregion

    #region Size

    private Size _size;

    public Size Size {
      get {
        return _size;
      }
      set {
        if (_size != value) {
          _size = value;
          OnResize(EventArgs.Empty);
        }
      }
    }

    #endregion

    #endregion

    #region IUiElement

    /// <summary>
    /// Hands back the template editor that this region paints into.
    /// </summary>
    public Control Parent {
      get {
        return _templateEditor;
      }
    }

    /// <summary>
    /// Grows the area by the border thickness plus 1 on each side, so a thick border drawn outside
    /// Bounds is repainted too. For example, thickness 3 on (10,10) 100x50 invalidates (6,6)
    /// 108x58.
    /// </summary>
    public Rectangle Invalidate() {
      var rect = Bounds;
      if (_region != default(FormatTemplateRegion)) {
        var border = _region.Border;
        if (border != default(FormatTemplateRegionBorder)) {
          rect.Inflate(border.Thickness + 1, border.Thickness + 1);
        }
      }
      _templateEditor.Invalidate(rect);
      return rect;
    }

    #endregion
  }
}
