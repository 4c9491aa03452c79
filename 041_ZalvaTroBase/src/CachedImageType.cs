/*
 * Names the kinds of background image that can be cached.
 */
namespace ZalvaTro.Base {
    public enum CachedImageType {
        TemplateBackground,
        RegionBackground,
        ContentBackground,
        LiveDataBackground
    }
}
