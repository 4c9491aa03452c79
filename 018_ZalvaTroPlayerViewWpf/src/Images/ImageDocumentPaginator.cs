using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Images
{
    /// <summary>
    /// WPF class for printing images in a UIElement.
    /// </summary>
    internal class ImageDocumentPaginator : UIElementDocumentPaginator
    {
        /// <summary>
        /// Constructor for the ImageDocumentPaginator class.
        /// </summary>
        /// <param name="imageSource">The image used to create an XPS document.</param>
        /// <param name="printer">The printer used for printing.</param>
        public ImageDocumentPaginator(ImageSource imageSource, Printer printer)
            : base(new Image { Source = imageSource, HorizontalAlignment = HorizontalAlignment.Center, Stretch = Stretch.Uniform }, printer)
        {
            // The Image is built in the base constructor call before this check runs, so a null
            // source is only rejected afterwards.
            if (imageSource == null) throw new System.ArgumentNullException("imageSource");
        }

        /// <summary>
        /// Gets the DocumentPage for the specified pageNumber.
        /// </summary>
        /// <param name="pageNumber">The zero-based page number of the document page that is needed.</param>
        /// <returns>
        /// A DocumentPage for the page specified by pageNumber.
        /// </returns>
        public override DocumentPage GetPage(int pageNumber)
        {
            // Only the upper bound is checked; negative page numbers are not rejected here.
            if (pageNumber >= PageCount)
            {
                throw new System.ArgumentException(
                    "Invalid page number. Maximum number of pages is " + this.PageCount + ".");
            }

            Image image = (Image)Element;
            Rect contentBox = this.ContentBox;
            // Capping at the source size keeps a small image at its natural size instead of
            // stretching it. For example, a 400-wide image in a 700-wide content box stays 400
            // wide.
            image.MaxWidth = System.Math.Min(contentBox.Width, image.Source.Width);
            image.MaxHeight = System.Math.Min(contentBox.Height, image.Source.Height);
            
            return CreateDocumentPage(Element);
        }
    }
}
