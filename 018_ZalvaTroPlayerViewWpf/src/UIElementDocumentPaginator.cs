/*
 * Prints one UIElement as a single-page document. Each page request renders the element to an
 * image, then wraps that image in a centered, top-aligned Image. The base paginator builds the
 * page from that Image. The image is scaled uniformly to fit the printer's content box but is
 * never enlarged.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf
{
  internal class UIElementDocumentPaginator : PlayerViewDocumentPaginator
  {
    public UIElementDocumentPaginator(UIElement element, Printer printer)
      : base(printer)
    {
      if (element == null)
        throw new ArgumentNullException("element");

      _element = element;
    }


    private readonly UIElement _element;

    /// <summary>
    /// Gets the UIElement to print.
    /// </summary>
    protected UIElement Element
    {
      get { return _element; }
    }


    public override int PageCount
    {
      get { return 1; }
    }


    public override bool IsPageCountValid
    {
      get { return true; }
    }


    public override DocumentPage GetPage(int pageNumber)
    {
      // With PageCount fixed at 1, every page number from 1 upward throws.
      if (pageNumber >= PageCount)
        throw new ArgumentException("Invalid page number. Maximum number of pages is " + PageCount + ".");

      Rect contentBox = ContentBox;

      ImageSource source = Presentation.ImageFromVisual(_element, true);

      // Each max size is the smaller of box and image, so a 1200-wide image in an 800-wide box is
      // capped at 800. DownOnly keeps a 400-wide image at 400.
      return CreateDocumentPage(
        new Image {
          Source = source,
          HorizontalAlignment = HorizontalAlignment.Center,
          VerticalAlignment = VerticalAlignment.Top,
          MaxWidth = Math.Min(contentBox.Width, source.Width),
          MaxHeight = Math.Min(contentBox.Height, source.Height),
          Stretch = Stretch.Uniform,
          StretchDirection = StretchDirection.DownOnly
        }
      );
    }
  }
}
