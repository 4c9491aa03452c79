namespace ContentManager.DataModel {
	public enum BrowserKind {
		InternetExplorer,
		Chrome,
		Builtin,
		ChromeWinforms
	}
}
