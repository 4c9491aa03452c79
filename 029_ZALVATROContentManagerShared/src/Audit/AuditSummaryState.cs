/*
 * Holds the settings for an audit summary: the document type, the company, advertisers, content
 * items, machines and a date range. The constructor fills in defaults and leaves the company and
 * all three collections null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.Audit
{
    public class AuditSummaryState
    {
        public AuditSummaryState()
        {
            DocumentType = DocumentType.Word;
            DateTime now = DateTime.Now;
            // The default range covers the current month. In a 30-day month it runs from the 1st
            // to the 30th, and in February of a leap year DaysInMonth gives 29. EndDate has a zero
            // time of day, so it marks the start of the last day.
            StartDate = new DateTime(now.Year, now.Month, 1);
            EndDate = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));
            SynchronizeLogs = true;
            IncludePlaybackTimes = false;
        }

        public DocumentType DocumentType { get; set; }
        public Company Company { get; set; }
        public ICollection<Advertiser> Advertisers { get; set; }
        public ICollection<Content> Items { get; set; }
        public ICollection<Machine> Machines { get; set; }
        public bool IncludePlaybackTimes { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool SynchronizeLogs { get; set; }
    }
}
