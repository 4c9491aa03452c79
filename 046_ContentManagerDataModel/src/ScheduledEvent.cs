using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A scheduled event: it starts on its begin date (once, daily over a period, or daily for ever)
    /// and ends after its duration or when another event releases it; its releases schedule what it
    /// lets go.
    /// </summary>
    [Serializable]
    public class ScheduledEvent : ScheduledContent
    {
        public enum EventRuleType { HasDuration, AnotherEvent }

        public enum EventRecurrenceOptions { Once, Period, Forever }

        /// <summary>The duration of an event that ends only when something releases it.</summary>
        public static readonly TimeSpan NoEndSpecified = TimeSpan.MaxValue;

        public virtual EventRuleType EventDurationRule { get; set; }

        [XmlIgnore]
        public virtual TimeSpan EventDuration { get; set; }

        public virtual long EventDurationTicks
        {
            get => EventDuration.Ticks;
            set => EventDuration = TimeSpan.FromTicks(value);
        }

        /// <summary>The event that ends this one (rule <see cref="EventRuleType.AnotherEvent"/>).</summary>
        [XmlIgnore]
        public virtual ScheduledContent ReleaseEvent { get; set; }

        /// <summary>Set by <see cref="SetEventEndsWhen"/>: the event whose start ends this one.</summary>
        [XmlIgnore]
        public virtual ScheduledEvent EndsWhen { get; private set; }

        public virtual Guid EndsWhenUniqueId { get; set; }

        public virtual EventRecurrenceOptions EventRecurrence { get; set; }

        public virtual DateTimeOffset? RecurrenceBeginDate { get; set; }

        public virtual DateTimeOffset? RecurrenceEndDate { get; set; }

        public virtual RecurrenceReleases ReleaseRecurrence { get; set; } = new RecurrenceReleases();

        /// <summary>The event's own recurrence (the first of <see cref="ScheduledContent.Recurrences"/>); null plays it once.</summary>
        [XmlIgnore]
        public virtual Recurrence Recurrence
        {
            get => _recurrences.Count > 0 ? _recurrences[0] : null;
            set => ReplaceRecurrences(value == null ? null : new List<Recurrence> { value });
        }

        [XmlIgnore]
        public override ContentKind ContentKind => ContentKind.MetaEvent;

        public virtual void SetEventDuration(TimeSpan duration)
        {
            EventDuration = duration;
            EndsWhen = null;
            EndsWhenUniqueId = Guid.Empty;
        }

        public virtual void SetEventEndsWhen(ScheduledEvent releaseEvent)
        {
            EventDuration = NoEndSpecified;
            EndsWhen = releaseEvent;
            EndsWhenUniqueId = releaseEvent?.UniqueId ?? Guid.Empty;
        }

        public override void Assign(object source)
        {
            base.Assign(source);
            if (source is ScheduledEvent other)
            {
                EventDurationRule = other.EventDurationRule;
                EventDuration = other.EventDuration;
                ReleaseEvent = other.ReleaseEvent;
                EndsWhen = other.EndsWhen;
                EndsWhenUniqueId = other.EndsWhenUniqueId;
                EventRecurrence = other.EventRecurrence;
                RecurrenceBeginDate = other.RecurrenceBeginDate;
                RecurrenceEndDate = other.RecurrenceEndDate;
                ReleaseRecurrence = other.ReleaseRecurrence;
            }
        }
    }

    /// <summary>The releases of a <see cref="ScheduledEvent"/>.</summary>
    [Serializable]
    public class RecurrenceReleases
    {
        public List<RecurrenceRelease> Releases { get; set; } = new List<RecurrenceRelease>();
    }

    /// <summary>One release of an event: when (its recurrence) the event lets its items go.</summary>
    [Serializable]
    public class RecurrenceRelease
    {
        public Recurrence Recurrence { get; set; }
    }

    /// <summary>One occurrence of a <see cref="ScheduledEvent"/>.</summary>
    public class MetaEvent
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public static class MetaEvents
    {
        /// <summary>An event with releases and at least one occurrence.</summary>
        public static bool IsEventEligible(ScheduledEvent scheduledEvent) =>
            scheduledEvent.RecurrenceBeginDate != null
            && scheduledEvent.ReleaseRecurrence?.Releases.Count > 0
            && GetMetaEvents(scheduledEvent).Count > 0;

        /// <summary>
        /// The occurrences of the event: its begin date when it plays once, else each date its
        /// recurrence occurs on up to the recurrence's last date (a year on for one that never ends).
        /// </summary>
        public static IList<MetaEvent> GetMetaEvents(ScheduledEvent scheduledEvent)
        {
            var result = new List<MetaEvent>();
            if (scheduledEvent.RecurrenceBeginDate == null)
                return result;

            var begin = scheduledEvent.RecurrenceBeginDate.Value.DateTime;
            var duration = scheduledEvent.EventDuration == ScheduledEvent.NoEndSpecified ? TimeSpan.Zero : scheduledEvent.EventDuration;
            var recurrence = scheduledEvent.Recurrence;
            if (recurrence == null)
            {
                result.Add(new MetaEvent { BeginDate = begin, EndDate = begin + duration });
                return result;
            }

            var last = recurrence.LastDate() ?? begin.AddYears(1);
            recurrence.IterateDates(begin, last, (start, end) => result.Add(new MetaEvent { BeginDate = start, EndDate = start + duration }));
            return result;
        }
    }

    public static class DateTimeOffsetExtensions
    {
        /// <summary>The last tick of the value's day (local to its offset).</summary>
        public static DateTime EndOfDay(this DateTimeOffset value) => value.DateTime.Date.AddDays(1).AddTicks(-1);
    }
}
