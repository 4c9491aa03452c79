/*
 * Player platforms; Undefined is zero, so it is the default value.
 */
namespace ContentManager.DataModel {
	public enum PlayerPlatform {
		Undefined,
		Windows_Mcp,
		Android,
		Linux,
		Windows,
		Mac,
		iOS,
		Web,
		LG,
		Samsung,
		BrightSign,
		Inherited,
		HTML,
		HTML5_Client,
		HTML5_Composite,
		HTML5_ZIP,
		HtmlPage,
		WindowsPC
	}
}
