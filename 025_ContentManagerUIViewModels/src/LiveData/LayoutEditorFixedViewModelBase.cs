using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// View model for editing a layout that requires display fixed to the size of the display in question.
/// </summary>
/// <typeparam name="TLayout">Layout type.</typeparam>
public abstract class LayoutEditorFixedViewModelBase<TLayout> : LayoutEditorViewModelBase<TLayout> where TLayout : BaseLevel
{
    /// <summary>
    /// Initialises a new instance of the LayoutEditorFixedViewModelBase class.
    /// </summary>
    /// <param name="settings">Layout settings.</param>
    /// <param name="zoomViewModel">Zoom control view model.</param>
    protected LayoutEditorFixedViewModelBase(LayoutSettings settings, ZoomButtonsViewModel zoomViewModel) : base(settings, zoomViewModel)
    {
    }

    /// <summary>
    /// Gets whether text fields may grow or not.
    /// </summary>
    public override bool AllowGrowText => false;

    /// <summary>
    /// Gets whether bands and fields may be resized or not.
    /// </summary>
    public override bool CanResize => false;

    /// <summary>
    /// Configures the element sizes of the bands in the layout editor.
    /// </summary>
    /// <param name="region">Fixed region specifics used for the layout editor.</param>
    protected override void SetBandSizes(FormatTemplateRegion? region)
    {
        // A fixed layout takes its item size from the region it is shown in, for example 1920 by
        // 1080, so that one row fills that region.
        if (region != null)
        {
            ItemWidth = region.Width;
            ItemHeight = region.Height;
        }
        else
        {
            // With no region, as for a new layout, both item width and item height fall back to
            // the 400 default.
            ItemWidth = BandHeightDefault;
            ItemHeight = BandHeightDefault;
        }
    }

    /// <summary>
    /// Reads a layout and configures the layout editor accordingly.
    /// </summary>
    /// <param name="layout">Fixed layout item.</param>
    public override void Read(TLayout layout)
    {
        // fixed layouts do not have content that may be read
    }

    /// <summary>
    /// Writes the configured layout editor elements to a layout.
    /// </summary>
    /// <param name="layout">Fixed layout item.</param>
    public override void Write(TLayout layout)
    {
        // fixed layouts do not have content that may be written
    }
}
