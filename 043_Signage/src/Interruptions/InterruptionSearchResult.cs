/*
 * Pairs a scheduled content item with the interruption found for it; both are set once in the
 * constructor and cannot change afterwards.
 */
namespace Signage.Interruptions
{
    public class InterruptionSearchResult
    {
        public InterruptionSearchResult (ContentManager.DataModel.ScheduledContent scheduledContent, ContentManager.DataModel.Interruption interruption)
        {
            this.SchedContent = scheduledContent;
            this.FoundInterruption = interruption;
        }
        public ContentManager.DataModel.ScheduledContent SchedContent {get;}
        public ContentManager.DataModel.Interruption FoundInterruption {get;}

        /// <summary>
        /// True only when both references are non-null, so a caller can tell a usable pair from one
        /// that lacks either part.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (null != this.SchedContent && null != this.FoundInterruption);
            }
        }
    }
}
