/*
 * Holds one decoded GIF frame together with how long it stays on screen; the animated GIF renderer
 * builds a list of these once and reads both values while cycling frames.
 */
using System;
using System.Windows.Media.Imaging;

using ContentManager.DataModel;

using RenderOptions=System.Windows.Media.RenderOptions;

namespace ZalvaTro.PlayerViewWpf.Images
{

class AnimatedGifFrame
{
	readonly System.Windows.Media.Imaging.BitmapFrame _bitmapFrame;
	readonly TimeSpan _duration;

	public System.Windows.Media.Imaging.BitmapFrame BitmapFrame
	{
		get { return _bitmapFrame; }
	}

	public TimeSpan Duration
	{
		get { return _duration; }
	}

	public AnimatedGifFrame(System.Windows.Media.Imaging.BitmapFrame bitmapFrame, TimeSpan duration)
	{
		_bitmapFrame = bitmapFrame;
		_duration   = duration;
	}
}

}
