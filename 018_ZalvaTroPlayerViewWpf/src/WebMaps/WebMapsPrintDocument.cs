/*
 * Prints a map snapshot followed by route directions, spilling the text over as many pages as it
 * needs. The first page draws the image at the top-left of the margin bounds, scaled with
 * Forms.FittingSize only when it exceeds them, and starts the text 20 units below; later pages
 * carry text only. _directionsPos and _pageIndex carry progress between OnPrintPage calls.
 */
namespace ZalvaTro.PlayerViewWpf.WebMaps;

using System.Drawing.Printing;
using Download.Context;
using ContentManager.Util;
using Point = System.Drawing.Point;
using SizeF = System.Drawing.SizeF;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;

internal class WebMapsPrintDocument : PlayerPrintDocument
{
    private readonly Image _browserImage;
    private readonly string _directions;
    private readonly System.Drawing.Font _directionsFont = new ("Arial", 12);
    /// <summary>
    /// Index of the first directions character not yet printed.
    /// </summary>
    private int _directionsPos;
    private int _pageIndex;

    public WebMapsPrintDocument(Image browserImage, string directions,
        IPlayerContext context) : base(context)
    {
        _browserImage = browserImage;
        _directions = directions;
    }

    protected override void OnPrintPage(PrintPageEventArgs e)
    {
        base.OnPrintPage(e);
        var pos = e.MarginBounds.Location;

        if (_pageIndex == 0)
        {
            var fitInMargins = _browserImage.Width <= e.MarginBounds.Width
                               && _browserImage.Height <= e.MarginBounds.Height;
            Rectangle imgBounds = new (
                pos,
                fitInMargins
                    ? _browserImage.Size
                    : Forms.FittingSize(e.MarginBounds.Size, _browserImage.Size)
            );
            e.Graphics.DrawImage(_browserImage, imgBounds);
            pos.Offset(0, imgBounds.Height + 20);
        }

        // The text box spans the margin width and stops 20 units above the bottom margin. Example:
        // with margin top 100, bottom 1000 and image height 380, the text starts at 500 with
        // height 480.
        var directionsBounds = new SizeF(
            e.MarginBounds.Width,
            e.MarginBounds.Bottom - pos.Y - 20);
        var directionsSubstring = _directions[_directionsPos..];
        e.Graphics.MeasureString(
            directionsSubstring,
            _directionsFont, directionsBounds,
            global::System.Drawing.StringFormat.GenericTypographic,
            out var fittingCharsCount, out _);

        // When nothing fits, the job ends even if text remains; empty directions end it here on
        // the first page.
        if (fittingCharsCount > 0)
        {
            var visiblePartString = directionsSubstring[..fittingCharsCount];
            System.Drawing.RectangleF rect = new (pos, directionsBounds);
            e.Graphics.DrawString(visiblePartString, _directionsFont,
                System.Drawing.Brushes.Black, rect, global::System.Drawing.StringFormat.GenericTypographic);

            _directionsPos += fittingCharsCount;
            e.HasMorePages = _directionsPos < _directions.Length;
            _pageIndex++;
        }
        else
        {
            e.HasMorePages = false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _browserImage.Dispose();
            _directionsFont.Dispose();
        }

        base.Dispose(disposing);
    }
}
