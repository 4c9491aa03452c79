using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalvaTro.Base;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// The WPF presentation helpers the views call: thickness checks, layout rounding and rectangle arithmetic as a WPF
/// border does them, stretch scaling, brush opacity, alignment mapping, tree and window lookup, bitmap and size
/// conversion, and WPF dialogs shown from Windows Forms.
/// </summary>
public static class Presentation
{
    /// <summary>
    /// True when every side is a finite number and not negative, except the sides flagged true, which may be
    /// negative (a margin may pull left and right, a border may not).
    /// </summary>
    public static bool IsThicknessValid(Thickness thickness, bool left, bool top, bool right, bool bottom)
    {
        return IsLengthValid(thickness.Left, left) && IsLengthValid(thickness.Top, top)
            && IsLengthValid(thickness.Right, right) && IsLengthValid(thickness.Bottom, bottom);
    }

    /// <summary>As IsThicknessValid, for the four corners.</summary>
    public static bool IsCornerRadiusValid(CornerRadius radius, bool topLeft, bool topRight, bool bottomRight, bool bottomLeft)
    {
        return IsLengthValid(radius.TopLeft, topLeft) && IsLengthValid(radius.TopRight, topRight)
            && IsLengthValid(radius.BottomRight, bottomRight) && IsLengthValid(radius.BottomLeft, bottomLeft);
    }

    private static bool IsLengthValid(double value, bool allowNegative)
    {
        return !double.IsNaN(value) && !double.IsInfinity(value) && (allowNegative || value >= 0.0);
    }

    public static bool AreUniformCorners(CornerRadius radius)
    {
        return DoubleUtil.AreClose(radius.TopLeft, radius.TopRight)
            && DoubleUtil.AreClose(radius.TopLeft, radius.BottomRight)
            && DoubleUtil.AreClose(radius.TopLeft, radius.BottomLeft);
    }

    /// <summary>Sets a brush's opacity where it can still change (not null, not frozen).</summary>
    public static void SetBrushOpacity(Brush brush, double opacity)
    {
        if (brush != null && !brush.IsFrozen)
        {
            brush.Opacity = opacity;
        }
    }

    public static Size RoundLayoutSize(Size size, double dpiScaleX, double dpiScaleY)
    {
        return new Size(RoundLayoutValue(size.Width, dpiScaleX), RoundLayoutValue(size.Height, dpiScaleY));
    }

    /// <summary>
    /// The horizontal and vertical scale that fits content of <paramref name="contentSize"/> into
    /// <paramref name="availableSize"/> under the stretch rules of a WPF Image or Viewbox; an infinite available
    /// dimension does not constrain.
    /// </summary>
    public static Size ComputeScaleFactor(Size availableSize, Size contentSize, Stretch stretch, StretchDirection stretchDirection)
    {
        var scaleX = 1.0;
        var scaleY = 1.0;
        var widthConstrained = !double.IsPositiveInfinity(availableSize.Width);
        var heightConstrained = !double.IsPositiveInfinity(availableSize.Height);

        if ((stretch == Stretch.Uniform || stretch == Stretch.UniformToFill || stretch == Stretch.Fill)
            && (widthConstrained || heightConstrained))
        {
            scaleX = DoubleUtil.IsZero(contentSize.Width) ? 0.0 : availableSize.Width / contentSize.Width;
            scaleY = DoubleUtil.IsZero(contentSize.Height) ? 0.0 : availableSize.Height / contentSize.Height;

            if (!widthConstrained)
            {
                scaleX = scaleY;
            }
            else if (!heightConstrained)
            {
                scaleY = scaleX;
            }
            else
            {
                switch (stretch)
                {
                    case Stretch.Uniform:
                        scaleX = scaleY = Math.Min(scaleX, scaleY);
                        break;
                    case Stretch.UniformToFill:
                        scaleX = scaleY = Math.Max(scaleX, scaleY);
                        break;
                }
            }

            switch (stretchDirection)
            {
                case StretchDirection.UpOnly:
                    scaleX = Math.Max(1.0, scaleX);
                    scaleY = Math.Max(1.0, scaleY);
                    break;
                case StretchDirection.DownOnly:
                    scaleX = Math.Min(1.0, scaleX);
                    scaleY = Math.Min(1.0, scaleY);
                    break;
            }
        }

        return new Size(scaleX, scaleY);
    }

