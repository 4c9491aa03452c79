using System;
using System.Drawing;
using System.Linq;
using System.Timers;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.LiveData;
using Signage.Assets;
using Signage.Browser;
using Signage.ContentSets;
using Signage.Contents;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace Signage.Clock
{
    /// <summary>
    /// A <see cref="TypedContentPlayer{ClockContent}"/> that displays a clock.
    /// </summary>
    public class DigitalClockPlayer : TypedContentPlayer<ClockContent>
    {
        private System.Timers.Timer _timer;
        private readonly ClockLayout _layout;
        private DateTime _lastTimeUpdated = DateTime.MinValue;
        private bool _isDisposed;

        /// <summary>
        /// Creates a clock player.
        /// </summary>
        public DigitalClockPlayer(ClockContent content, InitialState state) : base(content, state)
        {
            // A configured layout is used only when it has at least one item. Otherwise the
            // default two-field layout below is built.
            if (TypedContent.Layout != null && TypedContent.Layout.ItemData.Any())
            {
                _layout = TypedContent.Layout;
                return;
            }

            // The default layout is sized to the host region, so HostRegionPlayer must already be
            // set when the constructor runs.
            int width = HostRegionPlayer.ScheduledRegion.Region.Width;
            int height = HostRegionPlayer.ScheduledRegion.Region.Height;

            // The existing background is cloned, if there is one, so the default layout does not
            // share it with the content. The top half shows the time and the bottom half shows the
            // date.
            _layout = new ClockLayout
			         	{
			         		Background = (DynamicUrl)TypedContent.Layout?.Background?.Clone(),
			         		ItemData = new ClockFieldData[]
			         		           	{
			         		           		new ClockFieldData
			         		           			{
			         		           				// Integer halves can drop a pixel. For a height of
			         		           				// 101, both fields are 50 high and the bottom starts
			         		           				// at 50.
			         		           				Bounds = new Rectangle(0, 0, width, height / 2),
			         		           				Converters = new DateTextConverter[]
			         		           				             	{
			         		           				             		new DateTextConverter
			         		           				             			{
			         		           				             				Format = "h:mm",
			         		           				             			}
			         		           				             	},
			         		           				TextFormat = { Alignment = ContentAlignment.MiddleCenter, }
			         		           			},
			         		           		new ClockFieldData
			         		           			{
			         		           				Bounds = new Rectangle(0, height / 2, width, height / 2),
			         		           				Converters = new DateTextConverter[]
			         		           				             	{
			         		           				             		new DateTextConverter
			         		           				             			{
			         		           				             				Format = "dddd\nMMMM d, yyyy",
			         		           				             			},
			         		           				             	},
			         		           				TextFormat = { Alignment = ContentAlignment.MiddleCenter, }
			         		           			},
			         		           	},
			         	};
        }

        /// <summary>
        /// Gets the <see cref="ClockLayout"/>.
        /// </summary>
        public ClockLayout Layout
        {
            get { return _layout; }
        }

        /// <summary>
        /// Gets the current background color
        /// of the layout.
        /// </summary>
        public int LayoutBackColorArgb
        {
            get { return _layout.BackColor.ToArgb(); }
        }

        /// <exclude/>
        protected override PlayRequestResult HandlePlayRequested()
        {
            // Assets need the region's desired size, so they are created at play time and not in
            // the constructor.
            SetAssets(new BaseAssets(TypedContent, Context, HostRegionPlayer.RuntimeProperties.DesiredSize));
            // The container is filled before starting, so the first frame already shows the
            // current time.
            UpdateContainer(Context.TimeSource.Now);

            //don't request background layout until we know the size. and don't HAVE to start it.
            if (!DynamicUrl.IsNullOrEmpty(Layout.Background))
            {
                Assets.RetrieveBackgroundImageAsync(Layout.Background);
            }

            // The clock starts at once; the background image is fetched in parallel and does not
            // block the start.
            return PlayRequestResult.Start;
        }

        /// <exclude/>
        protected override void OnStarting(StartingEventArgs e)
        {
            // The timer ticks at twice the resolution, clamped to 50–1000 ms. For example, a
            // resolution of 60000 gives 1000 ms ticks, and a resolution of 40 gives 50 ms ticks.
            int interval = TypedContent.Resolution / 2;
            if (interval < 50)
            {
                interval = 50;
            }
            else if (interval > 1000)
            {
                interval = 1000; // Seconds
            }

            _timer = new System.Timers.Timer(interval);
            _timer.Elapsed += Timer_Elapsed;

            _timer.Start();

            base.OnStarting(e);
        }

        /// <exclude/>
        protected override void OnStopping(StopEventArgs e)
        {
            // The timer is copied to a local in case Dispose clears the field at the same time.
            // The timer is only unhooked here, not stopped; it is disposed in Dispose.
            var t = _timer;
            if (t != null) t.Elapsed -= Timer_Elapsed;

            base.OnStopping(e);
        }

        private static readonly TimeSpan UpdateInterval = TimeSpan.FromMinutes(1);

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread, so the update is marshalled through
            // BeginInvoke.
            BeginInvoke(new Action<ElapsedEventArgs>(HandleTimerElapsed), e);
        }

        private void HandleTimerElapsed(ElapsedEventArgs e)
        {
            // A tick can still be queued after disposal, so it is dropped here.
            if (IsDisposed) return;

            // With a resolution over one second, the clock only redraws when the minute changes or
            // after a gap of more than one minute. With one second or less, it redraws on every
            // tick.
            DateTime now = Context.TimeSource.Now;
            //we always update if we need to update every second; same if 
            //we want to "force" an update because it's been a minute. This
            //second clause protects the wacky edge case where a timer's delay
            //makes us pause with a display that is over a minute behind.
            if (TypedContent.Resolution <= 1000 ||
                now - _lastTimeUpdated > UpdateInterval ||
                now.Minute != _lastTimeUpdated.Minute)
            {
                // This also records the time, which sets the baseline for the minute checks above.
                UpdateContainer(now);
            }
        }

        /// <exclude/>
        ~DigitalClockPlayer()
        {
            // Only the flag is set and the base is called. The timer is not touched from the
            // finalizer.
            Dispose(false);
        }

        /// <exclude/>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls are ignored, so the timer is disposed at most once.
            if (_isDisposed) return;
            if (disposing)
            {
                // The field is cleared before disposing, so OnStopping never sees a disposed timer
                // through it.
                var t = _timer; _timer = null;
                if (t != null)
                {
                    t.Elapsed -= Timer_Elapsed;
                    t.Dispose();
                }
            }
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must override to populate our own Container with our own event stuff. 
        /// </summary>
        public override LiveDataContainer CreateEventDataContainer()
        {
            // The container must be a DateTimeEventDataContainer, because UpdateContainer casts to
            // that type.
            return new DateTimeEventDataContainer(Context);
        }

        private class DateTimeEventDataContainer : LiveDataContainer
        {
            public DateTimeEventDataContainer(ZalvaTro.Download.Context.IPlayerContext context)
            {
                Context = context;
                Event = new Event();
            }

            /// <summary>
            /// The value is written with the current culture's default format, so its text depends
            /// on the machine's locale.
            /// </summary>
            public void UpdateTime(DateTime dt)
            {
                // In the DigitalClockPlayer, the Event property should only ever have a single key, so it will always have that one key's value.
                Event.SetValue("Date/Time", dt.ToString());
            }
        }

        /// <summary>
        /// This must run on the player's thread: it is called from HandlePlayRequested and from the
        /// invoked timer handler.
        /// </summary>
        private void UpdateContainer(DateTime now)
        {
            _lastTimeUpdated = now;
            ((DateTimeEventDataContainer)Container).UpdateTime(now);
            // Listeners are raised on every update, including the first one made during the play
            // request.
            OnTimeChanged(EventArgs.Empty);
        }

        /// <exclude/>
        public event EventHandler TimeChanged;

        /// <exclude/>
        protected virtual void OnTimeChanged(EventArgs e)
        {
            var ev = TimeChanged;

            ev?.Invoke(this, e);
        }

        /// <summary>
        /// Gets a value for the given item. FreeFormFieldData are not supported and will return String.Empty.
        /// </summary>
        public string DataLabelValue(FieldData itemData)
        {
            // Only free-form text and built-in fields are evaluated against the container. Every
            // other field type returns an empty string.
            if (itemData is FreeFormTextData || itemData is FreeFormBuiltinData)
            {
                return Settings.DownloadService.LiveDataEvaluator.FieldDataValue(itemData, Container);
            }

            return String.Empty;
        }
    }
}
