using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// A tool strip drawn by the system renderer (the flat look of the network and preview tool bars).
    /// </summary>
    public class SystemToolStrip : ToolStrip
    {
        public SystemToolStrip()
        {
            RenderMode = ToolStripRenderMode.System;
        }
    }
}
