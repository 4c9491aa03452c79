// Stand-in for Infragistics' shared WinForms appearance types (namespace Infragistics.Win; no registry serves the
// Infragistics WinForms controls): only the members 056's forms set. An appearance holds its colours and image.
using System.Drawing;

namespace Infragistics.Win
{
    /// <summary>A setting that may be left to its default.</summary>
    public enum DefaultableBoolean
    {
        Default,
        True,
        False,
    }

    public enum GradientStyle
    {
        None,
        Vertical,
        Horizontal,
    }

    public enum ImageBackgroundStyle
    {
        Default,
        Centered,
        Stretched,
        Tiled,
    }

    public enum UIElementBorderStyle
    {
        Default,
        None,
        Solid,
    }

    public enum UIElementButtonStyle
    {
        Default,
        WindowsXPCommand,
    }

    /// <summary>The font of an appearance, set as text.</summary>
    public class FontData
    {
        public string BoldAsString { get; set; } = "Default";
    }

    /// <summary>Colours, font and image an element is drawn with.</summary>
    public class Appearance
    {
        public Color BackColor { get; set; } = Color.Empty;

        public Color BackColor2 { get; set; } = Color.Empty;

        public Color ForeColor { get; set; } = Color.Empty;

        public Color BorderColor { get; set; } = Color.Empty;

        public GradientStyle BackGradientStyle { get; set; }

        public Image ImageBackground { get; set; }

        public ImageBackgroundStyle ImageBackgroundStyle { get; set; }

        public FontData FontData { get; } = new FontData();

        public string TextHAlignAsString { get; set; } = "Default";
    }
}

namespace Infragistics.Win.UltraWinTabs
{
    public enum TabStyle
    {
        Default,
        Office2007Ribbon,
    }
}
