using ZalvaTro.Base;
using ZalvaTro.Download.Cache;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal partial class ContentCache
{
	/// <summary>
	/// True when the document holds a loaded image wider or taller than _maxImageSize. Documents
	/// that are not images, and images of unknown size (-1 by -1), are not too large.
	/// </summary>
	private bool IsImageTooLarge(CachedDocument doc)
	{
		if (doc.Strategy is not ImageStrategy imageStrategy)
		{
			return false;
		}
		SizeI imageSize = imageStrategy.ImageSize;
		return imageSize.Width > _maxImageSize.Width || imageSize.Height > _maxImageSize.Height;
	}
}