    /// <summary>The scale at which the visual is shown in its window (1 when it is not shown).</summary>
    public static double ViewboxScaleFactor(Visual visual)
    {
        var source = PresentationSource.FromVisual(visual);
        if (source?.RootVisual == null || ReferenceEquals(source.RootVisual, visual))
        {
            return 1.0;
        }

        var bounds = visual.TransformToAncestor(source.RootVisual).TransformBounds(new Rect(0, 0, 1, 1));
        return bounds.Width;
    }

    public static HorizontalAlignment ContentAlignmentToHorizontalAlignment(ContentAlignment alignment)
    {
        switch (alignment)
        {
            case ContentAlignment.TopLeft:
            case ContentAlignment.MiddleLeft:
            case ContentAlignment.BottomLeft:
                return HorizontalAlignment.Left;
            case ContentAlignment.TopRight:
            case ContentAlignment.MiddleRight:
            case ContentAlignment.BottomRight:
                return HorizontalAlignment.Right;
            default:
                return HorizontalAlignment.Center;
        }
    }

    public static VerticalAlignment ContentAlignmentToVerticalAlignment(ContentAlignment alignment)
    {
        switch (alignment)
        {
            case ContentAlignment.TopLeft:
            case ContentAlignment.TopCenter:
            case ContentAlignment.TopRight:
                return VerticalAlignment.Top;
            case ContentAlignment.BottomLeft:
            case ContentAlignment.BottomCenter:
            case ContentAlignment.BottomRight:
                return VerticalAlignment.Bottom;
            default:
                return VerticalAlignment.Center;
        }
    }

    public static Window GetParentWindow(this DependencyObject element)
    {
        return Window.GetWindow(element);
    }

    /// <summary>The handle of the window the visual is shown in (zero when it is not shown).</summary>
    public static IntPtr HandleFromVisual(Visual visual)
    {
        return PresentationSource.FromVisual(visual) is HwndSource source ? source.Handle : IntPtr.Zero;
    }

