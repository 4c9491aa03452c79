/*
 * Loads and shows a floor image thumbnail in a dynamic URL list editor. Construction starts
 * retrieval at once: a content URL is first resolved through the download service's cached
 * document to the image content's own URL, and other URLs are downloaded directly. Download
 * callbacks decode the stream, dispose the downloader, and post the image, or null on failure,
 * through _syncer to HandleImageRetrieved. That method stores the image and notifies the view
 * model so the list redraws. Draw paints a scaled thumbnail at the left, with a status line of
 * loading, error loading or the image size beside it.
 */
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using static Logging;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
  internal class FloorImageListItem : DynamicUrls.DynamicUrlListEditorItem
  {
    public FloorImageListItem( DynamicUrl url, DynamicUrlListViewModel viewModel )
      : base( url, viewModel )
    {
      // Stays true until HandleImageRetrieved runs, so the item reads loading meanwhile.
      IsRetrievingImage = true;

      DynamicUrl resolvedUrl = base.Url.GetResolved( base.Context );

      // Content downloader required to resolve content URL.
      if( resolvedUrl.IsContent )
      {
        StrategyInfo strategies = StrategyInfo.Content;

        // Retrieval is asynchronous; the callback receives the cached document and resolves the
        // image URL from it.
        Signage.Settings.DownloadService.RequestCachedDocument( resolvedUrl, base.Context,
          strategies ).RetrieveOnceAsync( ( cachedDoc, error ) => HandleContentDownloaderRetrieved( cachedDoc ) );
      }

      // Issue HTTP weburls and local fileurls directly.
      else
      {
        // The unresolved url is passed, since RetrieveFloorImage resolves it against Context
        // itself.
        RetrieveFloorImage( url );
      }
    }

    private void RetrieveFloorImage( DynamicUrl url )
    {
      DynamicUrlDownloader downloader = new DynamicUrlDownloader( url.GetResolved( Context ),
        Context, Signage.Settings.DownloadService );

      downloader.Completed += ImageDownloader_Completed;
      downloader.FatalError += ImageDownloader_FatalError;

      downloader.PerformAsyncExecution();
    }

    /// <summary>
    /// Retrieves the floor image once we have retrieved the ContentDocument identified by the content URL.
    /// </summary>
    private void HandleContentDownloaderRetrieved( CachedDocument cachedDoc )
    {
      // Only a cached content document that has content is followed; in every other case no image
      // request is made.
      if( cachedDoc != null && cachedDoc.HasContent && cachedDoc.Strategy is ContentStrategy )
      {
        ImageContent content = cachedDoc.Strategy.Content as ImageContent;
        if( content != null )
        {
          var ImageContentUrl = content.DynamicUrl;
          // Second step: the image content's own URL is downloaded the same way as a direct URL.
          RetrieveFloorImage( ImageContentUrl );
        }
        else
        {
          Logger.Error( "Error retrieving wayfinding floor image URL \"" + cachedDoc.DynamicUrl );
        }
      }
    }

    private void ImageDownloader_Completed( object sender, FieldEventArgs<DynamicUrlDownloadResult> e )
    {
      // A callback arriving after disposal is dropped.
      if( IsDisposed )
      {
        return;
      }

      var downloader = (DynamicUrlDownloader)sender;

      Image image;

      try
      {
        // A decoding failure is logged and treated as a missing image, so the status becomes error
        // loading.
        image = e.Value.Stream.ImageFromStream();
      }
      catch( Exception ex )
      {
        Logger.Warn( "Wayfinding dialog: error reading floor image.", ex );
        image = null;
      }

      // The downloader's handlers are detached before it is disposed.
      DisposeDownloader( downloader );

      // The result is handed to HandleImageRetrieved through _syncer rather than stored here in
      // the downloader callback.
      _syncer.Post( HandleImageRetrieved, image );
    }

    private void ImageDownloader_FatalError( object sender, FieldEventArgs<DynamicUrlDownloadException> e )
    {
      if( IsDisposed )
      {
        return;
      }

      Exception ex = e.Value;

      Logger.Warn( "Wayfinding dialog: Error downloading floor image. " + ex.Message, ex );

      var downloader = (DynamicUrlDownloader)sender;

      DisposeDownloader( downloader );

      // A failed download still posts null, so the item leaves the loading state and shows error
      // loading.
      _syncer.Post<Image>( HandleImageRetrieved, null );
    }

    private void DisposeDownloader( DynamicUrlDownloader downloader )
    {
      if( downloader != null )
      {
        downloader.Completed -= ImageDownloader_Completed;
        downloader.FatalError -= ImageDownloader_FatalError;

        downloader.Dispose();
      }
    }

    private void HandleImageRetrieved( Image image )
    {
      // The item can be disposed between posting and this call; the image then has no owner and is
      // disposed here.
      if( IsDisposed )
      {
        if( image != null )
        {
          image.Dispose();
        }

        return;
      }

      IsRetrievingImage = false;
      Image = image;
      // Notifies the view model so the list redraws this item with its new image and status.
      ViewModel.RaiseItemChanged( this );
    }

    public bool IsRetrievingImage { get; private set; }
    public Image Image { get; private set; }
    public int ImageMargin { get; set; } = 4;

    /// <summary>
    ///  Prefix for the Image Size.
    /// </summary>
    private string StatusPrefix
    {
      get
      {
        // These give the status texts: [loading] while retrieving, and [error loading] once
        // retrieval ended without an image.
        if( IsRetrievingImage )
        {
          return "loading";
        }
        if( Image == null )
        {
          return "error loading";
        }

        return ContentManager.Util.Forms.SizeToText(Image.Size);
      }
    }

    public override string ToString()
    {
      // The bracketed status goes on the first line and the base item text on the next.
      return "[" + StatusPrefix + "]" + Environment.NewLine
        + base.ToString();
    }

    public override void Draw( DrawItemEventArgs e )
    {
      UiUtil.SetHighQualityRendering( e.Graphics );

      e.DrawBackground();

      // DrawImage returns the bounds left for the text, moved right past the thumbnail when one is
      // drawn.
      Rectangle textRect = DrawImage( e );

      using( Brush foreBrush = new SolidBrush( e.ForeColor ) )
      using( StringFormat format
        = new StringFormat( StringFormat.GenericDefault )
        {
          LineAlignment = StringAlignment.Center,
        } )
      {
        e.Graphics.DrawString( ToString(), e.Font, foreBrush, textRect, format );
      }

      e.DrawFocusRectangle();
    }

    private Rectangle DrawImage( DrawItemEventArgs e )
    {
      Rectangle retVal = e.Bounds;

      if( Image != null )
      {
        // Side of the square box the thumbnail must fit: the row height minus top and bottom
        // margins, e.g. 40 - 4 - 4 = 32.
        int padding = e.Bounds.Height - ImageMargin - ImageMargin;
        Size drawImageSize = ContentManager.Util.Forms.FittingSize( new Size( padding, padding ), Image.Size );

        // A zero-sized fit, as in a very short row, draws no image and leaves the whole row for
        // text.
        if( drawImageSize.Height > 0 && drawImageSize.Width > 0 )
        {
          int imageLeft = e.Bounds.Left + ImageMargin;
          // Centres the thumbnail vertically in the row.
          int imageTop = e.Bounds.Top + ( e.Bounds.Height - drawImageSize.Height ) / 2;

          e.Graphics.DrawImage( Image, new Rectangle( new Point( imageLeft, imageTop ), drawImageSize ) );

          // Text starts after margin, thumbnail and margin; a 32-wide thumbnail with margin 4
          // moves the text 40 pixels right.
          int imagePad = ImageMargin + drawImageSize.Width + ImageMargin;
          retVal.X += imagePad;
          retVal.Width -= imagePad;
        }
      }

      return retVal;
    }

    protected override void Dispose( bool disposing )
    {
      // A repeated Dispose returns early.
      if( IsDisposed )
      {
        return;
      }

      if( disposing )
      {
        var image = Image;

        // The property is cleared before the image is disposed, so the item no longer exposes it
        // afterwards.
        Image = null;

        if( image != null )
        {
          image.Dispose();
        }
      }

      base.Dispose( disposing );
    }

    private readonly SynchronizationHelper _syncer = new SynchronizationHelper();
  }
}
