using System;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// How a route is animated leg by leg: timing, speed, leg count, interval and breadcrumb
    /// pauses.
    /// </summary>
    [global::System.Serializable]
    public class RouteAnimation : BaseLevel
    {
        #region Constructors

        public RouteAnimation() : base()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets whether the name has been explicitly set or is defaulted.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }

        private RouteAnimationTimingBasis _timingBasis;
        /// <summary>
        /// Gets or sets the timing basis.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        public virtual RouteAnimationTimingBasis TimingBasis
        {
            get
            {
                return _timingBasis;
            }
            set
            {
                _timingBasis = value;
            }
        }

        /// <summary>
        /// Gets or sets the timing basis for serialization.
        /// </summary>
        [global::System.Xml.Serialization.XmlElement("TimingBasis")]
        public virtual string SerializableTimingBasis
        {
            get
            {
                return this.TimingBasis.ToString();
            }
            set
            {
                // An unknown or empty timing basis name falls back to FixedTime.
                this._timingBasis = ContentManager.Util.EnumUtils.Convert(this, value, RouteAnimationTimingBasis.FixedTime);
            }
        }

        /// <summary>
        /// TimeSpan values are serialized through their tick counts, since the TimeSpan properties
        /// are ignored by the serializer.
        /// </summary>
        private TimeSpan _legDuration = TimeSpan.Zero;
        /// <summary>
        /// Gets or sets the length of time to animate each leg.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_legDuration")]
        public virtual TimeSpan LegDuration
        {
            get
            {
                return this._legDuration;
            }
            set
            {
                this._legDuration = value;
            }
        }

        /// <summary>
        /// Speed used when none, or an invalid one, is set.
        /// </summary>
        const int DefaultLegSpeed = 96;
        private int _legSpeed = DefaultLegSpeed;
        public virtual int LegSpeed
        {
            get
            {
                return _legSpeed;
            }
            set
            {
                // Zero or negative speeds fall back to the default 96, so LegSpeed is always
                // positive; for example setting 0 gives 96.
                _legSpeed = value > 0 ? value : DefaultLegSpeed;
            }
        }

        /// <summary>
        /// Gets or sets the length of time to animate each leg for serialization.
        /// </summary>
        public virtual long LegDurationTicks
        {
            get
            {
                return this._legDuration.Ticks;
            }
            set
            {
                // Ticks are 100 nanoseconds each, so 10,000,000 ticks give one second.
                this._legDuration = TimeSpan.FromTicks(value);
            }
        }

        /// <summary>
        /// Starts at -1.
        /// </summary>
        private int _legCount = -1;
        /// <summary>
        /// Gets or sets the number of legs to animate.
        /// </summary>
        [ExternalProperty("property_legCount")]
        public virtual int LegCount
        {
            get
            {
                return this._legCount;
            }
            set
            {
                this._legCount = value;
            }
        }

        private TimeSpan _legInterval = TimeSpan.Zero;
        /// <summary>
        /// Gets or sets the interval at which legs start animating.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_legInterval")]
        public virtual TimeSpan LegInterval
        {
            get
            {
                return this._legInterval;
            }
            set
            {
                this._legInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the interval at which legs start animating for serialization.
        /// </summary>
        public virtual long LegIntervalTicks
        {
            get
            {
                return this._legInterval.Ticks;
            }
            set
            {
                this._legInterval = TimeSpan.FromTicks(value);
            }
        }

        private TimeSpan _breadcrumbPauseDuration = TimeSpan.Zero;
        /// <summary>
        /// Gets or sets an amount of time to pause animation when a breadcrumb is reached.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        public virtual TimeSpan BreadcrumbPauseDuration
        {
            get
            {
                return this._breadcrumbPauseDuration;
            }
            set
            {
                this._breadcrumbPauseDuration = value;
            }
        }

        /// <summary>
        /// Gets or sets an amount of time to pause animation when a breadcrumb is reached for serialization.
        /// </summary>
        public virtual long BreadcrumbPauseDurationTicks
        {
            get
            {
                return this._breadcrumbPauseDuration.Ticks;
            }
            set
            {
                this._breadcrumbPauseDuration = TimeSpan.FromTicks(value);
            }
        }

        #endregion Properties

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="RouteAnimation" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The RouteAnimation to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as RouteAnimation;
            if (that == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;

            return
                TimingBasis == that.TimingBasis &&
                LegDuration == that.LegDuration &&
                LegSpeed == that.LegSpeed &&
                LegCount == that.LegCount &&
                LegInterval == that.LegInterval &&
                BreadcrumbPauseDuration == that.BreadcrumbPauseDuration;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            return ZalvaTro.Base.HashHelper.GetHashCode(
                TimingBasis,
                LegDuration,
                LegSpeed,
                LegCount,
                LegInterval,
                BreadcrumbPauseDuration);
        }

        public override void Assign(object source)
        {
            if (object.ReferenceEquals(this, source)) return;
            base.Assign(source);

            var s = (RouteAnimation)source;
            // Timing basis is copied through its property, not the string form, so no name parsing
            // happens.
            TimingBasis = s.TimingBasis;
            LegDuration = s.LegDuration;
            // Speed passes through the setter, so a stored value is kept as long as it is
            // positive.
            LegSpeed = s.LegSpeed;
            LegCount = s.LegCount;
            LegInterval = s.LegInterval;
            BreadcrumbPauseDuration = s.BreadcrumbPauseDuration;
        }

        #endregion Object overrides
    }
}
