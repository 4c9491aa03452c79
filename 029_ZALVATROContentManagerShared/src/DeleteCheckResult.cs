/*
 * Carries the outcome of a delete check: a status plus either the kind of item involved or the
 * apps, scheduled contents and levels that still refer to the target. Both types report IsSuccess
 * by comparing Status with DeleteStatus.Success.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using System.Collections.Generic;
using System.Linq;

namespace ZALVATRO.ContentManagerShared
{
    public class DeleteCheckResult
    {
        /// <summary>
        /// ItemType defaults to an empty string rather than null.
        /// </summary>
        public DeleteCheckResult(DeleteStatus status) : this(status, string.Empty)
        {

        }
        public DeleteCheckResult(DeleteStatus status, string itemType)
        {
            this.Status = status;
            this.ItemType = itemType;
        }

        public DeleteStatus Status { get; }
        public string ItemType { get; }
        public bool IsSuccess => this.Status == DeleteStatus.Success;
    }

    public class DeleteReferringItemsCheckResult
    {
        /// <summary>
        /// A successful result with no referring items; the null arguments become empty lists.
        /// </summary>
        public DeleteReferringItemsCheckResult() : this(null, null, null, DeleteStatus.Success)
        {
        }

        public DeleteReferringItemsCheckResult(IEnumerable<ILevel> referringItems, DeleteStatus status) : this(null, null, referringItems, status)
        {
        }

        public DeleteReferringItemsCheckResult(IEnumerable<ScheduledContent> scheduledContents, IEnumerable<ILevel> referringItems, DeleteStatus status) : this(null, scheduledContents, referringItems, status)
        {
        }

        /// <summary>
        /// Each sequence is copied with ToList, so a deferred query runs once here. A null argument
        /// becomes an empty list, so the three collection properties are never null.
        /// </summary>
        public DeleteReferringItemsCheckResult(IEnumerable<(ScheduledSignApp scheduledApp, SignAppConfiguration modifiedConfig)> referringScheduledApps, IEnumerable<ScheduledContent> referringScheduledItems, IEnumerable<ILevel> referringItems, DeleteStatus status)
        {
            this.ReferringScheduledApps = referringScheduledApps?.ToList() ?? new List<(ScheduledSignApp scheduledApp, SignAppConfiguration modifiedConfig)>();
            this.ReferringScheduledItems = referringScheduledItems?.ToList() ?? new List<ScheduledContent>();
            this.ReferringItems = referringItems?.ToList() ?? new List<ILevel>();
            this.Status = status;
        }

        public IEnumerable<(ScheduledSignApp scheduledApp, SignAppConfiguration modifiedConfig)> ReferringScheduledApps { get; }
        public IEnumerable<ScheduledContent> ReferringScheduledItems { get; }
        public IEnumerable<ILevel> ReferringItems { get; }
        public DeleteStatus Status { get; }
        public bool IsSuccess => this.Status == DeleteStatus.Success;
    }
}