    /// <summary>Renders the element, at its current size, into a bitmap; frozen when asked.</summary>
    public static ImageSource ImageFromVisual(UIElement element, bool freeze)
    {
        var width = Math.Max(1, (int)Math.Ceiling(element.RenderSize.Width));
        var height = Math.Max(1, (int)Math.Ceiling(element.RenderSize.Height));
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);
        if (freeze)
        {
            bitmap.Freeze();
        }
        return bitmap;
    }

    /// <summary>
    /// Copies a GDI+ bitmap, alpha included, into a frozen WPF bitmap that no longer depends on it.
    /// </summary>
    public static BitmapSource GdiBitmapToWpf(System.Drawing.Bitmap bitmap)
    {
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        stream.Position = 0;

        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        return image;
    }

    /// <summary>Loads an image file as a 32-bit premultiplied GDI+ bitmap of the given size.</summary>
    public static System.Drawing.Bitmap LoadGdiBitmap(string path, int width, int height)
    {
        using var source = System.Drawing.Image.FromFile(path);
        var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
        {
            graphics.DrawImage(source, 0, 0, width, height);
        }
        return bitmap;
    }

    /// <summary>
    /// Copies a GDI+ bitmap's pixels, as 32-bit premultiplied BGRA rows without padding, to a WPF back buffer
    /// of the same size (a locked Pbgra32 WriteableBitmap).
    /// </summary>
    public static void WriteGdiBitmapToWpfBackBuffer(System.Drawing.Bitmap bitmap, IntPtr backBuffer)
    {
        var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
        var data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        try
        {
            var rowBytes = bitmap.Width * 4;
            var row = new byte[rowBytes];
            for (var y = 0; y < bitmap.Height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, rowBytes);
                System.Runtime.InteropServices.Marshal.Copy(row, 0, backBuffer + y * rowBytes, rowBytes);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    /// <summary>
    /// Rounds a layout value to whole device pixels at the given DPI scale; NaN, infinite and unrepresentable
    /// results keep the value as it was.
    /// </summary>
    public static double RoundLayoutValue(double value, double dpiScale)
    {
        if (DoubleUtil.AreClose(dpiScale, 1.0))
        {
            return Math.Round(value);
        }

        var rounded = Math.Round(value * dpiScale) / dpiScale;
        return double.IsNaN(rounded) || double.IsInfinity(rounded) || DoubleUtil.AreClose(rounded, double.MaxValue)
            ? value
            : rounded;
    }

    public static Rect DeflateRect(Rect rect, Thickness thickness)
    {
        return new Rect(rect.Left + thickness.Left,
            rect.Top + thickness.Top,
            Math.Max(0.0, rect.Width - thickness.Left - thickness.Right),
            Math.Max(0.0, rect.Height - thickness.Top - thickness.Bottom));
    }

    public static Size CollapseThickness(Thickness thickness)
    {
        return new Size(thickness.Left + thickness.Right, thickness.Top + thickness.Bottom);
    }

    public static bool ThicknessIsUniform(Thickness thickness)
    {
        return DoubleUtil.AreClose(thickness.Left, thickness.Top)
            && DoubleUtil.AreClose(thickness.Left, thickness.Right)
            && DoubleUtil.AreClose(thickness.Left, thickness.Bottom);
    }

    public static bool ThicknessIsZero(Thickness thickness)
    {
        return DoubleUtil.IsZero(thickness.Left) && DoubleUtil.IsZero(thickness.Top)
            && DoubleUtil.IsZero(thickness.Right) && DoubleUtil.IsZero(thickness.Bottom);
    }

    /// <summary>
    /// True when the size has no area (an arc of this size draws nothing).
    /// </summary>
    public static bool SizeIsZero(Size size)
    {
        return DoubleUtil.IsZero(size.Width) || DoubleUtil.IsZero(size.Height);
    }

    /// <summary>The parent of an element in the visual tree, else in the logical tree (null at the root).</summary>
    public static DependencyObject? GetParent(DependencyObject element)
    {
        var parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(element)
            : null;
        return parent ?? LogicalTreeHelper.GetParent(element);
    }

    /// <summary>The element itself when it is a <typeparamref name="T"/>, else its nearest such ancestor (or null).</summary>
    public static T? FindAncestorOrSelf<T>(DependencyObject? element) where T : DependencyObject
    {
        while (element != null)
        {
            if (element is T found)
            {
                return found;
            }
            element = GetParent(element);
        }
        return null;
    }

    /// <summary>A font size in WPF pixels (1/96 inch) as points (1/72 inch).</summary>
    public static double PixelsToPoints(double pixels)
    {
        return pixels * 72.0 / 96.0;
    }

    public static Size GdiSizeToWpfSize(System.Drawing.Size size)
    {
        return new Size(size.Width, size.Height);
    }

    /// <summary>A WPF size as a GDI+ size, each side rounded to whole pixels.</summary>
    public static System.Drawing.Size WpfSizeToGdiSize(Size size)
    {
        return new System.Drawing.Size((int)Math.Round(size.Width), (int)Math.Round(size.Height));
    }

    /// <summary>Reads an image file's width and height in pixels without loading the whole picture.</summary>
    public static void GetImageDimensions(string path, out double width, out double height)
    {
        using var stream = File.OpenRead(path);
        var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
        width = frame.PixelWidth;
        height = frame.PixelHeight;
    }

    /// <summary>The bounds a window has, or returns to, in its normal (not minimized or maximized) state.</summary>
    public static Rect NormalWindowStateBounds(Window window)
    {
        return window.WindowState == WindowState.Normal
            ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
            : window.RestoreBounds;
    }

    /// <summary>
    /// When the element's value of <paramref name="property"/> fails validation, puts back the value of its bound
    /// source, so the entry does not stay invalid.
    /// </summary>
    public static void RevertIfHasError(FrameworkElement element, DependencyProperty property)
    {
        if (Validation.GetHasError(element))
        {
            element.GetBindingExpression(property)?.UpdateTarget();
        }
    }

    /// <summary>A WPF window as the Windows Forms owner of a WinForms dialog (its handle; zero when it has none).</summary>
    public static System.Windows.Forms.IWin32Window GetIWin32Window(this Window window)
    {
        return new Win32Window(window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle);
    }

    /// <summary>
    /// Shows a WPF window modally over a Windows Forms control: owned by the control's form when
    /// <paramref name="parent"/> is true (centred on it), else by the control's own window; with
    /// <paramref name="disableOwnerWhileOpen"/> the form is disabled until the window closes.
    /// </summary>
    public static bool? ShowDialogFromWinForms(this Window dialog, System.Windows.Forms.Control owner, bool parent = true, bool disableOwnerWhileOpen = false)
    {
        System.Windows.Forms.Control? ownerControl = owner == null ? null : parent ? owner.FindForm() ?? owner : owner;
        if (ownerControl != null)
        {
            new WindowInteropHelper(dialog).Owner = ownerControl.Handle;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        var form = owner?.FindForm();
        var disabled = disableOwnerWhileOpen && form != null && form.Enabled;
        if (disabled)
        {
            form!.Enabled = false;
        }
        try
        {
            return dialog.ShowDialog();
        }
        finally
        {
            if (disabled)
            {
                form!.Enabled = true;
                form.Activate();
            }
        }
    }

    private sealed class Win32Window : System.Windows.Forms.IWin32Window
    {
        public Win32Window(IntPtr handle) => Handle = handle;

        public IntPtr Handle { get; }
    }
}

/// <summary>
/// The eight radii of a rounded border, measured along the edges from each corner (LeftTop: along the top edge from
/// the top-left corner; TopLeft: down the left edge from it, and so on). Outer radii grow by half the border
/// thickness on each side; inner radii shrink by it, never below zero.
/// </summary>
public struct BorderRadii
{
    public double LeftTop;
    public double TopLeft;
    public double TopRight;
    public double RightTop;
    public double RightBottom;
    public double BottomRight;
    public double BottomLeft;
    public double LeftBottom;

    public BorderRadii(CornerRadius radii, Thickness borders, bool outer)
    {
        var left = 0.5 * borders.Left;
        var top = 0.5 * borders.Top;
        var right = 0.5 * borders.Right;
        var bottom = 0.5 * borders.Bottom;

        if (outer)
        {
            LeftTop = DoubleUtil.IsZero(radii.TopLeft) ? 0.0 : radii.TopLeft + left;
            TopLeft = DoubleUtil.IsZero(radii.TopLeft) ? 0.0 : radii.TopLeft + top;
            TopRight = DoubleUtil.IsZero(radii.TopRight) ? 0.0 : radii.TopRight + top;
            RightTop = DoubleUtil.IsZero(radii.TopRight) ? 0.0 : radii.TopRight + right;
            RightBottom = DoubleUtil.IsZero(radii.BottomRight) ? 0.0 : radii.BottomRight + right;
            BottomRight = DoubleUtil.IsZero(radii.BottomRight) ? 0.0 : radii.BottomRight + bottom;
            BottomLeft = DoubleUtil.IsZero(radii.BottomLeft) ? 0.0 : radii.BottomLeft + bottom;
            LeftBottom = DoubleUtil.IsZero(radii.BottomLeft) ? 0.0 : radii.BottomLeft + left;
        }
        else
        {
            LeftTop = Math.Max(0.0, radii.TopLeft - left);
            TopLeft = Math.Max(0.0, radii.TopLeft - top);
            TopRight = Math.Max(0.0, radii.TopRight - top);
            RightTop = Math.Max(0.0, radii.TopRight - right);
            RightBottom = Math.Max(0.0, radii.BottomRight - right);
            BottomRight = Math.Max(0.0, radii.BottomRight - bottom);
            BottomLeft = Math.Max(0.0, radii.BottomLeft - bottom);
            LeftBottom = Math.Max(0.0, radii.BottomLeft - left);
        }
    }
}
