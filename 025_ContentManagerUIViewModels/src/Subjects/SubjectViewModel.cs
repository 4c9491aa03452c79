/*
 * Wraps a security subject for display, taking its ToString text once at construction. Two
 * instances are equal when their subjects are equal, and the hash code follows the subject's, so
 * collections can find an entry by subject.
 */
using ContentManager.DataModel.Security;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.Subjects
{
    public class SubjectViewModel
    {
        public SubjectViewModel(Subject account)
        {
            Account = account;
            DisplayName = account.ToString();
        }

        public string DisplayName { get; private set; }
        public Subject Account { get; private set; }

        public override bool Equals(object obj)
        {
            var that = obj as SubjectViewModel;
            if (that == null) return false;
            if (this == obj) return true;

            return EqualsHelpers.ObjectEquals(this.Account, that.Account);
        }

        public override int GetHashCode()
        {
            // Matches Equals, which compares by Account, so equal view models give equal hash
            // codes.
            return (Account != null) ? Account.GetHashCode() : 0;
        }
    }

}
