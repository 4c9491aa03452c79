/*
 * The forms a browser document's content can take: a URI, a stream or text.
 */
namespace Signage.Browser {
	public enum BrowserDocumentInfoContentType {
		Uri,
		Stream,
		Text
	}
}
