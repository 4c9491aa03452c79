/*
 * Lays out and draws a text string through one cached FormattedText. The font and style hooks
 * patch the cached object in place when it exists, while InvalidateText discards it so the next
 * measure builds a new one. MeasureOverride creates or refreshes the text for the constraint and
 * applies the maximum width and height. It also shrinks the font when SizeBehavior is ShrinkToFit,
 * and ArrangeOverride repeats the sizing against the final size. Sizes of 15 and up use Ideal
 * formatting and smaller ones Display; crossing that boundary forces a rebuild because the mode is
 * fixed at creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Controls;

internal class FormattedTextComponent : TextComponent
{
    /// <summary>
    /// Threshold between Ideal (at or above) and Display (below) text formatting modes.
    /// </summary>
    private const double MinimumFontSize = 15;
    private const double DefaultDpi = 96;
    /// <summary>
    /// Cap for MaxTextWidth, so an infinite constraint width becomes this finite value.
    /// </summary>
    private const double MaximumTextWidth = 3579139;

    private FormattedText _formattedText;

    protected override void InvalidateText()
    {
        _formattedText = null;
        base.InvalidateText();
    }

    protected override void UpdateFontFamily()
    {
        _formattedText?.SetFontFamily(FontFamily);
    }

    protected override void UpdateFontSize(double oldFontSize)
    {
        // Example: going from 14 to 16 crosses the threshold and rebuilds the text; going from 16
        // to 20 only patches the size and leading in place.
        if (DoesFontSizeCauseFormattingModeChange(oldFontSize, FontSize))
        {
            // Formatting mode must change, which means all of the glyphs change, we just invalidate:
            InvalidateText();
        }
        else
        {
            SetFontSize(_formattedText, FontSize);

            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    private void SetFontSize(FormattedText formattedText, double fontSize)
    {
        if (formattedText != null)
        {
            formattedText.SetFontSize(fontSize);
        }

        // Line height depends on font size, so it is recomputed even when there is no text object
        // yet to update.
        UpdateLeading(formattedText, fontSize);
    }

    private bool DoesFontSizeCauseFormattingModeChange(double oldFontSize, double newFontSize)
    {
        // True only when the two sizes fall on different sides of 15: 15 to 14.5 changes mode, 15
        // to 15 does not.
        return (oldFontSize >= MinimumFontSize && newFontSize < MinimumFontSize) ||
            (newFontSize >= MinimumFontSize && oldFontSize < MinimumFontSize);
    }

    protected override void UpdateFontStyle()
    {
        _formattedText?.SetFontStyle(FontStyle);
    }

    protected override void UpdateFontWeight()
    {
        _formattedText?.SetFontWeight(FontWeight);
    }

    protected override void UpdateFontStretch()
    {
        _formattedText?.SetFontStretch(FontStretch);
    }

    protected override void UpdateLeading()
    {
        UpdateLeading(_formattedText, FontSize);
    }

    private void UpdateLeading(FormattedText formattedText, double fontSize)
    {
        if (formattedText != null)
        {
            formattedText.LineHeight = ComputeLineHeight(fontSize, Leading);
        }
    }

    public static double ComputeLineHeight(double fontSize, double? leading)
    {
        // A null leading counts as 0.
        double leadingVal = leading.GetValueOrDefault();

        if (fontSize + leadingVal < 0)
        {
            // WPF throws on negative line height. But the player uses negative leading.
            Logger.WarnFormat("Invalid leading value found {0}. Using zero instead.", leadingVal);
            leadingVal = 0;
        }

        // Example: size 12 with leading -4 gives 8; leading -20 would give -8, so it is logged and
        // 12 is returned instead.
        return fontSize + leadingVal;
    }

    protected override void HandleSizeBehaviorChanged()
    {
        // Trimming depends on SizeBehavior, so it is reapplied when the behavior changes.
        UpdateTextTrimming(_formattedText);
    }

    protected override void UpdateForeground()
    {
        _formattedText?.SetForegroundBrush(Foreground);
    }

    protected override void UpdateTextAlignment()
    {
        UpdateTextAlignment(_formattedText);
    }

    private void UpdateTextAlignment(FormattedText formattedText)
    {
        if (formattedText != null)
        {
            formattedText.TextAlignment = TextAlignment;
        }
    }

    protected override void UpdateTextDecorations()
    {
        UpdateTextDecorations(_formattedText);
    }

    private void UpdateTextDecorations(FormattedText formattedText)
    {
        if (formattedText != null)
        {
            formattedText.SetTextDecorations(TextDecorations);
        }
    }

    protected override void UpdateTextTrimming()
    {
        UpdateTextTrimming(_formattedText);
    }

    private void UpdateTextTrimming(FormattedText formattedText)
    {
        if (formattedText != null)
        {
            // Trimming applies only in Truncate mode; every other mode leaves the text untrimmed.
            formattedText.Trimming = (SizeBehavior == TextSizeBehavior.Truncate ? TextTrimming : TextTrimming.None);
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        var formattedText = _formattedText;
        if (formattedText == null)
        {
            return;
        }

        BeginApplyOpacity(dc);

        // Drawn at the component's own origin; this method applies no alignment or margin
        // translation itself.
        dc.DrawText(formattedText, new Point(0, 0));

        EndApplyOpacity(dc);
    }

    private FormattedText CreateFormattedText(double fontSize, Size maxSize)
    {
        // Flow direction follows the current culture, and the formatting mode is chosen from the
        // size passed in, which may be a shrunk size rather than FontSize.
        var formattedText = new FormattedText(Text,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                (System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) ?
                                                    FlowDirection.RightToLeft :
                                                    FlowDirection.LeftToRight,
                                                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                                                fontSize,
                                                Foreground,
                                                null,
                                                (fontSize >= MinimumFontSize) ? TextFormattingMode.Ideal : TextFormattingMode.Display,
                                                DefaultDpi);

        UpdateLeading(formattedText, fontSize);
        UpdateTextDecorations(formattedText);
        UpdateTextAlignment(formattedText);
        UpdateTextTrimming(formattedText);
        // The maximum size is applied last, after trimming has been set on the new object.
        SetMaxTextSize(formattedText, maxSize);

        return formattedText;
    }

    private void SetMaxTextSize(FormattedText formattedText, Size maxSize)
    {
        if (!double.IsNaN(maxSize.Width))
        {
            // A NaN width leaves MaxTextWidth unset, and an infinite width is capped at
            // MaximumTextWidth.
            formattedText.MaxTextWidth = Math.Min(MaximumTextWidth, maxSize.Width);
        }

        // Height is limited only in Truncate mode and only with a finite positive bound; otherwise
        // the text may grow as tall as it needs.
        if (SizeBehavior == TextSizeBehavior.Truncate &&
            !double.IsNaN(maxSize.Height) &&
            !double.IsInfinity(maxSize.Height) &&
            maxSize.Height > 0)
        {
            formattedText.MaxTextHeight = maxSize.Height;
        }
    }

    private FormattedText EnsureFormattedTextFits(FormattedText ft, Size maxSize)
    {
        if (SizeBehavior == TextSizeBehavior.ShrinkToFit)
        {
            if (ft.Width > maxSize.Width ||
                ft.Height > maxSize.Height)
            {
                if (!double.IsNaN(maxSize.Height))
                {
                    double fontSize = FontSize;
                    // Steps down one point at a time, testing only height, until the text fits or
                    // the size is no longer above MinFontSize. For example, starting at 20 with
                    // text 60 high and a limit of 40, it tries 19, then 18, and so on.
                    while (ft.Height > maxSize.Height &&
                            fontSize > MinFontSize)
                    {
                        fontSize--;
                        SetFontSize(ft, fontSize);
                    }

                    // The starting size is compared with the final size, so the text is rebuilt
                    // whenever the whole shrink crosses 15.
                    if (DoesFontSizeCauseFormattingModeChange(FontSize, fontSize))
                    {
                        // We can only re-create due to a limitation in the text measuring system; making minor modifications to the formatted text
                        // that change fractional measurements does not update global text bounding box:
                        ft = CreateFormattedText(fontSize, maxSize);
                    }
                }
            }
        }

        return ft;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // Starts from the last DesiredSize, so a missing font file leaves the previous size in
        // place after the warning.
        var desiredSize = this.DesiredSize;

        try
        {
            double initialFontSize = FontSize;

            var ft = _formattedText;
            if (ft == null)
            {
                ft = CreateFormattedText(initialFontSize, constraint);
            }
            else
            {
                // The cached text may hold a size shrunk in an earlier pass, so the full FontSize
                // is restored before fitting again.
                SetFontSize(ft, initialFontSize);
                SetMaxTextSize(ft, constraint);
            }

            _formattedText = ft = EnsureFormattedTextFits(ft, constraint);

            // Rounded up to whole units: 101.3 by 18.2 becomes 102 by 19.
            desiredSize = new Size(Math.Ceiling(ft.Width), Math.Ceiling(ft.Height));
        }
        catch (System.IO.FileNotFoundException fnfe)
        {
            Logger.Warn($"Font family \"{FontFamily.Source}\" at \"{FontFamily.BaseUri}\" was not found.", fnfe);
        }

        return desiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var ft = _formattedText;
        if (ft != null)
        {
            SetFontSize(ft, FontSize);
            SetMaxTextSize(ft, finalSize);
            // Refits against the final size, which can differ from the measure constraint; the
            // size returned to the caller is not changed.
            _formattedText = EnsureFormattedTextFits(ft, finalSize);
        }

        return finalSize;
    }
}
