namespace ZalvaTro.Base;

/// <summary>
/// Where content sits in its box: vertical part first, then horizontal (callers build names such
/// as "Top" + "Left" and parse them). The values match System.Drawing.ContentAlignment's, so a
/// stored number means the same under either type.
/// </summary>
public enum ContentAlignment {
	TopLeft = 1,
	TopCenter = 2,
	TopRight = 4,
	MiddleLeft = 16,
	MiddleCenter = 32,
	MiddleRight = 64,
	BottomLeft = 256,
	BottomCenter = 512,
	BottomRight = 1024
}
