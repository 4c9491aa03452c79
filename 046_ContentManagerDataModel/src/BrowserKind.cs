/*
 * Browser engine choices; numeric values follow declaration order from zero.
 */
namespace ContentManager.DataModel {
	public enum BrowserKind {
		InternetExplorer,
		Chrome,
		Builtin,
		ChromeWinforms,
		Chromium,
		WebView2,
		Edge,
		ChromeCustom,
		Html,
		Trident,
		Bundled
	}
}
