/*
 * Wraps a Subject for display, with the label taken once from ToString. Equality and hashing
 * follow the wrapped account so view models can be matched in collections.
 */
using System;
using ContentManager.DataModel.Security;
using GalaSoft.MvvmLight;

namespace ContentManager.UI.Subjects
{
    public class SubjectViewModel
    {
        public SubjectViewModel(Subject account)
        {
            Account = account;
            // The label is fixed here and not refreshed if the account changes. A null account
            // throws here.
            DisplayName = account.ToString();
        }

        /// <summary>
        /// Gets the display name for this group.
        /// </summary>
        public String DisplayName { get; private set; }

        /// <summary>
        /// Gets the Active Directory account backing this group.
        /// </summary>
        public Subject Account { get; private set; }

        public override bool Equals(Object obj)
        {
            SubjectViewModel that = obj as SubjectViewModel;
            if (that == null) return false;
            // Reference shortcut; otherwise equality rests on the accounts, so two wrappers of
            // equal subjects compare equal.
            if (this == obj) return true;
            return ZalvaTro.Base.EqualsHelpers.ObjectEquals(Account, that.Account);
        }

        public override int GetHashCode()
        {
            // Hashes by the account to agree with Equals, with 0 for a null account.
            if (Account != null) return Account.GetHashCode();
            return 0;
        }
    }
}
