/*
 * Exposes a cached image's native object, size, and possible animated-GIF flag.
 */
namespace ZalvaTro.Base;

public interface ICachedImage {
	#region Public Properties

	object? NativeImage { get; }
	SizeI Size { get; }
	bool MaybeAnimatedGif { get; }

	#endregion
}
