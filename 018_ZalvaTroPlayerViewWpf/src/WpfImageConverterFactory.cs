/*
 * Supplies a new WpfImageConverter for each request, so every converter has its own retry state.
 */
namespace ZalvaTro.PlayerViewWpf;

using ZalvaTro.Download.Cache;

public class WpfImageConverterFactory(): ICachedImageConverterFactory {
    #region ICachedImageConverterFactory Implementation:

    /// <inheritdoc/>
    public ICachedImageConverter CreateImageConverter() {
        return new WpfImageConverter();
    }

    #endregion ICachedImageConverterFactory Implementation:
}
