/*
 * Represents a region of a scheduled format template. It holds scheduled content, and the region
 * itself is resolved by id through FindRegion. A flag chooses between the parent's recurrences and
 * the region's own. Content checks and expiry collection are passed down to the child content.
 */
using System;
using System.Collections.Generic;
using ZalvaTro.Contracts.Contents;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ScheduledFormatTemplateRegion : ScheduledContent, IScheduledRegion
    {
        public virtual FormatTemplateRegion Region => Content as FormatTemplateRegion;

        protected override void AssignContentFromId(IEntityLookupHelper data, Guid contentId)
        {
            Content = data.FindRegion(contentId);
        }

        public virtual bool InheritRecurrences
        {
            get => _inheritRecurrences;
            set => _inheritRecurrences = value;
        }

        /// <summary>
        /// Starts as true, so a new region follows its parent's recurrences until
        /// UseIndividualRecurrences is called.
        /// </summary>
        private bool _inheritRecurrences = true;

        public virtual void UseParentRecurrences()
        {
            InheritRecurrences = true;
        }

        public virtual void UseIndividualRecurrences(IList<Recurrence> value)
        {
            // The recurrences are replaced before the flag is cleared. The field is set directly,
            // skipping the property setter, and then one "Recurrences" change is marked.
            ReplaceRecurrences(value);
            _inheritRecurrences = false;
            MarkChanged("Recurrences");
        }

        public virtual void CheckAllContent(IDataLookupHelper dataHelper)
        {
            foreach (ScheduledContent content in ScheduledContents)
            {
                // Every child's content is checked against this region's content, using the Region
                // cast of Content.
                Region.CheckContent(dataHelper, content.Content);
            }
        }

        public override void AddExpiredScheduledContent(DateTime expireDate,
            IList<ScheduledContent> expiredContent)
        {
            // Does not call the base method. Only the children add their expired content to the
            // list.
            foreach (ScheduledContent content in ScheduledContents)
            {
                content.AddExpiredScheduledContent(expireDate, expiredContent);
            }
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                // Runs after base.Assign, and source must be a ScheduledFormatTemplateRegion or
                // the cast throws.
                InheritRecurrences = ((ScheduledFormatTemplateRegion)source).InheritRecurrences;
            }
        }
    }
}
