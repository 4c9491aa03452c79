/*
 * Builds route event arguments that carry a live-data container, writing the event type and
 * breadcrumb details as text fields on it. Only the two factory methods can create an instance,
 * because the constructor is private.
 */
using System;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;

namespace Signage.Wayfinding
{
    public class RouteEventArgs : EventArgs
    {
        public static RouteEventArgs CreateStartFloor(LiveDataContainer container)
        {
            return new RouteEventArgs(RouteEventType.StartFloor, container);
        }

        public static RouteEventArgs CreateBreadcrumb(
            RoutePointFeatureSet breadcrumb,
            int breadcrumbCount,
            int? breadcrumbIndex,
            bool isArriving,
            bool isDeparting,
            TimeSpan? timeToNextBreadcrumb)
        {
            if (breadcrumbIndex != null)
            {
                // The index field is written only when an index is given, so it can be missing
                // from the event data.
                breadcrumb.SetFieldValue("BreadcrumbIndex", breadcrumbIndex.Value.ToString());
            }
            breadcrumb.SetFieldValue("BreadcrumbCount", breadcrumbCount.ToString());
            // Only a positive time is written, so null, zero or negative times leave the field
            // unset.
            if (timeToNextBreadcrumb != null && timeToNextBreadcrumb > TimeSpan.Zero)
            {
                // Truncated to whole milliseconds, not rounded: 1.9996 seconds is written as
                // "1999".
                int milliseconds = (int) Math.Truncate(timeToNextBreadcrumb.Value.TotalMilliseconds);
                breadcrumb.SetFieldValue("TimeToNextBreadcrumb", milliseconds.ToString());
            }
            // Written through bool.ToString, so the values are "True" or "False".
            breadcrumb.SetFieldValue("BreadcrumbArriving", isArriving.ToString());
            breadcrumb.SetFieldValue("BreadcrumbDeparting", isDeparting.ToString());
            return new RouteEventArgs(RouteEventType.Breadcrumb, breadcrumb.Container);
        }

        private RouteEventArgs(RouteEventType eventType, LiveDataContainer container)
            : base()
        {
            EventType = eventType;
            Container = container;
            // Container must be assigned before this call, because SetFieldValue writes to
            // Container.Event.
            SetFieldValue("EventType", eventType.ToString());
        }

        private void SetFieldValue(string name, string value)
        {
            Container.Event.SetValue(name, value);
        }

        public RouteEventType EventType { get; }
        public LiveDataContainer Container { get; }
        public int? BreadcrumbIndex { get; set; }
        public int? BreadcrumbCount { get; set; }
        public TimeSpan TimeToNextBreadcrumb { get; set; }
    }
}
