/*
 * Keeps an adjustable offset that is added to the system clock, so Now, UtcNow and Convert all
 * report shifted time. SetNow, Clear and Deserialize all go through SetOffset, which raises
 * Changed only when the offset really differs. Current is the shared instance for the application.
 */
using System;


namespace ContentManager.Util
{
    public class TimeSource
    {
        public TimeSource() : this(TimeSpan.Zero)
        {
        }

        public TimeSource(TimeSpan offset)
        {
            // Offset already starts at zero, so constructing with a zero offset raises no Changed
            // event.
            SetOffset(offset);
        }

        public TimeSpan Offset { get; private set; }

        void SetOffset(TimeSpan value)
        {
            if (Offset != value)
            {
                Offset = value;
                OnChanged(EventArgs.Empty);
            }
        }

        public event EventHandler Changed;

        protected virtual void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        public DateTime Now
        {
            get
            {
                // Clearing TimeZoneInfo's cache lets DateTime.Now pick up changed time zone
                // settings, and this is done at most once a minute.
                PossiblyClearCachedTimeZoneData();
                return DateTime.Now + Offset;
            }
        }

        DateTime _cacheChangedTime = DateTime.MinValue;

        void PossiblyClearCachedTimeZoneData()
        {
            // _cacheChangedTime starts at MinValue, so the first read of Now always clears the
            // cache.
            if (DateTime.UtcNow - _cacheChangedTime > TimeSpan.FromMinutes(1))
            {
                Logging.Logger.Debug("Clearing cached time zone info.");
                TimeZoneInfo.ClearCachedData();
                _cacheChangedTime = DateTime.UtcNow;
            }
        }

        public DateTime UtcNow => DateTime.UtcNow + Offset;

        public void SetNow(DateTime value)
        {
            // Worked: if local time is 10:00 and value is 11:30, the offset becomes about 1.5
            // hours, and Now then reads about 11:30 and keeps moving with the clock.
            SetOffset(value - DateTime.Now);
        }

        public DateTime Convert(DateTime actual)
        {
            return actual + Offset;
        }

        public void Clear()
        {
            SetOffset(TimeSpan.Zero);
        }

        /// <summary>
        ///     Serializes the offset as a tick count, which allows for an
        ///     arbitrary DateTime delta, not just whole days.
        /// </summary>
        public long Serialize()
        {
            // Ticks round-trip exactly through Deserialize, including negative offsets.
            return Offset.Ticks;
        }

        public void Deserialize(long serialization)
        {
            SetOffset(TimeSpan.FromTicks(serialization));
        }

        #region Static interface

        /// <summary>
        ///     The instance commonly used by the application.
        /// </summary>
        public static readonly TimeSource Current = new();

        #endregion
    }
}
