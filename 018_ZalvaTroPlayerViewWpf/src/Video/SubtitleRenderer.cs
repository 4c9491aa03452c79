/*
 * Shows timed subtitles over a video. The constructor parses a VTT or SRT stream into an ordered
 * list of cues, and one non-repeating System.Timers.Timer alternates between showing the current
 * cue at its start time and clearing it at its end time. Cue times are measured against a
 * Stopwatch that runs only while playing, so Pause and Play shift the schedule. The timer fires on
 * a thread-pool thread, so text changes are posted to the text element's dispatcher. OnInitialize
 * places the element in the bottom fifth of the owning VideoPlayerView.
 */
using ContentManager.DataModel;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.LiveData;
using ZalvaTro.PlayerViewWpf.Video.Subtitles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace ZalvaTro.PlayerViewWpf.Video
{
	internal class SubtitleRenderer : MediaComponent
	{
		public enum SubtitleStreamType { Vtt, Srt }
       
        private SubtitleParser _subtitleParser;

        private List<SubtitleItem> _subtitleItems;
        /// <summary>
        /// Index of the next cue to load; GetNextSubtitle advances it.
        /// </summary>
        private int _subtitleItemIdx;
        private SubtitleItem _currentItem;
        /// <summary>
        /// True while a cue is on screen; tells OnTimeEvent whether the next fire hides or shows.
        /// </summary>
        private bool IsShowing;
        private readonly Stopwatch _elapsedPlayTimer = new Stopwatch();
        private readonly Timer _subtitleTimer = new Timer();
        private AutoSizeTextElement _subtitleElement;
        
        public SubtitleRenderer(Stream subtitleData, SubtitleStreamType st)
        {
            _subtitleElement = new AutoSizeTextElement();
            _subtitleElement.TextComponent.FontFamily = new FontFamily("Microsoft JhengHei");
            _subtitleElement.TextComponent.FontSize = 48;
            _subtitleElement.TextComponent.SizeBehavior = TextSizeBehavior.FixedSize;
            _subtitleElement.TextComponent.Foreground = Brushes.White;
            _subtitleElement.TextComponent.VerticalAlignment = VerticalAlignment.Center;
            _subtitleElement.TextComponent.TextAlignment = TextAlignment.Center;

            // One-shot: after each fire the handler sets Interval, which arms a once-enabled,
            // non-repeating timer again.
            _subtitleTimer.AutoReset = false;
            _subtitleTimer.Elapsed += OnTimeEvent;

            if (st == SubtitleStreamType.Vtt)
            {
                _subtitleParser = new VttParser();
                _subtitleItems = _subtitleParser.ParseStream(subtitleData);
            }
            else
            {
                _subtitleParser = new SrtParser();
                _subtitleItems = _subtitleParser.ParseStream(subtitleData);
            }

            if (_subtitleItems == null)
            {
                Logging.Logger.Warn("Unable to parse subtitle file. No subtitles will be displayed.");
            }

            // Loads the first cue and sets the interval to its start time; the timer is not
            // started here.
            if (GetNextSubtitle())
            {
                SetStartTimer(_currentItem);
            }

        }

        private void SetStartTimer(SubtitleItem subtitleItem)
        {
            if (subtitleItem == null) return;
            // Time left until the cue starts, in the stopwatch's milliseconds. Values below 1 are
            // clamped because the timer rejects intervals of zero or less. Example: start 5000,
            // elapsed 7200 gives -2200, clamped to 1 ms, so a late cue shows almost at once.
            var interval = subtitleItem.StartTime - _elapsedPlayTimer.ElapsedMilliseconds;
            if (interval < 1) interval = 1;
            _subtitleTimer.Interval = interval;
        }

        private void SetEndTimer(SubtitleItem subtitleItem)
		{
            if (subtitleItem == null) return;
			var interval = subtitleItem.EndTime - _elapsedPlayTimer.ElapsedMilliseconds;
			if (interval < 1) interval = 1;
			_subtitleTimer.Interval = interval;
		}

        /// <summary>
        /// Called on a thread-pool thread. Once the list runs out, _currentItem is null, no
        /// interval is set and the chain of fires ends.
        /// </summary>
        void OnTimeEvent(object source, ElapsedEventArgs e)
		{
			if (IsShowing)
			{
				// Show/hide logic to control flashing on GL controls - need to hide control before clearing text otherwise residual text can be left
				IsShowing = false;
                _subtitleElement.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    _subtitleElement.TextComponent.Text = string.Empty;
                }));
                GetNextSubtitle();
				SetStartTimer(_currentItem);
			}
			else
			{
				IsShowing = true;
				if (_currentItem != null)
				{
                    var subtitleText = _currentItem.SubtitleText;
                    // The text is captured before posting, so the lambda does not read
                    // _currentItem after the timer thread has moved on.
                    _subtitleElement.Dispatcher?.BeginInvoke(new Action(() =>
                    {
                        _subtitleElement.TextComponent.Text = subtitleText;
                    }));
                }
                SetEndTimer(_currentItem);
			}
		}

        public override bool IsLoading
        {
            get;
        }

        public override MediaComponentState CurrentState
        {
            get;
        }

		public override void Play()
		{
			_elapsedPlayTimer.Start();
			if (_currentItem != null)
			{
				// Resuming recomputes the start interval and goes back to the hidden state, so a
				// cue paused while showing is shown again at once if its start time has passed.
				SetStartTimer(_currentItem);
                IsShowing = false;
			}
			if (_subtitleItems != null)
			{
                // With no parsed cues the timer is not started here.
                _subtitleTimer.Start();
			}
		}

		public override void Stop()
		{
			_elapsedPlayTimer.Stop();
            // Stop sets the clock and the cue index back to the start, so play afterwards begins
            // again with the first cue.
            _elapsedPlayTimer.Reset();
            _subtitleTimer.Stop();
            _subtitleItemIdx = 0;
            GetNextSubtitle();
		}

		public override void Pause()
		{
			// Stopping the stopwatch freezes cue time, so a pause delays all later cues by its
			// length.
			_elapsedPlayTimer.Stop();
			_subtitleTimer.Stop();
		}

		public override void TogglePlay()	
		{
			if (_elapsedPlayTimer.IsRunning)
			{
				Pause();
			}
			else
			{
				Play();
			}
		}

		public override void SeekTo(TimeSpan position) {}
		public override void SeekBy(TimeSpan position) {}

        public int DrawWidth = 0;
        public int DrawHeight = 0;

        protected override bool HandleRender(DrawingContext dc)
		{
			// Being rendered by WPF now
			return true;
		}

        public Point DrawOrigin { get; set; }

        protected override void OnInitialize()
        {
            // Enable the Subtitle Timer - this fires on a background thread which
            // means we cannot start until WPF has been initialized
            _subtitleTimer.Enabled = true;

            base.OnInitialize();

            // Throws InvalidCastException if the owner is not a VideoPlayerView.
            var view = (VideoPlayerView)Owner;
            double playerViewHeight = view.HostRegionPlayer.ScheduledRegion.Region.Height;

            //Add room for one line of subtitles at the bottom of the player view
            DrawWidth = view.HostRegionPlayer.ScheduledRegion.Region.Width;
            // The cast applies before the division. Example: a height of 1080 gives 216 pixels,
            // and the top margin of 1080 − 216 = 864 puts the element at the bottom.
            DrawHeight = (int)playerViewHeight / 5;

            _subtitleElement.Width = DrawWidth;
            _subtitleElement.Height = DrawHeight;
            _subtitleElement.Margin = new Thickness(0, playerViewHeight - DrawHeight, 0, 0);

            view.Children.Add(_subtitleElement);
        }

        protected bool GetNextSubtitle()
        {
            // At the end of the list, or when there is no list, the current cue becomes null and
            // false is returned.
            if (_subtitleItems != null && _subtitleItemIdx < _subtitleItems.Count)
            {
                _currentItem = _subtitleItems[_subtitleItemIdx];
                ++_subtitleItemIdx;
                return true;
            }
            _currentItem = null;
            return false;
        }
    }
}
