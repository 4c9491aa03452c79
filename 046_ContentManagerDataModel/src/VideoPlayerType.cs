namespace ContentManager.DataModel
{
	public enum VideoPlayerType
	{
		Default,
		WindowsMediaPlayer,
		QuickTime,
		Vlc,
		COMServer,
	}
}
