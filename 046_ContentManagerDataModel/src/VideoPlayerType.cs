/*
 * Video player kinds; names differing only in case, like COMServer and ComServer, are distinct
 * values.
 */
namespace ContentManager.DataModel
{
	public enum VideoPlayerType
	{
		Default,
		WindowsMediaPlayer,
		QuickTime,
		Vlc,
		COMServer,
		ComServer,
		Direct,
		Dora3,
		IntegratedvideoControl,
		LibVLC,
		MediaElement,
		SharedTexture,
		VLC,
		VlcPlayer,
		WebView2
	}
}
