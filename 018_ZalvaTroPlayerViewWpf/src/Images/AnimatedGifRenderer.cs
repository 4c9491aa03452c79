/*
 * Plays a multi-frame GIF by drawing one pre-decoded frame at a time into a host element.
 * TryCreate builds a renderer only when the source decodes as a GIF with more than one frame, and
 * the constructor freezes every frame and resolves its delay. Start hooks the per-frame WPF
 * rendering event. Its handler advances the frame index once the current frame's delay has passed
 * and asks the host to repaint. The host's drawing then calls Render to draw the current frame
 * into the given rectangle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ContentManager.DataModel;
using RenderOptions=System.Windows.Media.RenderOptions;

namespace ZalvaTro.PlayerViewWpf.Images
{

class AnimatedGifRenderer : IAnimatedImageRenderer
{
	readonly UIElement                    _host;
	readonly List<AnimatedGifFrame> _frames = new List<AnimatedGifFrame>();
	int           _currentFrameIndex;
	DateTime      _lastFrameTimeUtc;

	public bool IsPlaying { get; private set; }

	public AnimatedGifRenderer(UIElement host, GifBitmapDecoder gifDecoder)
	{
		if(host == null)
		{
			throw new ArgumentNullException("host");
		}

		if(gifDecoder == null)
		{
			throw new ArgumentNullException("gifDecoder");
		}

		_host = host;

		TimeSpan previousFrameDelay = TimeSpan.Zero;

		foreach(BitmapFrame sourceFrame in gifDecoder.Frames)
		{
			if(sourceFrame.CanFreeze)
			{
				sourceFrame.Freeze();
			}

			TimeSpan frameDelay = GetFrameDelay(sourceFrame, previousFrameDelay);
			var frame = new AnimatedGifFrame(sourceFrame, frameDelay);

			_frames.Add(frame);

			previousFrameDelay = frameDelay;
		}
	}

	/// <summary>
	/// Delay comes from the frame's graphic control extension, which counts hundredths of a second:
	/// a stored 5 becomes 50 ms. A missing, zero or unreadable value falls back to the previous
	/// frame's delay, or to 33 ms for the first frame, because any exception is swallowed here.
	/// </summary>
	TimeSpan GetFrameDelay(BitmapFrame frame, TimeSpan defaultValue)
	{
		TimeSpan delay = defaultValue > TimeSpan.Zero ? defaultValue : TimeSpan.FromMilliseconds(33);

		// see: http://en.wikipedia.org/wiki/Graphics_Interchange_Format#Animated_GIF
		try
		{
			var metadata = frame.Metadata as BitmapMetadata;
			if ((metadata != null) && metadata.ContainsQuery("/grctlext/Delay"))
			{
				object value = metadata.GetQuery("/grctlext/Delay");
				if (value != null)
				{
					int delayInMilliseconds = 10 * (UInt16)value;
					if (delayInMilliseconds > 0)
					{
						delay = TimeSpan.FromMilliseconds(delayInMilliseconds);
					}
				}
			}
		}
		catch (Exception)
		{
		}

		return delay;
	}

	#region IAnimatedImageRenderer Implementations

	public void Start()
	{
		if(IsPlaying)
		{
			return;
		}

		CompositionTarget.Rendering += CompositionTarget_Rendering;

		IsPlaying         = true;
		// Restarting the clock gives the current frame its full delay after a resume; Stop keeps
		// the index, so playback continues where it left off.
		_lastFrameTimeUtc = DateTime.UtcNow;

		InvalidateHost();
	}

	public void Stop()
	{
		CompositionTarget.Rendering -= CompositionTarget_Rendering;
		IsPlaying = false;
	}

	public void Pause()
	{
		Stop();
	}

	#endregion  IAnimatedImageRenderer Implementations


	void CompositionTarget_Rendering(object sender, EventArgs e)
	{
		DateTime    now     = DateTime.UtcNow;
		TimeSpan    elapsed = now - _lastFrameTimeUtc;
		AnimatedGifFrame frame   = _frames[_currentFrameIndex];

		// Only one frame advances per rendering tick, and the clock restarts at now rather than at
		// the due time; with 3 frames, index 2 wraps back to 0.
		if(elapsed > frame.Duration)
		{
			_currentFrameIndex  = (_currentFrameIndex + 1) % _frames.Count;
			_lastFrameTimeUtc   = now;

			InvalidateHost();
		}
	}

	void InvalidateHost()
	{
		_host.InvalidateVisual();
	}

	public void Render(DrawingContext dc, Rect rect)
	{
		if(_currentFrameIndex < 0)
		{
			return;
		}

		AnimatedGifFrame frame = _frames[_currentFrameIndex];
		dc.DrawImage(frame.BitmapFrame, rect);
	}

	public static bool TryCreate(UIElement host, BitmapSource source, out AnimatedGifRenderer result)
	{
		if(source == null)
		{
			throw new ArgumentNullException("source");
		}

		var gifDecoder = WpfImageConverter.GetDecoder(source) as GifBitmapDecoder;
		result = gifDecoder != null && gifDecoder.Frames.Count > 1 ? new AnimatedGifRenderer(host, gifDecoder) : null;

		return result != null;
	}
}

}
