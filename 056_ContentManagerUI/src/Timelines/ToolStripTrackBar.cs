/*
 * Hosts a TrackBar as a tool strip item, sized to the track bar plus 8 pixels and the close-button
 * image's width. Under a professional renderer, the track bar takes the drop-down background
 * colour so it blends with the menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Properties;

namespace ContentManager.UI.Timelines;

public class ToolStripTrackBar : ToolStripControlHost
{
    public ToolStripTrackBar() : this(new TrackBar())
    {
        // This default size replaces the one the chained constructor computed.
        Size = new System.Drawing.Size(300, 24);
        SetTrackBarBackColor(ToolStripManager.Renderer);
    }

    public ToolStripTrackBar(TrackBar tb) : base(tb)
    {
        Size = new System.Drawing.Size(tb.Width + 8 + Resources.CloseButton.Width, tb.Height);
        SetTrackBarBackColor(ToolStripManager.Renderer);
    }

    private void SetTrackBarBackColor(ToolStripRenderer renderer)
    {
        if (renderer is ToolStripProfessionalRenderer professionalRenderer)
        {
            TrackBarControl.BackColor = professionalRenderer.ColorTable.ToolStripDropDownBackground;
        }
    }

    protected override void OnOwnerChanged(EventArgs e)
    {
        base.OnOwnerChanged(e);
        // Re-applies the background when the item moves to a strip whose renderer may differ from
        // the global one.
        if (Owner != null)
        {
            SetTrackBarBackColor(Owner.Renderer);
        }
    }

    private TrackBar TrackBarControl
    {
        get { return (TrackBar)Control; }
    }

    public override Size GetPreferredSize(Size constrainingSize)
    {
        var size = TrackBarControl.GetPreferredSize(constrainingSize);
        size.Width = size.Width + 8 + Resources.CloseButton.Width;
        return size;
    }
}
