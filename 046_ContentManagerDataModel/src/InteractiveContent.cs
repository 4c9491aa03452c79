using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;
using static Logging;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Summary description for IInteractiveContent
    /// </summary>
    [Serializable]
    public abstract class InteractiveContent : Content
    {
        #region Private Members

        /// <summary>
        /// Zero means no idle timeout: the content plays until the user interacts with it.
        /// </summary>
        protected TimeSpan _idleTimerDuration = TimeSpan.Zero;

        #endregion

        #region CTORs

        public InteractiveContent() : base()
        {
        }

        public InteractiveContent(DeploymentBehavior defaultBehavior)
            : base(defaultBehavior)
        {
        }

        #endregion

        #region Public Properties

        [XmlIgnore]
        public virtual IEnumerable<InteractiveClickBehavior> ClickBehaviors
        {
            // The base implementation returns a new empty list on every call; subclasses with
            // behaviors override it.
            get { return new List<InteractiveClickBehavior>(); }
        }

        /// <summary>
        /// Time in seconds this interactive content will be played if no user interaction occurs. During the idle time, the
        /// next content in the parent FormatTemplateRegion will not be played. "At Front" only supports actions that occur
        /// before the end is reached. A scene will be considered done playing once the idle time expires. The BacktrackOrder
        /// for the region is not respected; only the last interactive scene played is idle.
        /// If this is set to TimeSpan.Zero, then this content will play forever until the user interacts with it.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_idleTimerDuration", ExternalPropertyAttribute.TabType.Advanced)]
        public virtual TimeSpan IdleTimerDuration
        {
            get { return _idleTimerDuration; }
            set
            {
                // Setting the current value again does nothing, so no warning is logged and no
                // change is raised.
                if (value != IdleTimerDuration)
                {
                    // Any nonzero value below the channel minimum is raised to that minimum and a
                    // warning is logged. For example, with a 5-second minimum, 2 s becomes 5 s,
                    // while 0 stays 0.
                    if (value != TimeSpan.Zero && value.TotalSeconds < Channel.MinimumIdleTimerDuration.TotalSeconds)
                    {
                        Logger.Warn("Invalid value for idle timer duration: \"" + value + "\". It must be at least " +
                                    Channel.MinimumIdleTimerDuration.TotalSeconds + " seconds.");
                        value = Channel.MinimumIdleTimerDuration;
                    }

                    ProcessChange(ref _idleTimerDuration, value, "Idle timer duration");
                }
            }
        }

        /// <summary>
        /// Works around a limitation in XML serialization for System.TimeSpan properties. 
        /// </summary>
        public virtual long IdleTimerDurationTicks
        {
            get { return _idleTimerDuration.Ticks; }
            set { _idleTimerDuration = new TimeSpan(value); }
        }

        #endregion


        #region Base Class Overrides

        /// <summary>
        /// Used by item editor UI to derrive the legacy ID from a persistent item via rondevouz mapping.
        /// </summary>
        [XmlIgnore]
        public override int LegacyId
        {
            get { return base.LegacyId; }
            set { base.LegacyId = value; }
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                InteractiveContent content = (InteractiveContent)source;
                IdleTimerDuration = content.IdleTimerDuration;
            }
        }

        #endregion
    }
}
