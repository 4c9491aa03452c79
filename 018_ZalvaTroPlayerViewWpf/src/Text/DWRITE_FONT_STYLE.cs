/*
 * Mirrors DirectWrite's font style values: normal, oblique and italic, numbered 0 to 2 in
 * declaration order.
 */
namespace ZalvaTro.PlayerViewWpf.Text
{
  public enum DWRITE_FONT_STYLE
  {
    DWRITE_FONT_STYLE_NORMAL,
    DWRITE_FONT_STYLE_OBLIQUE,
    DWRITE_FONT_STYLE_ITALIC
  }
}
